using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static OVRInput;

// "The Arena" as the player's hands meet it: the head and hands are the rig's transforms, the triggers and swings the
// device stand-in's state. The match is started by pressing a difficulty button, as a finger does.
public abstract class ArenaGame : Game
{
    protected const float Frame = Example.Scenes.FrameTime;

    protected static Transform Left => GameObject.Find("LeftHandAnchor").transform;
    protected static Transform Right => GameObject.Find("RightHandAnchor").transform;
    protected static Vector3 Head => OVRHandData.centerEye.position;
    protected static L_HandMovementV2 LeftHand => Left.GetComponent<L_HandMovementV2>();
    protected static R_HandMovementV2 RightHand => Right.GetComponent<R_HandMovementV2>();

    // What a side's wall read-out shows of its core's health.
    protected static string Health(string side) => GameObject.Find(side + "WallHealth/Markings/PointNumber").GetComponent<TextMesh>().text;

    // The pedestals are filled from MyRandom: the seed sets which elements the player gets. The merge counts, kept for
    // the session, start at zero (the combination tips stop after ten merges).
    protected static void StartMatch(int seed)
    {
        // Reset before the scene loads, so the merge counts start at zero for every match.
        BallMerge.ResetMergeCounter();
        Load("The Arena");
        // Seeded after Load and right before the press, so the pedestal draws that follow the
        // press start from the seed.
        MyRandom.InitState(seed);
        var button = GameObject.Find("NormalAIButton").GetComponent<GameButtonUI>().Button.GetComponent<VRButton>();
        button.onPress.Invoke();
        // Five orbs, each grown past a scale of 0.49: the pedestals are filled and the orbs no
        // longer growing in.
        Assert.True(RunUntil(() => Pedestals().Length == 5 && Pedestals().All(o => o.transform.localScale.x > 0.49f), 6f));
    }

    // The player's element orbs lying on their pedestals.
    protected static GameObject[] Pedestals() => Object.FindObjectsOfType<BallBounce>()
        .Where(b => b.transform.position.z < 0f && b.gameObject.layer == LayerMask.NameToLayer("Blue Orbs"))
        .Select(b => b.gameObject).OrderBy(o => o.transform.position.x).ToArray();

    /// <summary>
    /// ElementAt throws when fewer than nth + 1 orbs of that element are on the pedestals.
    /// </summary>
    protected static GameObject Orb(string element, int nth = 0) => Pedestals().Where(o => o.name == element + "(Clone)").ElementAt(nth);

    protected static Transform Pedestal(GameObject orb) =>
        GameObject.Find("ElementManager").transform.Cast<Transform>().OrderBy(h => (h.position - orb.transform.position).sqrMagnitude).First();

    // A hand held out in front, apart from the other, the palm turned from the face.
    protected static void Rest(Transform hand, float height = 1.2f)
    {
        hand.localPosition = new Vector3(hand == Left ? -0.6f : 0.6f, height, 0.3f);
        hand.rotation = Quaternion.Euler(0f, 0f, hand == Left ? -90f : 90f);
    }

    // Holds the hand on the line from the head to the orb, the palm turned away from the face: the hand hovers it.
    protected static void PointAt(Transform hand, GameObject orb)
    {
        var aim = (orb.transform.position - Head).normalized;
        hand.position = Head + aim * 0.5f;
        // The 30° yaw, mirrored per hand, turns the palm away from the face while the hand aims at
        // the orb.
        hand.rotation = Quaternion.LookRotation(aim) * Quaternion.Euler(0f, hand == Left ? -30f : 30f, 0f);
    }

    // Turns the palm to the eye, as a player looks at what the hand holds.
    protected static void LookAtPalm(Transform hand) =>
        hand.rotation = Quaternion.LookRotation(hand.position - Head) * Quaternion.Euler(0f, hand == Left ? 90f : -90f, 0f);

