// What every test starts from: a fresh player with the example's scenes and a PlayerPrefs file of its own.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Engine is static state shared by every test, which is why the assembly turns test
/// parallelization off.
/// </summary>
public abstract class Game : IDisposable
{
    /// <summary>
    /// A new file per test instance, so no stored pref leaks from one test into the next.
    /// </summary>
    readonly string prefs = Path.Combine(Path.GetTempPath(), "ballsnatch-test-" + Guid.NewGuid() + ".txt");

    protected Game()
    {
        // The path is set before Reset and Register, so anything they read or write goes to this
        // test's file.
        PlayerPrefs.Path = prefs;
        Engine.LogToConsole = false;
        Engine.Reset();
        Example.Scenes.Register();
    }

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(prefs);
    }

    protected static void Load(string scene)
    {
        Engine.LoadScene(scene);
        Engine.Step(Example.Scenes.FrameTime);
    }

    protected static void Run(float seconds) => Engine.Run(seconds, Example.Scenes.FrameTime);

    // What the game logs (messages, errors, exceptions its scripts throw) while the action runs.
    protected static string Logged(Action action)
    {
        var (console, log) = (Console.Out, new StringWriter());
        Console.SetOut(log);
        Engine.LogToConsole = true;
        try { action(); }
        finally { Engine.LogToConsole = false; Console.SetOut(console); }
        return log.ToString();
    }

    // Runs frames until the condition holds, at most the given time; true when it held.
    protected static bool RunUntil(Func<bool> condition, float seconds)
    {
        // With zero seconds the loop never runs and the condition is checked once without a frame.
        for (float t = 0; t < seconds; t += Example.Scenes.FrameTime)
        {
            if (condition()) return true;
            Engine.Step(Example.Scenes.FrameTime);
        }
        // Checked once more after the last frame, so a condition that came true on it still
        // counts.
        return condition();
    }
}
