using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// "The Arena" as a player meets it: a difficulty button pressed by the finger starts the countdown, the wall opens on
// five orbs a side and the AI opponent, whose spells wear the player's core down until the match ends on the lose
// screen; its button leads back to the main menu. Then the rules the match rests on.
public class ArenaTests : Game
{
    const float Frame = Example.Scenes.FrameTime;

    // The same draws each run: the orbs that spawn and the AI's picks and throws.
    public ArenaTests()
    {
        // Both generators are seeded, since the spawns and the AI's choices draw from them.
        Random.InitState(11);
        MyRandom.InitState(11);
    }

    static Transform Right => GameObject.Find("RightHandAnchor").transform;
    static WallHealthBarV2 BlueWall => GameObject.Find("BlueWallHealth").GetComponent<WallHealthBarV2>();
    static string Shown(string name) => GameObject.Find(name).GetComponent<TextMesh>().text;
    static string Wrist => GameObject.Find("HealthDisplay").transform.Find("DisplayFront/Health").GetComponent<TextMesh>().text;

    static IEnumerable<BallBehaviour> Orbs => Object.FindObjectsOfType<BallBehaviour>();
    /// <summary>
    /// A pedestal orb is unshot, held by no hand (no parent) and within 0.1 of its row's z. The
    /// player's row is at -6.5 and the AI's at 6.5.
    /// </summary>
    static BallBehaviour[] Pedestal(float z) =>
        Orbs.Where(o => !o.IsShot() && o.transform.parent == null && Mathf.Abs(o.transform.position.z - z) < 0.1f).ToArray();

    // The right index finger pushes the panel's VR button fully in, then the hand goes back to rest.
    static void Push(string panel)
    {
        var button = GameObject.Find(panel).GetComponent<GameButtonUI>().Button.GetComponent<VRButton>();
        Right.position = button.transform.position;
        Assert.True(RunUntil(() => button.IsPressed, 0.5f));
        // The hand goes back to rest so the finger leaves the button; the next frame lets it come
        // out.
        Right.localPosition = new Vector3(0.25f, 1.2f, 0.3f);
        Engine.Step(Frame);
    }

    // Loads the arena and picks Hard, the shortest match, until the orbs are out.
    static void StartHardMatch()
    {
        Load("The Arena");
        Push("HardAIButton");
        // Six seconds cover the three-second countdown and the spawn of the AI's row.
        Assert.True(RunUntil(() => Pedestal(6.5f).Length == 5, 6f));
    }

    // The core's health gone at once, as the end of a match; the AI's throws are the subject of the tests above.
    static void LoseAtOnce()
    {
        StartHardMatch();
        Object.FindObjectOfType<ArenaLogic>().BlueTakeDamage(100);
    }

    [Fact]
    public void ADifficultyButtonStartsTheCountdownShowingThatLevel()
    {
        Load("The Arena");
        Push("HardAIButton");
        // The countdown shows 3 on the press itself and drops by one each second.
        Assert.Equal("3\nSelected: Hard", Shown("CenterText"));
        Assert.Equal("AnnoucerCountDownSFXList2", GameObject.Find("2DSounds").GetComponent<AudioSource>().lastPlayed.name);
        Run(1f);
        Assert.Equal("2\nSelected: Hard", Shown("CenterText"));
    }