    /// <summary>
    /// Press and release each get their own frame, so the hand sees the trigger go down and then
    /// up.
    /// </summary>
    protected static void Pull(Transform hand)
    {
        var trigger = hand == Left ? RawButton.LIndexTrigger : RawButton.RIndexTrigger;
        SetButton(trigger, true);
        Engine.Step(Frame);
        SetButton(trigger, false);
        Engine.Step(Frame);
    }

    // Points at the orb until the hand hovers it (the AI's spells and fire pools may be in between for a while).
    protected static void Hover(Transform hand, GameObject orb)
    {
        PointAt(hand, orb);
        var movement = hand.GetComponent<HandMovementV2>();
        Assert.True(RunUntil(() => movement.CurrentHoveringObject == orb, 5f));
    }

    // Hovers the orb, pulls the trigger and brings the hand back while the orb comes to it.
    protected static GameObject Take(Transform hand, GameObject orb)
    {
        Hover(hand, orb);
        Pull(hand);
        Rest(hand);
        // 1.5 s for the orb to fly to the hand after the trigger.
        Run(1.5f);
        return orb;
    }

    protected static Controller Touch(Transform hand) => hand == Left ? Controller.LTouch : Controller.RTouch;

    // A swing whose speed rises over two frames; the spell leaves with the hand's velocity times BallBehaviour's boost;
    // several hands may swing together.
    protected static void Swing(Transform hand, Vector3 spellVelocity) => Swing((hand, spellVelocity));
    protected static void Swing(params (Transform hand, Vector3 spellVelocity)[] swings)
    {
        // 0.7 then 1 makes the speed rise; the closing 0 leaves the controller at rest for the
        // next swing.
        foreach (var rise in new[] { 0.7f, 1f, 0f })
        {
            foreach (var (hand, spellVelocity) in swings)
                SetController(Touch(hand), velocity: spellVelocity / BallBehaviour.Velocity_Boost * rise);
            Engine.Step(Frame);
        }
    }

    // The velocity that takes a body from one point to another in the given time under full gravity.
    protected static Vector3 Aim(Vector3 from, Vector3 to, float time) => (to - from) / time - Physics.gravity * (time / 2f);

    /// <summary>
    /// Only the first held element is looked at; an empty hand gives null.
    /// </summary>
    protected static GameObject Held(HandMovementV2 hand) => hand.GetHeldElements().Count > 0 ? hand.GetHeldElements()[0] as GameObject : null;

    // Brings both hands to one point: held primitives merge.
    protected static void Together()
    {
        // One point and one rotation for both hands, so the held orbs overlap fully.
        Left.localPosition = Right.localPosition = new Vector3(0f, 1.2f, 0.4f);
        Left.rotation = Right.rotation = Quaternion.identity;
    }

    // Takes two elements of the pedestals and merges them: each hand then holds the spell, raised above the head (a
    // throw from below it is a lob, BallBehaviour.Throw).
    protected static void Combine(GameObject left, GameObject right)
    {
        Take(Left, left);
        Take(Right, right);
        Together();
        Assert.True(RunUntil(() => RightHand.HoldingSpell && LeftHand.HoldingSpell, 3f));
        // Raised to 1.7 so a throw from here is not a lob.
        Rest(Left, 1.7f);
        Rest(Right, 1.7f);
        Run(0.3f);
    }
}

// Picking an element, looking at it, passing it between the hands, putting it back, merging two into a spell and
// throwing the spell; the alert for a throw of an element; the support orbs' buffs.
public class HandTests : ArenaGame
{
    static string Text(GameObject orb, string name) =>
        orb.GetComponentsInChildren<TextMesh>().FirstOrDefault(t => t.name == name)?.text;

