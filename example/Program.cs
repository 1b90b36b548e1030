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
            "           \"Button\"; a path like NormalAIButton/Button works too) SECONDS after the start (default: at once)";

        public static int Main(string[] args)
        {
            string scene = "Splash";
            float seconds = 60f;
            var presses = new List<(string name, float at)>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seconds" && i + 1 < args.Length) seconds = float.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--press" && i + 1 < args.Length)
                {
                    var press = args[++i].Split('@');
                    presses.Add((press[0], press.Length > 1 ? float.Parse(press[1], CultureInfo.InvariantCulture) : 0f));
                }
                else if (args[i] == "--help" || args[i].StartsWith("--")) { Console.WriteLine(Usage); return args[i] == "--help" ? 0 : 2; }
                else scene = args[i];
            }
            Scenes.Register();
            Engine.LoadScene(scene);
            Console.WriteLine($"Scene: {Engine.ActiveScene}");
            string shown = Engine.ActiveScene;
            presses.Sort((a, b) => a.at.CompareTo(b.at));
            for (float t = 0f; t < seconds && !Engine.QuitRequested; t += Scenes.FrameTime)
            {
                Engine.Step(Scenes.FrameTime);
                while (presses.Count > 0 && presses[0].at <= t + Scenes.FrameTime / 2f)
                {
                    Console.WriteLine(Press(presses[0].name) ? $"Pressed {presses[0].name}." : $"No button {presses[0].name} is shown to press.");
                    presses.RemoveAt(0);
                }
                if (Engine.ActiveScene != shown) Console.WriteLine($"Scene: {shown = Engine.ActiveScene}");
            }
            Console.WriteLine(Engine.QuitRequested ? "Quit." : $"Stopped after {seconds} s in {Engine.ActiveScene}.");
            return 0;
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