    [Fact]
    public void TheCountdownsEndBringsFiveOrbsASideAndWakesTheAI()
    {
        Load("The Arena");
        Push("NormalAIButton");
        // At 2.5 s into the countdown nothing has spawned yet; the orbs must appear within the
        // following 2 s.
        Run(2.5f);
        Assert.Empty(Orbs);

        Assert.True(RunUntil(() => Orbs.Any(), 2f));
        Assert.False(GameObject.Find("NormalAIButton").GetComponent<GameButtonUI>().Button.activeSelf);
        // A dissolve amount of 1 means the centre wall is fully gone.
        Assert.Equal(1f, GameObject.Find("CenterWall").GetComponent<MeshRenderer>().material.GetFloat("_DissolveAmount"), 3);
        Assert.True(Object.FindObjectOfType<SupportSpawner>().enabled);
        foreach (var side in new[] { -6.5f, 6.5f })
            Assert.Equal(new[] { -1.8f, -0.9f, 0f, 0.9f, 1.8f }, Pedestal(side).Select(o => Mathf.Round(o.transform.position.x * 10f) / 10f).OrderBy(x => x));
        Run(0.5f);
        // Half a second after spawning, the orbs have grown to 0.5.
        Assert.All(Pedestal(-6.5f), o => Assert.Equal(0.5f, o.transform.localScale.x, 3));

        // The AI reaches for its first element.
        var ai = Object.FindObjectOfType<SimpleAI>();
        Assert.True(RunUntil(() => Orbs.Any(o => o.transform.parent == ai.leftHand.transform || o.transform.parent == ai.rightHand.transform), 2f));
    }

    [Fact]
    public void TheAIPicksTwoElementsCombinesThemAndThrowsSpellsThatHurtThePlayersCore()
    {
        StartHardMatch();
        var ai = Object.FindObjectOfType<SimpleAI>();
        BallBehaviour[] Held(GameObject hand) => hand.GetComponentsInChildren<BallBehaviour>();
        // The element types are the values up to LIGHTNING; merged spells come after it.
        bool IsElement(BallBehaviour o) => o.info.type <= SpellInfo.SpellType.LIGHTNING;

        var row = Pedestal(6.5f);
        // Two held non-elements mean each AI hand now holds a merged spell.
        Assert.True(RunUntil(() => Held(ai.leftHand).Concat(Held(ai.rightHand)).Count(o => !IsElement(o)) == 2, 3f));
        // The two orbs taken from the row snapshot are destroyed by the merge and now compare
        // equal to null.
        var picked = row.Where(o => o == null).ToArray();
        Assert.Equal(2, picked.Length);
        // Both elements' flags are ORed and looked up in the table below. For example, FIRE 1 |
        // ICE 2 = 3 gives EXPLOSIVE_BALL, and FIRE twice stays 1, giving FIRE_BALL.
        var spell = Merged(picked[0].info.type | picked[1].info.type);
        Assert.Equal(spell, Held(ai.leftHand).Single().info.type);
        Assert.Equal(spell, Held(ai.rightHand).Single().info.type);
        // Five orbs minus the two picked leaves three on the AI's row.
        Assert.Equal(3, Pedestal(6.5f).Length);

        Assert.True(RunUntil(() => BlueWall.Health < 100f, 20f));
        var points = GameObject.Find("BlueWallHealth").transform.Find("Markings/PointNumber").GetComponent<TextMesh>();
        // The readout shows the wall's health rounded up to a whole number.
        Assert.Equal(Mathf.CeilToInt(BlueWall.Health).ToString(), points.text);
        // The wrist follows within 2 s, with a percent sign.
        Assert.True(RunUntil(() => Wrist == points.text + "%", 2f));
    }

    // What two elements merge into (SpellInfo flags: FIRE 1, ICE 2, LIGHTNING 4).
    static SpellInfo.SpellType Merged(SpellInfo.SpellType both) => (int)both switch
    {
        1 => SpellInfo.SpellType.FIRE_BALL,
        2 => SpellInfo.SpellType.FROSTBITE,
        3 => SpellInfo.SpellType.EXPLOSIVE_BALL,
        4 => SpellInfo.SpellType.OVERLOAD,
        5 => SpellInfo.SpellType.PLASMA_BALL,
        _ => SpellInfo.SpellType.SPARK_FLASH,
    };