    [Fact]
    public void PickingAnElementHoldsItAndTurningThePalmShowsItsDescription()
    {
        StartMatch(4);
        var fire = Orb("Fire");
        var top = Pedestal(fire).Find("Top").GetComponent<MeshRenderer>().material;
        Hover(Right, fire);
        Pull(Right);
        Rest(Right);
        Run(1.5f);
        Assert.Same(fire, Held(RightHand));
        // The orb sits within 5 cm of the hand's pivot once it has arrived.
        Assert.InRange(Vector3.Distance(fire.transform.position, Right.Find("Hand/HandPivot").position), 0f, 0.05f);
        // The pedestal's top turns grey while its orb is away.
        Assert.Equal(Color.grey, top.color);
        // No label until the palm is turned to the eye.
        Assert.Null(Text(fire, "Label"));

        LookAtPalm(Right);
        Run(0.5f);
        Assert.Equal("Fire Primitive", Text(fire, "Label"));
        Assert.Equal("Mergable - Non-throwable", Text(fire, "Descript"));
    }

    [Fact]
    public void TouchingTheOtherHandPassesTheOrbToIt()
    {
        StartMatch(4);
        var ice = Take(Right, Orb("Ice"));
        Left.position = Right.position;
        // One frame of contact is enough for the pass; the hands then part.
        Engine.Step(Frame);
        Rest(Left);
        Run(1.5f);
        Assert.Same(ice, Held(LeftHand));
        Assert.Empty(RightHand.GetHeldElements());
        Assert.InRange(Vector3.Distance(ice.transform.position, Left.Find("Hand/HandPivot").position), 0f, 0.05f);

        LookAtPalm(Left);
        Run(0.5f);
        Assert.Equal("Ice Primitive", Text(ice, "Label"));
    }

