/*
 * Tests each manager component on its own object in an empty scene, stepping one frame so that it
 * wakes and reads its saved level from PlayerPrefs. StatsManager checks that counts are added to
 * the stored values and that a second manager gives way to the first. MyRandom checks that a seed
 * replays its sequence. The BGM, SFX and RFX managers check that output is scaled by the saved
 * volume or vibration level. Managers are reached through their static instance members, so each
 * test wakes its manager before calling them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The managers that keep settings and stats: what they store, and what they play at the saved levels.
public class ManagerTests : Game
{
    // The manager on its object as a scene holds it: its fields set before it wakes.
    static T Manager<T>(System.Action<T> setup = null, params System.Type[] more) where T : Component
    {
        T manager;
        using (Engine.DeferAwake())
        {
            // The extra component types are created with the object, so a manager that needs an
            // AudioSource finds one when it wakes.
            manager = new GameObject(typeof(T).Name, more).AddComponent<T>();
            // The setup runs inside the deferred scope, so clips assigned here are in place before
            // the manager's own wake code reads them.
            setup?.Invoke(manager);
        }
        return manager;
    }

    [Fact]
    public void StatsManagerAddsToTheStoredStatsAcrossRuns()
    {
        var stats = Manager<StatsManager>();
        // One frame wakes the manager, which then serves as StatsManager.instance for the static
        // calls below.
        Engine.Step(Example.Scenes.FrameTime);
        StatsManager.instance.Add("Throws1", 2);
        StatsManager.instance.Add("Stats5", 1.5f);
        PlayerPrefs.Path = PlayerPrefs.Path;   // the next run reads the file anew
        stats.Add("Throws1", 3);
        // 2 added before the reload plus 3 after it gives 5, so Add builds on the saved value.
        Assert.Equal(5, stats.GetInt("Throws1"));
        Assert.Equal(1.5f, stats.GetFloat("Stats5"));
        // A key that was never written reads as 0.
        Assert.Equal(0, stats.GetInt("Never"));

        var second = Manager<StatsManager>();
        Engine.Step(Example.Scenes.FrameTime);
        Assert.Same(stats, StatsManager.instance);
        // The second manager must not replace the instance; it compares false as a destroyed Unity
        // object.
        Assert.False(second);
    }

    [Fact]
    public void MyRandomRepeatsItsSequenceForTheSameSeedWhateverElseDrawsNumbers()
    {
        MyRandom.InitState(1234);
        // A UnityEngine.Random draw comes before every MyRandom draw, so an equal second run shows
        // that MyRandom's sequence does not depend on that generator.
        var first = Enumerable.Range(0, 8).Select(_ => { Random.Range(0, 100); return MyRandom.Range(0, 1000); }).ToArray();
        MyRandom.InitState(1234);
        var second = Enumerable.Range(0, 8).Select(_ => MyRandom.Range(0, 1000)).ToArray();
        Assert.Equal(first, second);
        // Fails on a constant sequence, which would match trivially.
        Assert.True(first.Distinct().Count() > 1);
    }

    [Fact]
    public void BGMManagerFadesTheNewMusicInToTheSavedVolume()
    {
        // Saved before the manager wakes, so it is the level the manager reads.
        PlayerPrefs.SetFloat("BGM Volume", 0.3f);
        var bgm = Manager<BGMManager>(m => m.LobbyBGM = Example.Scenes.Silence("Lobby", 60f), typeof(AudioSource));
        Engine.Step(Example.Scenes.FrameTime);
        BGMManager.PlayLobbyBGM(0.5f, 0.5f);
        Run(1.5f);
        var source = bgm.GetComponent<AudioSource>();
        Assert.Same(bgm.LobbyBGM, source.clip);
        Assert.True(source.isPlaying);
        // After 1.5 s of frames the volume sits at the saved 0.3, not at either 0.5 passed to
        // PlayLobbyBGM.
        Assert.Equal(0.3f, source.volume, 3);
    }

    [Fact]
    public void SFXManagerPlaysAtTheSavedVolume()
    {
        PlayerPrefs.SetFloat("SFX Volume", 0.4f);
        var sfx = Manager<SFXManager>(m => m.ButtonPressedSFX = Example.Scenes.Silence("Button"));
        Engine.Step(Example.Scenes.FrameTime);

        SFXManager.PlayButtonPress(new GameObject("Button without a source"));
        // The button has no AudioSource, so the clip plays from a separate "One shot audio"
        // object.
        var oneShot = GameObject.Find("One shot audio").GetComponent<AudioSource>();
        Assert.Same(sfx.ButtonPressedSFX, oneShot.lastPlayed);
        Assert.Equal(0.4f, oneShot.lastVolume, 3);

        var source = new GameObject("Button", typeof(AudioSource)).GetComponent<AudioSource>();
        SFXManager.PlayButtonPress(source.gameObject);
        Assert.Same(sfx.ButtonPressedSFX, source.lastPlayed);
        // A button with its own source plays the clip on it, with the source's volume set to the
        // saved level.
        Assert.Equal(0.4f, source.volume, 3);
    }

    [Fact]
    public void SFXManagerPlaysAtFullVolumeBeforeAnyIsSaved()
    {
        Manager<SFXManager>(m => m.ButtonPressedSFX = Example.Scenes.Silence("Button"));
        Engine.Step(Example.Scenes.FrameTime);
        var source = new GameObject("Button", typeof(AudioSource)).GetComponent<AudioSource>();
        SFXManager.PlayButtonPress(source.gameObject);
        // With no "SFX Volume" key saved, the volume defaults to 1.
        Assert.Equal(1f, source.volume, 3);
    }

    [Fact]
    public void RFXManagerRumblesAtTheSavedVibrationLevel()
    {
        PlayerPrefs.SetFloat("Vibration Level", 0.5f);
        Manager<RFXManager>(m =>
        {
            m.GrabBallRumble = Example.Scenes.Silence("Grab");
            // Filling every sample with 0.8 gives the haptics clip built from it non-zero samples
            // to scale.
            m.GrabBallRumble.SetData(Enumerable.Repeat(0.8f, m.GrabBallRumble.samples).ToArray(), 0);
        });
        Engine.Step(Example.Scenes.FrameTime);
        // Clearing both channels after the wake frame leaves only the rumbles sent below.
        OVRHaptics.LeftChannel.Given.Clear();
        OVRHaptics.RightChannel.Given.Clear();

        RFXManager.RumbleLeft(RFXManager.OnGrabBallClip);
        Assert.Empty(OVRHaptics.RightChannel.Given);
        var felt = OVRHaptics.LeftChannel.Last;
        Assert.Equal(RFXManager.OnGrabBallClip.Samples.Length, felt.Samples.Length);
        Assert.True(RFXManager.OnGrabBallClip.Samples[0] > 0);
        // Each sample is scaled by the saved level and cut to a byte, e.g. 200 becomes 100.
        Assert.Equal((byte)(RFXManager.OnGrabBallClip.Samples[0] * 0.5f), felt.Samples[0]);

        RFXManager.instance.SetRumblePower(0f);
        RFXManager.Rumble(RFXManager.OnGrabBallClip);
        // At power 0 Rumble sends nothing, so the left channel still holds only the earlier clip.
        Assert.Single(OVRHaptics.LeftChannel.Given);
        Assert.Empty(OVRHaptics.RightChannel.Given);
    }
}
