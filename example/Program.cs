// The start: registers the game's scenes as Unity's build settings list them, loads the first one (or the one named
// on the command line) and runs frames until the game quits or the given time has passed.
using System;
using System.Globalization;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        const string Usage = "usage: BallSnatch [scene] [--seconds N]\n  scene: Splash (default), MainMenu, \"The Arena\", \"Network 2\", TutorialV2, TutorialTest";

        public static int Main(string[] args)
        {
            string scene = "Splash";
            float seconds = 60f;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seconds" && i + 1 < args.Length) seconds = float.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--help" || args[i].StartsWith("--")) { Console.WriteLine(Usage); return args[i] == "--help" ? 0 : 2; }
                else scene = args[i];
            }
            Scenes.Register();
            Engine.LoadScene(scene);
            Console.WriteLine($"Scene: {Engine.ActiveScene}");
            string shown = Engine.ActiveScene;
            for (float t = 0f; t < seconds && !Engine.QuitRequested; t += Scenes.FrameTime)
            {
                Engine.Step(Scenes.FrameTime);
                if (Engine.ActiveScene != shown) Console.WriteLine($"Scene: {shown = Engine.ActiveScene}");
            }
            Console.WriteLine(Engine.QuitRequested ? "Quit." : $"Stopped after {seconds} s in {Engine.ActiveScene}.");
            return 0;
        }
    }
}
