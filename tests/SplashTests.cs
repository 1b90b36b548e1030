/*
 * Two facts around the "PlayedTutorial" pref: a first run from the splash goes to "TutorialV2" and
 * sets it to 1, so the second load in the same test goes to "MainMenu"; with it set, Space skips
 * the logo.
 */
using UnityEngine;
using Xunit;

public class SplashTests : Game
{
    [Fact]
    public void FirstRunGoesToTheTutorialAndLaterRunsToTheMenu()
    {
        Load("Splash");
        Assert.True(RunUntil(() => Engine.ActiveScene != "Splash", 20f));
        Assert.Equal("TutorialV2", Engine.ActiveScene);
        Assert.Equal(1, PlayerPrefs.GetInt("PlayedTutorial"));

        Load("Splash");
        Assert.True(RunUntil(() => Engine.ActiveScene != "Splash", 20f));
        Assert.Equal("MainMenu", Engine.ActiveScene);
    }

    [Fact]
    public void SpaceSkipsTheGameLogo()
    {
        PlayerPrefs.SetInt("PlayedTutorial", 1);
        Load("Splash");
        Run(8f);
        Input.SetKey(KeyCode.Space, true);
        Assert.True(RunUntil(() => Engine.ActiveScene == "MainMenu", 1.5f));
    }
}
