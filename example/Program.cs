// The start: registers the game's scenes as Unity's build settings list them, loads the first one (or the one named
// on the command line) and runs frames until the game quits or the given time has passed. The VR buttons named with
// --press are pressed at their time, as a finger pushing them fully in would.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        const string Usage = "usage: BallSnatch [scene] [--seconds N] [--press BUTTON[@SECONDS]]...\n" +
            "  scene: Splash (default), MainMenu, \"The Arena\", \"Network 2\", TutorialV2, TutorialTest\n" +
            "  --press: press the VR button of the object named BUTTON (a GameButtonUI such as NormalAIButton, or its\n" +
            "           \"Button\"; a path like NormalAIButton/Button works too) SECONDS after the start (default: at once)\n" +
            "  --realtime: run the frames at the pace of the clock (for two processes that play \"Network 2\" together)\n" +
            "  --port N, --broadcast-port N: the host's port and the port of its announcement (defaults 7777, 47777)\n" +
            "  --show NAME: print what the object named NAME shows each time that changes: its text, else where it is, or gone";

        public static int Main(string[] args)
        {
            string scene = "Splash";
            float seconds = 60f;
            var presses = new List<(string name, float at)>();
            bool realtime = false;
            var shows = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seconds" && i + 1 < args.Length) seconds = float.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--press" && i + 1 < args.Length)
                {
                    var press = args[++i].Split('@');
                    presses.Add((press[0], press.Length > 1 ? float.Parse(press[1], CultureInfo.InvariantCulture) : 0f));
                }
                else if (args[i] == "--realtime") realtime = true;
                else if (args[i] == "--port" && i + 1 < args.Length) Scenes.NetworkPort = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--broadcast-port" && i + 1 < args.Length) Scenes.BroadcastPort = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--show" && i + 1 < args.Length) shows[args[++i]] = "gone";
                else if (args[i] == "--help" || args[i].StartsWith("--")) { Console.WriteLine(Usage); return args[i] == "--help" ? 0 : 2; }
                else scene = args[i];
            }
            Scenes.Register();
            Engine.LoadScene(scene);
            Console.WriteLine($"Scene: {Engine.ActiveScene}");
            string shown = Engine.ActiveScene;
            presses.Sort((a, b) => a.at.CompareTo(b.at));
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (float t = 0f; t < seconds && !Engine.QuitRequested; t += Scenes.FrameTime)
            {
                Engine.Step(Scenes.FrameTime);
                while (presses.Count > 0 && presses[0].at <= t + Scenes.FrameTime / 2f)
                {
                    Console.WriteLine(Press(presses[0].name) ? $"Pressed {presses[0].name}." : $"No button {presses[0].name} is shown to press.");
                    presses.RemoveAt(0);
                }
                if (Engine.ActiveScene != shown) Console.WriteLine($"Scene: {shown = Engine.ActiveScene}");
                foreach (var name in new List<string>(shows.Keys))
                    if (Shown(name) is var now && now != shows[name]) Console.WriteLine($"{name}: {shows[name] = now}");
                if (realtime) System.Threading.Thread.Sleep(Math.Max(0, (int)((t + Scenes.FrameTime) * 1000f - clock.ElapsedMilliseconds)));
            }
            Console.WriteLine(Engine.QuitRequested ? "Quit." : $"Stopped after {seconds} s in {Engine.ActiveScene}.");
            return 0;
        }

        // What an object shows: its text, else where it is; "gone" once it is not shown.
        static string Shown(string name)
        {
            var found = GameObject.Find(name);
            if (!found) return "gone";
            var text = found.GetComponent<TextMesh>();
            var at = found.transform.position;
            return text ? text.text : string.Format(CultureInfo.InvariantCulture, "at ({0:0.0}, {1:0.0}, {2:0.0})", at.x, at.y, at.z);
        }

        // What VRButton does when a finger has pushed it fully in: the press sound, its onPress event, its effect.
        // Only a button that is shown (active and enabled) can be pressed.
        static bool Press(string name)
        {
            var found = GameObject.Find(name);
            var ui = found ? found.GetComponent<GameButtonUI>() : null;
            var button = ui ? ui.Button.GetComponent<VRButton>() : found ? found.GetComponent<VRButton>() : null;
            if (!button || !button.isActiveAndEnabled) return false;
            SFXManager.PlayButtonPress(button.gameObject);
            button.onPress.Invoke();
            if (button.effect) UnityEngine.Object.Instantiate(button.effect, button.transform.position, button.transform.rotation);
            return true;
        }
    }
}