    [Fact]
    public void AFlickOfTheWristPutsTheOrbBackAndLightsItsPedestalAgain()
    {
        StartMatch(4);
        var lightning = Orb("Lightning");
        var start = lightning.transform.position;
        var pedestal = Pedestal(lightning);
        Take(Left, lightning);
        Assert.False(pedestal.Find("Particles").GetComponent<ParticleSystem>().isPlaying);

        // A single frame of roll, -25 about z for the left hand, then still: a flick, not a held
        // turn.
        SetController(Controller.LTouch, angularVelocity: new Vector3(0f, 0f, -25f));
        Engine.Step(Frame);
        SetController(Controller.LTouch, angularVelocity: Vector3.zero);
        Run(1f);
        Assert.Empty(LeftHand.GetHeldElements());
        Assert.Equal("Blue Orbs", LayerMask.LayerToName(lightning.layer));
        // Back within 1 cm of where it lay, on the Blue Orbs layer again.
        Assert.InRange(Vector3.Distance(lightning.transform.position, start), 0f, 0.01f);
        Assert.Equal(Color.white, pedestal.Find("Top").GetComponent<MeshRenderer>().material.color);
        Assert.True(pedestal.Find("Particles").GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void BringingTwoElementsTogetherMergesThemIntoTheirSpell()
    {
        StartMatch(4);
        var fire = Take(Left, Orb("Fire"));
        var ice = Take(Right, Orb("Ice"));
        // The tip shows the combination's name as soon as both hands hold elements, before they
        // meet.
        var tip = GameObject.Find("CombinationTip(Clone)");
        Assert.Equal("Steam Cloud", tip.transform.Find("Combination").GetComponent<TextMesh>().text);

        Together();
        Assert.True(RunUntil(() => GameObject.Find("CombinationHeader(Clone)/Percentage")?.GetComponent<TextMesh>().text == "Combination Complete", 3f));
        Assert.Equal("Steam Cloud", GameObject.Find("Output").GetComponent<TextMesh>().text);
        Run(0.2f);
        // Both elements are destroyed by the merge.
        Assert.True(fire == null && ice == null);
        Assert.Equal("Explosiveball(Clone)", Held(LeftHand).name);
        Assert.Equal("Explosiveball(Clone)", Held(RightHand).name);
        // Each hand gets its own copy of the spell.
        Assert.NotSame(Held(LeftHand), Held(RightHand));
        Assert.True(tip == null);
    }

    [Fact]
    public void TwoOverloadsHeldDoNotFuseButThrownToOnePointTheyDo()
    {
        StartMatch(4);
        Combine(Orb("Lightning", 0), Orb("Lightning", 1));
        var spells = new[] { Held(LeftHand), Held(RightHand) };
        Assert.All(spells, s => Assert.Equal("Overload(Clone)", s.name));
        Together();
        Run(0.5f);
        Rest(Left, 1.7f);
        Rest(Right, 1.7f);
        Run(0.3f);
        // Held overloads brought together stay two; only thrown ones fuse.
        Assert.Null(GameObject.Find("BigOverload(Clone)"));
        Assert.Equal(spells, new[] { Held(LeftHand), Held(RightHand) });

        var meet = new Vector3(0f, 3f, -4.5f);
        // Both throws take 0.4 s to the same point, so the spells arrive there at the same moment.
        Swing((Left, Aim(spells[0].transform.position, meet, 0.4f)), (Right, Aim(spells[1].transform.position, meet, 0.4f)));
        Assert.Empty(LeftHand.GetHeldElements());
        Assert.Empty(RightHand.GetHeldElements());
        Assert.True(RunUntil(() => GameObject.Find("BigOverload(Clone)"), 1f));
        Assert.True(spells[0] == null && spells[1] == null);
    }

    [Fact]
    public void AMergeInRangeGoesOnWhileAnEnemyOverloadAndAFingerPassThroughAHeldOrb()
    {
        StartMatch(4);
        var fire = Take(Left, Orb("Fire"));
        Take(Right, Orb("Ice"));
        // Hands 0.3 m apart: the orbs overlap and the merge is in range but not complete.
        Left.localPosition = new Vector3(-0.15f, 1.2f, 0.4f); // the orbs overlap, not yet together
        Right.localPosition = new Vector3(0.15f, 1.2f, 0.4f);
        Left.rotation = Right.rotation = Quaternion.identity;
        Assert.True(RunUntil(() => GameObject.Find("CombinationHeader(Clone)"), 1f));
        // Assert.True(header) below uses Unity's bool conversion: false once the header is
        // destroyed.
        var header = GameObject.Find("CombinationHeader(Clone)"); // gone if the merge in range were broken

        var enemy = Object.Instantiate(BallManager.GetInstance().Overload, fire.transform.position + Vector3.up, Quaternion.identity).GetComponent<BallBehaviour>();
        enemy.transform.localScale = Vector3.one * 0.3f;
        enemy.IsRedOrb = true;
        enemy.OwnerTag = "Enemy";
        // Dropped at 3 m/s from 1 m above the held fire orb, straight through it.
        enemy.Throw(Vector3.down * 3f, LayerMask.NameToLayer("Red Orbs"), false, true);
        Run(0.3f);
        // More than 0.5 m below the fire orb: the overload has passed through it, not stopped on
        // it.
        Assert.True(enemy.transform.position.y < fire.transform.position.y - 0.5f);
        var (rest, inside) = (Right.position, fire.transform.position);
        for (int i = 1; i <= 60; i++) // the other hand's finger slowly into the orb and out, the orbs still overlapping
        {
            // Fraction 1 - |i - 30| / 30: 1/30 at i 1, the orb's centre at i 30, back at rest at i
            // 60.
            Right.position = Vector3.Lerp(rest, inside, 1f - Mathf.Abs(i - 30) / 30f);
            Engine.Step(Frame);
        }
        Assert.True(header);

        Together();
        Assert.True(RunUntil(() => GameObject.Find("CombinationHeader(Clone)/Percentage")?.GetComponent<TextMesh>().text == "Combination Complete", 3f));
        Run(0.2f);
        Assert.Equal("Explosiveball(Clone)", Held(LeftHand).name);
    }

    [Fact]
    public void ASpellThroughTheAIsHeadHitsHarderAndTheEndScreenCountsTheHeadshot()
    {
        StartMatch(4);
        Combine(Orb("Fire", 0), Orb("Fire", 1));
        var spell = Held(RightHand);
        // The same end point as ThrowAtEnemyCore but in 0.8 s, a flatter arc through the AI's
        // head: 15 damage here, 10 there.
        Swing(Right, Aim(spell.transform.position, new Vector3(0f, 2f, 11.4f), 0.8f));
        Assert.True(RunUntil(() => spell == null, 2f));
        Assert.Equal("85", Health("Red"));
        // 100 damage to the blue side ends the match, so the end screen with its headshot count
        // appears.
        Object.FindObjectOfType<ArenaLogic>().BlueTakeDamage(100);
        Assert.True(RunUntil(() => GameObject.Find("HeadShotValueText")?.GetComponent<TextMesh>().text == "1\n", 30f));
    }

    [Fact]
    public void APlasmaThrownByHandLandsByTheEnemyCoreAndItsDetonationHurtsIt()
    {
        StartMatch(4);
        Combine(Orb("Fire", 0), Orb("Lightning", 0));
        var plasma = Held(RightHand).GetComponent<ConcentratedPlasma>();
        // Aimed low at z 10.5 so the plasma lands by the enemy core rather than hitting it.
        Swing(Right, Aim(plasma.transform.position, new Vector3(0f, 0.3f, 10.5f), 1.2f));
        Assert.True(RunUntil(() => plasma.plasmaLanded, 2f));
        Assert.InRange(plasma.transform.position.z, 9.5f, 11.4f);
        // Landing does no damage; only the later detonation lowers the health.
        Assert.Equal("100", Health("Red"));
        Assert.True(RunUntil(() => Health("Red") != "100", 5f));
    }

    // The support display's shape of each buff.
    static readonly Dictionary<BaseModifier.ModType, string> Shapes = new()
    {
        [BaseModifier.ModType.BOUNCE] = "Bounce", [BaseModifier.ModType.MULTISHOT] = "Multishot",
        [BaseModifier.ModType.SCALE] = "Shrink", [BaseModifier.ModType.DIST_DMG] = "Range", [BaseModifier.ModType.IMPULSE] = "SpeedUp",
    };

    static BallBehaviour ThrowAtEnemyCore(Transform hand)
    {
        var spell = Held(hand == Left ? LeftHand : RightHand);
        Swing(hand, Aim(spell.transform.position, new Vector3(0f, 2f, 11.4f), 1.2f));
        return spell.GetComponent<BallBehaviour>();
    }

    [Fact]
    public void SwingingTheSpellThrowsItAtTheEnemyCore()
    {
        StartMatch(4);
        Combine(Orb("Fire", 0), Orb("Fire", 1));
        var spell = ThrowAtEnemyCore(Right);
        Assert.Empty(RightHand.GetHeldElements());
        Assert.True(spell.IsShot());
        Assert.True(RunUntil(() => spell == null, 3f));
        Assert.Equal("90", Health("Red"));
        // The left hand still holds its own copy of the merged spell.
        Assert.Equal("Fireball(Clone)", Held(LeftHand).name);
    }

    // The throw's kind is told by the throwing hand's height: a flat throw from below the eyes is a lob, counted as one.
    [Fact]
    public void AFlatThrowOfTheLeftHandFromBelowTheEyesIsALobThoughTheRightHandIsRaised()
    {
        StartMatch(4);
        Combine(Orb("Fire", 0), Orb("Fire", 1));
        Rest(Left);
        Run(0.3f);
        // The left hand stays at 1.2 while the right is at 1.7; a flat velocity from the lower
        // hand.
        Swing(Left, new Vector3(0f, 2f, 12f));
        Assert.True(Held(LeftHand) == null);
        // The lob is counted under Throws3, nothing under Throws1.
        Assert.Equal((0, 1), (PlayerPrefs.GetInt("Throws1"), PlayerPrefs.GetInt("Throws3")));
    }

    [Fact]
    public void ASpellThroughASupportOrbGivesABuffThatTheNextThreeThrowsCarry()
    {
        StartMatch(4);
        Combine(Orb("Fire", 0), Orb("Fire", 1));
        // Up to 15 s for a support orb to appear.
        Assert.True(RunUntil(() => Object.FindObjectOfType<OrbEffector>(), 15f));
        var support = Object.FindObjectOfType<OrbEffector>();
        var buff = support.modifier.type;
        var shape = Right.Find("SupportDisplay/" + Shapes[buff]).GetComponent<MeshRenderer>().material;
        Run(1f);
        // The buff's shape is dim at 0.1 until the buff is gained, lit at 1 while it lasts.
        Assert.Equal(0.1f, shape.color.a, 2);

        var first = Held(LeftHand).GetComponent<BallBehaviour>();
        Swing(Left, Aim(first.transform.position, support.transform.position, 0.5f));
        Assert.True(RunUntil(() => support == null, 3f));
        Assert.Equal(1f, shape.color.a, 2);
        // The spell that hits the support orb carries no modifier; the next three throws carry it.
        Assert.Empty(first.modifiers);

        Assert.Equal(buff, ThrowAtEnemyCore(Right).modifiers.Single().type);
        // The buff survives a new merge between throws.
        Combine(Orb("Lightning", 0), Orb("Lightning", 1));
        Assert.Equal(buff, ThrowAtEnemyCore(Left).modifiers.Single().type);
        Assert.Equal(1f, shape.color.a, 2);
        Assert.Equal(buff, ThrowAtEnemyCore(Right).modifiers.Single().type);
        Run(0.5f);
        // After the third throw the shape dims back to 0.1.
        Assert.Equal(0.1f, shape.color.a, 2);
    }

    // What the alerts' message texts show (ThrowAlert detaches them); an alert kind's messages take turns with the others'.
    static string[] Messages() => Object.FindObjectsOfType<TextMesh>().Where(t => t.name == "Message").Select(t => t.text).ToArray();

    [Fact]
    public void AnElementIsNotThrownNorASecondOnePickedAndAnAlertSaysWhy()
    {
        StartMatch(4);
        var fire = Take(Right, Orb("Fire"));
        Rest(Right, 1.7f);
        var shown = new HashSet<string>();
        // Messages take turns, so three alerts are collected to see every one of them.
        for (int i = 0; i < 3; i++)
        {
            Swing(Right, new Vector3(0f, 3f, 15f));
            Assert.True(GameObject.Find("ThrowAlert(Clone)"));
            // A frame after the alert appears, so its message texts are set.
            Engine.Step(Frame);
            shown.UnionWith(Messages());
            Run(1.7f);
        }
        Assert.Contains("PRIMITIVES CANNOT\nBE THROWN", shown);
        Assert.Contains("CANNOT THROW\nPRIMITIVE TYPES", shown);
        // Every third alert shows its own message.
        Assert.Contains("MERGE BEFORE\nTHROWING", shown); // the alert's own message, every third time
        Assert.Same(fire, Held(RightHand));
        Assert.False(fire.GetComponent<BallBehaviour>().IsShot());

        var ice = Orb("Ice");
        shown.Clear();
        for (int i = 0; i < 3; i++)
        {
            Hover(Right, ice);
            Pull(Right);
            Assert.True(GameObject.Find("PickAlert(Clone)"));
            Engine.Step(Frame);
            shown.UnionWith(Messages());
            Run(0.3f);
        }
        Assert.Contains("ORB ALREADY\nIN PALM", shown);
        Assert.Contains("ONE ORB\nPER HAND", shown);
        Assert.Same(fire, Held(RightHand));
        // The ice orb stays on its pedestal.
        Assert.Equal("Blue Orbs", LayerMask.LayerToName(ice.layer));
    }
}
