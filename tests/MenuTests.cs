/*
 * Loads MainMenu and plays it with simulated hands: anchors are placed and turned, triggers are
 * pressed through SetButton, and wrist flicks and throws are given through SetController, with
 * frames stepped by hand. The helpers build on each other: PointAt aims through Reach, Grab points
 * and presses, Confirm grabs and moves into the ring, and Slide opens the settings panel and
 * touches a slider bar. Results are read from what the scene exposes: rim colours, layers, haptics
 * channels, PlayerPrefs, panel texts and the active scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static OVRInput;

// The main menu as a player uses it: pointing at orbs and taking them, confirming one in the ring, the settings
// sliders, the stats panel.
public class MenuTests : Game
{
    const float Frame = Example.Scenes.FrameTime;

    static Transform Left => GameObject.Find("LeftHandAnchor").transform;
    static Transform Right => GameObject.Find("RightHandAnchor").transform;
    static Vector3 Head => OVRHandData.centerEye.position;

    // Holds the hand at a point, the palm turned so that the hand aims along the line from the head through it.
    static void Reach(Transform hand, Vector3 at)
    {
        // The hand looks along the line from the head through the point, so its ray starts and
        // ends on that line.
        var aim = (at - Head).normalized;
        hand.position = at;
        // The extra 30° yaw is mirrored between the hands: negative for the left, positive for the
        // right.
        hand.rotation = Quaternion.LookRotation(aim) * Quaternion.Euler(0f, hand == Left ? -30f : 30f, 0f);
    }

    /// <summary>
    /// The hand is put 0.5 m from the head toward the target, e.g. 0.5 m forward for a target
    /// straight ahead, so its aim passes through the target.
    /// </summary>
    static void PointAt(Transform hand, Vector3 target) => Reach(hand, Head + (target - Head).normalized * 0.5f);

    static void Press(RawButton trigger)
    {
        // The trigger is held for one frame and released for one, so the menu sees both the press
        // and the release.
        SetButton(trigger, true);
        Engine.Step(Frame);
        SetButton(trigger, false);
        Engine.Step(Frame);
    }

    // Points the right hand at the orb and takes it.
    static GameObject Grab(GameObject orb)
    {
        PointAt(Right, orb.transform.position);
        Engine.Step(Frame);
        Press(RawButton.RIndexTrigger);
        // 0.6 s of frames after the press; callers then treat the orb as held.
        Run(0.6f);
        return orb;
    }

    // Brings the held orb into the confirmation ring with the wrist rolled by the given angle.
    static void IntoRing(float roll)
    {
        Right.position = GameObject.Find("ConfirmRing").transform.position;
        // The rotation is set in world space with only a roll about z, so it replaces whatever aim
        // the grab left.
        Right.rotation = Quaternion.Euler(0f, 0f, roll);
    }

    static void Confirm(string orb)
    {
        Grab(GameObject.Find(orb));
        IntoRing(0f);
    }

    // Opens the settings panel by pointing at it, then touches the slider at the given value.
    static void Slide(string slider, float value)
    {
        PointAt(Right, GameObject.Find("SettingsPanel").transform.position);
        // The panel is opened by 1.5 s of pointing before its sliders can be touched.
        Run(1.5f);
        // The bar's local x runs from -0.5 to 0.5, so value - 0.5 maps 0..1 onto it, e.g. 0.4
        // touches local x -0.1.
        Reach(Right, GameObject.Find(slider).transform.Find("Bar").TransformPoint(new Vector3(value - 0.5f, 0f, 0f)));
        Engine.Step(Frame);
    }

    static void Rest(Transform hand)
    {
        // Rest is set in the parent's space, mirrored by hand, away from the menu objects.
        hand.localPosition = new Vector3(hand == Left ? -0.25f : 0.25f, 1.2f, 0.3f);
        hand.rotation = Quaternion.identity;
    }

    [Fact]
    public void PointingAtAnOrbHighlightsItAndTheTriggerTakesIt()
    {
        Load("MainMenu");
        var play = GameObject.Find("PlaySphere");
        PointAt(Right, play.transform.position);
        Engine.Step(Frame);
        var rim = play.GetComponent<MeshRenderer>().material.GetVector("_RimColor");
        // Aiming at the orb turns its rim colour to (1, 0.86, 0, 1).
        Assert.Equal((1f, 0.86f, 0f, 1f), (rim.x, rim.y, rim.z, rim.w));
        // Hovering also sends a rumble to the aiming hand.
        Assert.NotEmpty(OVRHaptics.RightChannel.Given);
        // Unity's == treats a destroyed orb as null too; pointing alone takes nothing.
        Assert.True(MenuHandBehavior.orb == null);

        Press(RawButton.RIndexTrigger);
        Run(1f);
        Assert.Same(play, MenuHandBehavior.orb);
        // A held orb moves to the "Mergable Element Orbs" layer, ends within 0.15 of the hand, and
        // the ring grows to 0.75 with the arrow shown.
        Assert.Equal("Mergable Element Orbs", LayerMask.LayerToName(play.layer));
        Assert.InRange(Vector3.Distance(play.transform.position, Right.position), 0f, 0.15f);
        Assert.Equal(0.75f, GameObject.Find("ConfirmRing").transform.localScale.x, 2);
        Assert.True(GameObject.Find("DirectedArrow").GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void OnlyWhatTheHandAimsAtIsHighlightedAndTaken()
    {
        Load("MainMenu");
        var play = GameObject.Find("PlaySphere");
        var exit = GameObject.Find("ExitSphere");
        var panel = GameObject.Find("StatsPanelBillboard");
        PointAt(Right, panel.transform.position);
        Engine.Step(Frame);
        PointAt(Right, play.transform.position);
        Engine.Step(Frame);
        // Once the aim moves on, the panel that was pointed at first is no longer hovered.
        Assert.False(panel.GetComponent<MenuHoverPanel>().hovered);

        Grab(play);
        PointAt(Right, exit.transform.position);
        Engine.Step(Frame);
        PointAt(Right, panel.transform.position);
        Engine.Step(Frame);
        var rim = exit.GetComponent<MeshRenderer>().material.GetVector("_RimColor");
        // After the aim moves off the exit orb, its rim reads (0.3, 0.6, 1, 1).
        Assert.Equal((0.3f, 0.6f, 1f, 1f), (rim.x, rim.y, rim.z, rim.w));
        Press(RawButton.RIndexTrigger);
        // Pressing the trigger while holding an orb keeps that orb and takes nothing else.
        Assert.Same(play, MenuHandBehavior.orb);
    }

    [Fact]
    public void AFlickOfTheWristPutsTheOrbBack()
    {
        Load("MainMenu");
        var play = GameObject.Find("PlaySphere");
        var start = play.transform.position;
        Grab(play);
        // A spin of 25 about z for a single frame counts as a flick; it is set back to zero right
        // after.
        SetController(Controller.RTouch, angularVelocity: new Vector3(0f, 0f, 25f));
        Engine.Step(Frame);
        SetController(Controller.RTouch, angularVelocity: Vector3.zero);
        Run(1f);
        Assert.True(MenuHandBehavior.orb == null);
        Assert.Equal("Blue Orbs", LayerMask.LayerToName(play.layer));
        // The orb returns to the "Blue Orbs" layer and to within 1 mm of where it started.
        Assert.InRange(Vector3.Distance(play.transform.position, start), 0f, 0.001f);
    }

    [Fact]
    public void TouchingTheHandsTogetherPassesTheOrb()
    {
        Load("MainMenu");
        var play = Grab(GameObject.Find("PlaySphere"));
        // The left hand meets the right for one frame; the hands then part, and the orb goes with
        // the left.
        Left.position = Right.position;
        Engine.Step(Frame);
        Rest(Left);
        Rest(Right);
        Run(0.5f);
        Assert.InRange(Vector3.Distance(play.transform.position, Left.position), 0f, 0.15f);
    }

    [Fact]
    public void PlayBringsTheAIAndVSOrbsAndTheAIOrbRolledIntoTheRingStartsAMatch()
    {
        Load("MainMenu");
        Confirm("PlaySphere");
        Assert.True(RunUntil(() => GameObject.Find("AISphere(Clone)") != null, 10f));
        Run(1f);
        var ai = GameObject.Find("AISphere(Clone)");
        // Both new orbs rise to a height of 2.5.
        Assert.Equal(2.5f, ai.transform.position.y, 2);
        Assert.Equal(2.5f, GameObject.Find("VSSphere(Clone)").transform.position.y, 2);

        Grab(ai);
        IntoRing(45f);
        Run(1.5f);
        // Held in the ring at a 45° roll for 1.5 s, Lock1 moves to a local height of 0.25.
        Assert.Equal(0.25f, GameObject.Find("ConfirmRing").transform.Find("Locks/Lock1").localPosition.y, 2);
        Assert.True(MenuHandBehavior.Enable);
        // Turning back to 0° in the ring starts the match.
        IntoRing(0f);
        Assert.True(RunUntil(() => Engine.ActiveScene == "The Arena", 15f));
    }

    [Fact]
    public void TheTutorialOrbStartsTheTutorial()
    {
        Load("MainMenu");
        Confirm("TutorialSphere");
        Assert.True(RunUntil(() => Engine.ActiveScene == "TutorialV2", 15f));
    }

    [Fact]
    public void TheExitOrbQuitsTheGame()
    {
        Load("MainMenu");
        Confirm("ExitSphere");
        // Quitting shows as Engine.QuitRequested rather than as a scene change.
        Assert.True(RunUntil(() => Engine.QuitRequested, 15f));
    }

    [Fact]
    public void TheBGMSliderSetsAndSavesTheMusicVolume()
    {
        Load("MainMenu");
        // Two seconds pass before the slide, and the music source's volume is then expected to
        // equal the slider value.
        Run(2f);
        Slide("BGM Slider", 0.4f);
        Assert.Equal(0.4f, PlayerPrefs.GetFloat("BGM Volume"), 3);
        Assert.Equal(0.4f, Object.FindObjectOfType<BGMManager>().GetComponent<AudioSource>().volume, 3);
    }

    [Fact]
    public void TheSFXSliderSetsAndSavesTheSoundVolume()
    {
        Load("MainMenu");
        Slide("SFX Slider", 0.3f);
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("SFX Volume"), 3);
        Assert.Equal(0.3f, SFXManager.instance.SFXVolume, 3);
    }

    [Fact]
    public void TheVibrationSliderSetsAndSavesTheRumbleStrength()
    {
        Load("MainMenu");
        RFXManager.OnHoverBallClip = new OVRHapticsClip(new byte[] { 200, 200 }, 2);   // the scene's rumble clips are blank
        Slide("Vibration Slider", 0.5f);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("Vibration Level"), 3);
        // The 200 samples scaled by the level 0.5 arrive as 100.
        Assert.Equal(100, OVRHaptics.LeftChannel.Last.Samples[0]);
    }

    [Fact]
    public void LettingGoOfTheThresholdSliderGivesTheOtherHandASpellToThrow()
    {
        Load("MainMenu");
        Slide("Threshold Slider", 0.5f);
        Rest(Right);
        // Resting the right hand releases the threshold slider; the frame after the release saves
        // the value and puts a spell in the left hand.
        Engine.Step(Frame);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("Throw Threshold"), 3);
        var spell = Object.FindObjectOfType<BallBehaviour>();
        Assert.True(spell.transform.IsChildOf(Left));

        // The speed grows by ×1.2 each frame from 1 while below 3.2 (1, 1.2, 1.44, 1.73, 2.07,
        // 2.49, 2.99): seven frames of swing.
        for (float speed = 1f; speed < 3.2f; speed *= 1.2f)
        {
            SetController(Controller.LTouch, velocity: new Vector3(0f, 0.2f, 1f) * speed);
            Engine.Step(Frame);
        }
        Assert.Null(spell.transform.parent);
        Assert.Equal("Blue Orbs", LayerMask.LayerToName(spell.gameObject.layer));
        Assert.True(spell.GetComponent<Rigidbody>().velocity.z > 5f);
        // After the throw the spell has no parent, is on "Blue Orbs", moves forward faster than 5,
        // and the left hand is free again.
        Assert.True(Left.GetComponent<MenuHandBehavior>().UpdateHand);
    }

    [Fact]
    public void ASliderDoesNothingOnceItsPanelIsClosed()
    {
        Load("MainMenu");
        PointAt(Right, GameObject.Find("SettingsPanel").transform.position);
        Run(1.5f);
        // Resting the hand for 1.5 s closes the panel again.
        Rest(Right);
        Run(1.5f);
        Right.position = GameObject.Find("BGM Slider").transform.Find("Bar").position;
        Run(1f);
        // Touching the bar with the panel closed saves nothing.
        Assert.False(PlayerPrefs.HasKey("BGM Volume"));
    }

    [Fact]
    public void TheStatsPanelShowsTheSavedStats()
    {
        PlayerPrefs.SetInt("Throws1", 12);
        PlayerPrefs.SetInt("Throws2", 3);
        PlayerPrefs.SetInt("Throws3", 5);
        PlayerPrefs.SetInt("Stats1", 9);
        PlayerPrefs.SetInt("Stats2", 340);
        PlayerPrefs.SetInt("Stats3", 120);
        PlayerPrefs.SetInt("Stats4-W", 3);
        PlayerPrefs.SetInt("Stats4-T", 4);
        PlayerPrefs.SetInt("Stats5", 7);
        int[] scores = { 0, 250, 500, 1000, 750 };
        for (int i = 0; i < scores.Length; i++) PlayerPrefs.SetInt("MatchScore" + i, scores[i]);
        Load("MainMenu");
        var panel = Object.FindObjectOfType<MenuStatsPanel>();
        Assert.Equal("12\n3\n5", panel.throwsText.text);
        // 75% is Stats4-W over Stats4-T, 3 of 4.
        Assert.Equal("9\n340\n120\n75%\n\n7\n0", panel.gameStatsText.text);
        // Each match score is shown as a percent of 1000, e.g. 250 as 25%.
        Assert.Equal(new[] { "0%", "25%", "50%", "100%", "75%" }, panel.accText.Select(t => t.text));
        Assert.Equal("FPS 60", panel.fps.text);
    }

    [Fact]
    public void F1JumpsToTheOldTutorial()
    {
        Load("MainMenu");
        // F1 held for one frame switches scenes at once.
        Input.SetKey(KeyCode.F1, true);
        Engine.Step(Frame);
        Assert.Equal("TutorialTest", Engine.ActiveScene);
    }
}