    [Fact]
    public void LosingAllHealthEndsTheMatchOnTheLoseScreenAndSavesTheStats()
    {
        // Scores 10 to 50 are stored beforehand. After the loss the oldest is dropped, the rest
        // move down one slot, and -2000 goes last.
        for (int i = 0; i < 5; i++) PlayerPrefs.SetInt("MatchScore" + i, 10 * (i + 1));
        PlayerPrefs.SetInt("Stats3", 5);
        LoseAtOnce();
        Assert.Equal("DEFEATED", Wrist);
        Assert.Equal(1, PlayerPrefs.GetInt("Stats4-T"));
        Assert.False(PlayerPrefs.HasKey("Stats4-W"));
        // Stats3 rises from 5 to 105 on the loss.
        Assert.Equal(105, PlayerPrefs.GetInt("Stats3"));
        Assert.Equal(0, PlayerPrefs.GetInt("Stats2"));
        Assert.Equal(new[] { 20, 30, 40, 50, -2000 }, Enumerable.Range(0, 5).Select(i => PlayerPrefs.GetInt("MatchScore" + i)));

        Assert.True(RunUntil(() => GameObject.Find("LoseScoreScreen(Clone)") != null, 8f));
        Assert.Null(GameObject.Find("WinScoreScreen(Clone)"));
        // The score screen may take a while to reach its final value, so the test allows up to 20
        // s.
        Assert.True(RunUntil(() => Shown("ScoreValueText") == "-2000", 20f));
        Assert.Equal("LoseBGM", Object.FindObjectOfType<BGMManager>().GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void TheEndScreensButtonGoesBackToTheMainMenu()
    {
        LoseAtOnce();
        var button = GameObject.Find("EndScreenButton").GetComponent<GameButtonUI>().Button;
        Assert.True(RunUntil(() => button.activeInHierarchy, 20f));
        Push("EndScreenButton");
        Assert.True(RunUntil(() => Engine.ActiveScene == "MainMenu", 1f));
    }

    [Fact]
    public void TheWallHealthReadOutStaysBetweenZeroAndAHundredAndHeals()
    {
        Load("The Arena");
        var wall = BlueWall;
        var markings = wall.transform.Find("Markings");
        // Forty markings of 2.5 health each: 70 health shows 28, and 12.5 health shows 5.
        int Shown() => Enumerable.Range(1, 40).Count(i => markings.Find(i.ToString()).localScale.x > 0.5f);
        string Number() => markings.Find("PointNumber").GetComponent<TextMesh>().text;

        wall.TakeDamage(30f);
        Run(0.3f);
        Assert.Equal(("70", 28), (Number(), Shown()));
        // Negative damage heals, and health stops at 100; damage of 250 stops it at 0.
        wall.TakeDamage(-50f);
        Run(0.3f);
        Assert.Equal((100f, "100", 40), (wall.Health, Number(), Shown()));
        wall.TakeDamage(250f);
        Run(0.3f);
        Assert.Equal((0f, "0", 0), (wall.Health, Number(), Shown()));
        wall.TakeDamage(-12.5f);
        Run(0.3f);
        // The number rounds up, so 12.5 shows "13".
        Assert.Equal((12.5f, "13", 5), (wall.Health, Number(), Shown()));
    }

    [Fact]
    public void AHealAtFullHealthLeavesTheWristAtAHundred()
    {
        Load("The Arena");
        // Two heals at full health must leave the wrist reading 100%.
        Object.FindObjectOfType<ArenaLogic>().BlueTakeDamage(-4);
        Object.FindObjectOfType<ArenaLogic>().BlueTakeDamage(-4);
        Run(0.3f);
        Assert.Equal("100%", Wrist);
    }

    // A hit, the fatal one within half a second, and one more once defeated: the wrist stays on DEFEATED, its bracelet
    // turned once.
    [Fact]
    public void TheWristStaysDefeatedThroughTheHitsAroundTheFatalOne()
    {
        Load("The Arena");
        var arena = Object.FindObjectOfType<ArenaLogic>();
        arena.BlueTakeDamage(30);
        // 30 + 70 = 100 is fatal, coming right after the first hit.
        arena.BlueTakeDamage(70);
        Run(3f);
        Assert.Equal("DEFEATED", Wrist);
        var bracelet = GameObject.Find("HealthDisplay").transform.Find("DisplayFront/Bracelet");
        var turned = bracelet.localRotation;
        arena.BlueTakeDamage(10);
        Run(3f);
        // An extra hit after defeat must not turn the bracelet again; the check is within a
        // degree.
        Assert.Equal(0f, Quaternion.Angle(turned, bracelet.localRotation), 1);
    }

    [Fact]
    public void APedestalRowRefillsOnlyWhenOneOrbIsLeft()
    {
        Load("The Arena");
        var spawner = Object.FindObjectOfType<ElementSpawner>();
        spawner.InitBlueSpawn();
        Engine.Step(Frame);
        var first = Pedestal(-6.5f);

        // As a merge does: the spawner is told, then the orbs go.
        void Consume(BallBehaviour orb)
        {
            spawner.PlayerOrbConsumed(orb.gameObject);
            Object.Destroy(orb.gameObject);
            Engine.Step(Frame);
        }
        Consume(first[0]);
        Consume(first[1]);
        spawner.PlayerOrbConsumed(first[1].gameObject);   // told twice: counts once
        Consume(first[2]);
        // Three orbs consumed leaves two on the row, with no refill yet.
        Assert.Equal(2, Pedestal(-6.5f).Length);

        // The fourth leaves a single orb, and that triggers the refill. The leftover is replaced,
        // and all five new orbs grow to 0.5.
        Consume(first[3]);
        Run(0.6f);
        var refilled = Pedestal(-6.5f);
        Assert.Equal(5, refilled.Length);
        Assert.True(first[4] == null);
        Assert.All(refilled, o => Assert.Equal(0.5f, o.transform.localScale.x, 3));
    }

    [Fact]
    public void TheAIKeepsPickingAndThrowingPairAfterPairAcrossARefill()
    {
        StartHardMatch();
        var thrown = new HashSet<BallBehaviour>();
        Assert.True(RunUntil(() =>
        {
            foreach (var o in Orbs) if (o.IsShot() && o.OwnerTag == "Enemy") thrown.Add(o);
            // Six thrown orbs are three pairs, enough to span a refill of the AI's row.
            return thrown.Count >= 6;
        }, 15f));
        // The first two pairs took four of the five elements, the row refilled and the third pair took two of it.
        Assert.Equal(3, Orbs.Count(o => o.info.type <= SpellInfo.SpellType.LIGHTNING && o.transform.position.z > 0f));
    }

    // The AI slams its Spark Flash down into its own sanctuary (seed 8 brings one within seconds) while the player holds still.
    [Fact]
    public void TheAIsSparkFlashIsNotCountedAsAThrowOfThePlayer()
    {
        // Reseeding after the constructor's seed of 11 makes seed 8 govern this match.
        Random.InitState(8);
        MyRandom.InitState(8);
        StartHardMatch();
        // Two shot Spark Flash orbs are the pair from one throw, one per hand.
        Assert.True(RunUntil(() => Orbs.Count(o => o.IsShot() && o.info.type == SpellInfo.SpellType.SPARK_FLASH) == 2, 10f));
        foreach (var key in new[] { "Throws1", "Throws2", "Throws3" })
            Assert.Equal(0, PlayerPrefs.GetInt(key));
    }

    // The Spark Flash throw takes both hands under the AI's turning body, and gives both back when it ends.
    [Fact]
    public void TheAIsSparkFlashThrowGivesBothHandsBackWhenItEnds()
    {
        Random.InitState(8);
        MyRandom.InitState(8);
        StartHardMatch();
        var ai = Object.FindObjectOfType<SimpleAI>();
        var (left, right) = (ai.leftHand.transform, ai.rightHand.transform);
        // This is where the hands hang before the throw; both must return to it after the throw.
        var beside = right.parent;
        Assert.True(RunUntil(() => right.parent == ai.transform, 10f));
        Assert.True(RunUntil(() => right.parent == beside, 5f));
        Assert.Same(beside, left.parent);
    }
}
