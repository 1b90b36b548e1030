using System.Linq;
using UnityEngine;
using Xunit;
using Raw = OVRInput.RawButton;
using static Example.Scenes;

// What the player does with the head and the two hands in the tutorials: look, hover an orb and tap the trigger, turn
// the palm up, pass the orb, flick or shake it away, bring two together, make a shield, swing.
static class Trainee
{
    public static Transform Head => OVRHandData.centerEye;
    public static Transform Left => GameObject.Find("LeftHandAnchor").transform;
    public static Transform Right => GameObject.Find("RightHandAnchor").transform;
    static bool IsLeft(Transform hand) => hand.name == "LeftHandAnchor";
    static OVRInput.Controller Touch(Transform hand) => IsLeft(hand) ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch;
    static Vector3 Holding(Transform hand) => hand.TransformPoint(new Vector3(0f, 0.2f, -0.2f)); // the hand's SpellPosition

    public static bool Until(System.Func<bool> condition, float seconds)
    {
        // Checks before every step and once more at the end. A condition already true returns
        // without a step, and one met on the last step still counts.
        for (float t = 0; t < seconds && !condition(); t += FrameTime) Engine.Step(FrameTime);
        return condition();
    }

    public static void Look(Vector3 at) => Head.rotation = Quaternion.LookRotation(at - Head.position);

    // The element orb on the player's holder of that number (0 to 4, left to right).
    public static GameObject OrbAt(int holder)
    {
        var top = Object.FindObjectOfType<ElementSpawner>().PlayerHolders[holder].position;
        // Only x and z are compared, so an orb risen above its holder still counts. Single throws
        // if no orb, or more than one, lies within 0.3 of the holder.
        return Object.FindObjectsOfType<BallMerge>().Select(m => m.gameObject).Single(o =>
            Mathf.Abs(o.transform.position.x - top.x) < 0.3f && Mathf.Abs(o.transform.position.z - top.z) < 0.3f);
    }

    // The hand between the eye and the orb, its back to the eye: it hovers the orb.
    public static void Hover(Transform hand, GameObject orb)
    {
        // The hand is put 30% of the way from the eye to the orb.
        hand.position = Vector3.Lerp(Head.position, orb.transform.position, 0.3f);
        // The hand's outer axis (left for the left hand, right for the right) is pointed at the
        // eye.
        hand.rotation = Quaternion.FromToRotation(IsLeft(hand) ? Vector3.left : Vector3.right, Head.position - hand.position);
        // One frame for the hover to be seen before any tap.
        Engine.Step(FrameTime);
    }
    public static void Tap(Transform hand)
    {
        var trigger = IsLeft(hand) ? Raw.LIndexTrigger : Raw.RIndexTrigger;
        // Held for one frame and released for one, so each Tap is a single press.
        OVRInput.SetButton(trigger, true);
        Engine.Step(FrameTime);
        OVRInput.SetButton(trigger, false);
        Engine.Step(FrameTime);
    }
    // Hover, tap, and wait until the orb has come to the hand.
    public static void Pick(Transform hand, GameObject orb)
    {
        Hover(hand, orb);
        Tap(hand);
        // The orb must come within 3 cm of the hand's SpellPosition within 2 s.
        Assert.True(Until(() => Vector3.Distance(orb.transform.position, Holding(hand)) < 0.03f, 2f));
    }
    /// <summary>
    /// The outer axis is pointed away from the eye, the opposite of Hover.
    /// </summary>
    public static void TurnPalmUp(Transform hand) =>
        hand.rotation = Quaternion.FromToRotation(IsLeft(hand) ? Vector3.left : Vector3.right, hand.position - Head.position);
    // The other hand's SpellPosition into the held orb until it has the orb; the giving hand away to its side.
    public static void Pass(Transform from, Transform to, GameObject orb)
    {
        // Same rotation first, so the SpellPosition offset below maps as it does in the giving
        // hand.
        to.rotation = from.rotation;
        // The inverse of Holding: it puts this hand's SpellPosition on the orb.
        to.position = orb.transform.position - to.rotation * new Vector3(0f, 0.2f, -0.2f);
        Assert.True(Until(() => to.GetComponent<HandMovementV2>().GetHeldElements().Contains(orb), 0.5f));
        // The giving hand moves 0.5 m outward, away from the orb just passed.
        from.position += new Vector3(IsLeft(from) ? -0.5f : 0.5f, 0f, 0f);
        Engine.Step(FrameTime);
    }
    // A flick of the wrist, one frame long.
    public static void Flick(Transform hand)
    {
        // The sign is mirrored between the hands.
        OVRInput.SetController(Touch(hand), angularVelocity: new Vector3(0f, 0f, IsLeft(hand) ? -25f : 25f));
        Engine.Step(FrameTime);
        // Set back to zero, so the flick lasts one frame.
        OVRInput.SetController(Touch(hand), angularVelocity: Vector3.zero);
        Engine.Step(FrameTime);
    }
    // The hand, down at the side, shaken downwards for a frame.
    public static void Shake(Transform hand, float acceleration)
    {
        // Only the height changes, to 1.2.
        hand.position = new Vector3(hand.position.x, 1.2f, hand.position.z);
        OVRInput.SetController(Touch(hand), acceleration: new Vector3(0f, -acceleration, 0f));
        Engine.Step(FrameTime);
        // Cleared without a step, so the caller's next step reads no acceleration.
        OVRInput.SetController(Touch(hand), acceleration: Vector3.zero);
    }
    // The orbs on two holders picked, the first with the right hand, the second with the left; the left hand brought to
    // the right one until the two have merged into a spell in each hand, then back, the spells settled.
    public static void MergeOrbs(int right, int left)
    {
        // Right first, then left, so each hand holds one orb before they meet.
        Pick(Right, OrbAt(right));
        Pick(Left, OrbAt(left));
        // The left hand is placed exactly on the right one, rotation included, and must be holding
        // a spell within 3 s.
        Left.rotation = Right.rotation;
        Left.position = Right.position;
        Assert.True(Until(() => Left.GetComponent<L_HandMovementV2>().HoldingSpell, 3f));
        // Then it moves 0.6 m to the left and is given 20 frames to settle.
        Left.position += new Vector3(-0.6f, 0f, 0f);
        for (int i = 0; i < 20; i++) Engine.Step(FrameTime);
    }
    // The shield gesture: both index tips together, both triggers pulled, the hands drawn apart, the triggers let go.
    public static void MakeShield()
    {
        // Tips 10 cm apart at height 1.4 and z -8.
        PutTips(new Vector3(-0.05f, 1.4f, -8f), new Vector3(0.05f, 1.4f, -8f));
        OVRInput.SetAxis(OVRInput.RawAxis1D.LIndexTrigger, 1f);
        OVRInput.SetAxis(OVRInput.RawAxis1D.RIndexTrigger, 1f);
        Engine.Step(FrameTime);
        // Drawn apart to 60 cm wide and 50 cm high, and held 5 frames before the release.
        PutTips(new Vector3(-0.3f, 1.15f, -8f), new Vector3(0.3f, 1.65f, -8f));
        for (int i = 0; i < 5; i++) Engine.Step(FrameTime);
        OVRInput.SetAxis(OVRInput.RawAxis1D.LIndexTrigger, 0f);
        OVRInput.SetAxis(OVRInput.RawAxis1D.RIndexTrigger, 0f);
        for (int i = 0; i < 5; i++) Engine.Step(FrameTime);
    }
    static void PutTips(Vector3 left, Vector3 right)
    {
        foreach (var (hand, tip) in new[] { (Left, left), (Right, right) })
        {
            // Each hand's outer axis points along the line from the eye to its tip, and the tip
            // sits 0.1 along the hand's forward axis.
            hand.rotation = Quaternion.FromToRotation(IsLeft(hand) ? Vector3.left : Vector3.right, tip - Head.position);
            hand.position = tip - hand.rotation * new Vector3(0f, 0f, 0.1f);
        }
    }
    // A swing of the hand that holds a spell, its speed rising over two frames, aimed so that the spell passes the
    // given point after the given time (with its gravity, half of it for a frisbee, and its drift to the middle).
    public static void Throw(Transform hand, Vector3 through, float time = 0.4f, float gravity = 1f)
    {
        var from = hand.GetComponentInChildren<BallBehaviour>().transform.position;
        // Drift is 3.75·t³/6 in x, against the sign of through.x: 0.04 for t 0.4 and 1.08 for t
        // 1.2. Mathf.Sign(0) is 1, so a point at x 0 drifts like one on the right.
        var drift = new Vector3(-Mathf.Sign(through.x) * 3.75f * time * time * time / 6f, 0f, 0f);
        // Solves through = from + v·t + ½·gravity·g·t² + drift for v. With g.y at -9.81 and t 0.4,
        // v.y gains 0.785 / 0.4 ≈ 1.96.
        var velocity = (through - from - drift - 0.5f * gravity * time * time * Physics.gravity) / time / BallBehaviour.Velocity_Boost;
        // The speed rises to its peak over two frames and then returns to rest, so the next swing
        // starts from zero.
        foreach (var v in new[] { Vector3.zero, velocity * 0.7f, velocity, Vector3.zero })
        {
            OVRInput.SetController(Touch(hand), velocity: v);
            Engine.Step(FrameTime);
        }
    }
}

// "TutorialV2": the robot guide's steps, each started as the step before it ends (its trigger on the robot's Animator,
// with what the steps before leave behind: the fire orb, the hands' abilities, the walls' read-outs) and passed by doing
// what the robot asks.
public class RobotTutorialTests : Game
{
    /// <summary>
    /// The Animator triggers, in the order the steps end; StartAt fires them until the wanted state
    /// shows.
    /// </summary>
    static readonly string[] Done = { "StartDone", "PickupDone", "ChangeHandDone", "DiscardDone", "MergeDone", "ObjectiveDone" };
    /// <summary>
    /// The only states State() can name; any other state gives null.
    /// </summary>
    static readonly string[] States = { "Start", "PostStart", "ShowDescription", "Discard", "Merge", "TeachObjective", "PracticePlay" };

    // The same draws each run: the AI's picks and throws.
    public RobotTutorialTests()
    {
        // Both generators are seeded, Unity's and MyRandom.
        Random.InitState(5);
        MyRandom.InitState(5);
    }

    static TutorialAI Robot => Object.FindObjectOfType<TutorialAI>();
    static TutorialV2 Tutorial => Object.FindObjectOfType<TutorialV2>();
    static WallHealthBarV2 Wall(GameObject wall) => wall.GetComponent<WallHealthBarV2>();
    static string State() => States.FirstOrDefault(s => Robot.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(s));
    static bool Reaches(string state, float seconds) => RunUntil(() => State() == state, seconds);
    // What the robot says: its newest text box.
    static string Says() => Robot.transform.Find("Player").Cast<Transform>().LastOrDefault(t => t.name == "Text(Clone)")?.GetComponent<TextMesh>().text;
    /// <summary>
    /// == true makes a missing text box count as false.
    /// </summary>
    static bool Said(string start, float seconds) => RunUntil(() => Says()?.StartsWith(start) == true, seconds);

    // The tutorial at the given step, reached as each step before it ends: its trigger, and what it leaves (the fire
    // orb and the picking of the first step, the passing of the second; the merge step's throwing and revealed walls;
    // the objective step's lines all said). The discard step is played, as only a discard stops its demonstration.
    static void StartAt(string step)
    {
        Load("TutorialV2");
        // The view stays 1 m below the robot through every step.
        Trainee.Look(Robot.transform.position + Vector3.down);
        var hands = new HandMovementV2[] { Tutorial.LeftHand, Tutorial.RightHand };
        foreach (var done in Done)
        {
            // Checked before each trigger. If the step is never seen, every trigger fires and the
            // method returns without failing.
            if (State() == step) return;
            if (done == "DiscardDone")
            {
                // The orb is picked, then discarded by a flick, and the step must move on to Merge
                // within 4.1 s.
                Trainee.Pick(Trainee.Right, Trainee.OrbAt(2));
                Run(2f);
                Trainee.Flick(Trainee.Right);
                Assert.True(Reaches("Merge", 4.1f));
                continue;
            }
            // 9.2 s for the objective step's lines before its trigger fires.
            if (done == "ObjectiveDone") Run(9.2f);
            Robot.GetComponent<Animator>().SetTrigger(done);
            // One frame for the trigger to be taken before the hands' abilities change.
            Engine.Step(FrameTime);
            if (done == "PickupDone") { Robot.SpawnFirstFireOrb(); foreach (var h in hands) h.SetBallPicking(true); }
            if (done == "ChangeHandDone") { foreach (var h in hands) h.SetBallSnatching(true); Run(0.5f); }
            if (done == "MergeDone") { Tutorial.ShowWallHealths(); foreach (var h in hands) h.SetBallThrowing(true); }
        }
    }

    // Spells of the AI reaching the player's core side by side.
    static void EnemyHits(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // x runs from -2.4 in steps of 1.2, so five spells span -2.4 to 2.4.
            var spell = Object.Instantiate(BallManager.GetInstance().Fireball, new Vector3(-2.4f + 1.2f * i, 2f, -9.5f), Quaternion.identity);
            spell.GetComponent<BallBehaviour>().OwnerTag = "Enemy";
            spell.GetComponent<BallBehaviour>().Throw(new Vector3(0f, 0f, -3f), LayerMask.NameToLayer("Red Orbs"), true, true);
        }
        // 0.5 s for them to land.
        Run(0.5f);
    }

    [Fact]
    public void LookingAtTheRobotWakesItAndItComesDown()
    {
        Load("TutorialV2");
        var robot = Robot.transform;
        var head = robot.Find("Player/Enemy_01/Enemy_01").GetComponent<MeshRenderer>().material;
        Trainee.Look(Trainee.Head.position + Vector3.left);
        Run(2f);
        // Not looked at, the robot stays at height 3 with its rim dark. Once looked at, it comes
        // down to 2 and greets.
        Assert.Equal(3f, robot.position.y, 3);
        Assert.Equal(0f, head.GetFloat("_RimPower"));

        Trainee.Look(robot.position);
        Run(3f);
        Assert.InRange(robot.position.y, 2.1f, 2.9f);
        Assert.InRange(head.GetFloat("_RimPower"), 0.1f, 0.76f);
        Assert.Equal("Start", State());
        Assert.True(Reaches("PostStart", 5f));
        Assert.Equal(2f, robot.position.y, 3);
        Assert.Equal("Welcome to Zone!", Says());
    }

    [Fact]
    public void HoveringTheFireOrbAndTappingTheTriggerPicksItUp()
    {
        StartAt("PostStart");
        Trainee.Look(Robot.transform.position);
        Assert.True(Said("I'll be your guide!", 3f));
        Assert.True(Said("To start off,", 3.5f));
        Run(3.1f);
        var orb = Trainee.OrbAt(2);
        Assert.False(Tutorial.LeftHand.GetBallPicking()); // until the robot has seen a hand over the orb

        Trainee.Hover(Trainee.Right, orb);
        // The line must follow the hover within 0.1 s.
        Assert.True(Said("While hovering over the\nfire orb, tap", 0.1f));
        var tap = Tutorial.TapInstruction;
        Assert.Same(Robot.transform.Find("Player"), tap.transform.parent);
        Run(0.2f);
        Assert.True(tap.GetComponent<TutPickupInstruction>().RightTargetPos.GetComponent<MeshRenderer>().enabled);
        Assert.True(Object.FindObjectOfType<OvrAvatar>().RightControllerShown);
        Assert.True(Tutorial.RightControllerLight.isActiveAndEnabled);

        Trainee.Tap(Trainee.Right);
        // Assert.Single fails unless the right hand holds exactly this one orb.
        Assert.Same(orb, Assert.Single(Tutorial.RightHand.GetHeldElements().Cast<GameObject>()));
        Assert.Equal("Awesome!", Says());
        Assert.True(Reaches("ShowDescription", 0.1f));
        Run(0.5f);
        Assert.False(tap.activeSelf);
        Assert.False(Object.FindObjectOfType<OvrAvatar>().RightControllerShown);
    }

    [Fact]
    public void TurningTheOrbToReadItThenPassingItToTheOtherHandPasses()
    {
        StartAt("ShowDescription");
        Run(1f);
        var orb = Trainee.OrbAt(2);
        Trainee.Pick(Trainee.Right, orb);
        Assert.True(Said("Turn the orb towards you", 3f));
        Run(3.1f);
        // The left hand cannot snatch until the orb has been read.
        Assert.False(Trainee.Left.GetComponent<BallSnatch>().enabled);

        Trainee.TurnPalmUp(Trainee.Right);
        Assert.True(Said("You will find this", 2f));
        Assert.Equal("Fire Primitive", orb.transform.Find("DescriptionRight(Clone)/Label").GetComponent<TextMesh>().text);
        Assert.True(Said("Pass it to your", 4.1f));

        Trainee.Pass(Trainee.Right, Trainee.Left, orb);
        Assert.Same(orb, Assert.Single(Tutorial.LeftHand.GetHeldElements().Cast<GameObject>()));
        Assert.Empty(Tutorial.RightHand.GetHeldElements());
        Assert.Equal("ShowDescription", State());
        Assert.True(Reaches("Discard", 0.6f));
    }

    [Fact]
    public void ShakingTheOrbDownHardDiscardsIt()
    {
        StartAt("Discard");
        Run(1.1f);
        var orb = Trainee.OrbAt(2);
        var holder = orb.transform.position;
        Trainee.Pick(Trainee.Right, orb);
        Assert.True(Said("Follow this motion", 0.1f));
        var text = Tutorial.DiscardInstruction.transform.Find("Text").GetComponent<TextMesh>();
        Assert.True(RunUntil(() => text.text.EndsWith(" 0 % "), 9f));

        // 12.5 fills half the bar and the orb stays; 30 then discards it.
        Trainee.Shake(Trainee.Right, 12.5f);
        Assert.EndsWith(" 50 % ", text.text);
        Assert.Single(Tutorial.RightHand.GetHeldElements());
        Trainee.Shake(Trainee.Right, 30f);
        Assert.Empty(Tutorial.RightHand.GetHeldElements());
        Engine.Step(FrameTime);
        Assert.EndsWith("Good!", text.text);
        Assert.Equal("Alright! You can discard\nany elements that you\npick by accident.", Says());
        Run(0.6f);
        // The discarded orb is back at its holder's z within 0.6 s.
        Assert.Equal(holder.z, orb.transform.position.z, 2);
        Assert.True(Reaches("Merge", 4f));
        Assert.True(text == null);
    }

    [Fact]
    public void MergingThenHittingBothTargetsThenTheCorePassesTheMergeStep()
    {
        StartAt("Merge");
        Run(3.2f);
        var redWall = Wall(Tutorial.RedWallHealth);
        Trainee.MergeOrbs(1, 3);
        Assert.Equal("'Merge' operation success!", Says());
        Assert.True(Tutorial.RightHand.HoldingSpell);
        Assert.False(Tutorial.TapInstruction.activeSelf);

        Assert.True(Said("Aim at these targets", 6f));
        var leftTarget = Tutorial.TutorialTargetLeft.GetComponent<InfinityTarget>();
        var rightTarget = Tutorial.TutorialTargetRight.GetComponent<InfinityTarget>();
        Run(1.5f);
        Trainee.Throw(Trainee.Left, leftTarget.transform.position, 0.8f); // an arc that ends well short of the core
        Trainee.Throw(Trainee.Right, rightTarget.transform.position, 0.8f);
        Assert.True(RunUntil(() => leftTarget.IsHit && rightTarget.IsHit, 2f));
        Run(0.6f);
        Assert.Equal(6f, Tutorial.BlackScreens.transform.position.z, 2);
        Assert.Equal(2f, leftTarget.transform.position.z, 2);

        // The second pair of targets: the dev key R counts as a hit on each.
        Run(1.5f);
        // Pressed for one frame only.
        Input.SetKey(KeyCode.R, true);
        Engine.Step(FrameTime);
        Input.SetKey(KeyCode.R, false);
        Assert.True(Said("Now aim at the core!", 1f));
        Run(0.7f);
        Assert.Equal(-2.5f, Tutorial.RedLeftMonolith.transform.position.x, 2);

        // The first hit on the core flashes it, the second shows its health, each one after takes 10 off.
        var core = GameObject.Find("EnemyCore").transform.position + new Vector3(0f, 0f, -0.2f);
        // Each round merges a pair of holders and hits the core twice: 100 after round one, 80
        // after round two, 60 after round three.
        foreach (var (right, left, health) in new[] { (0, 4, 100f), (1, 3, 80f), (0, 4, 60f) })
        {
            Trainee.MergeOrbs(right, left);
            Trainee.Throw(Trainee.Left, core + Vector3.left, 1.2f);
            Trainee.Throw(Trainee.Right, core + Vector3.right, 1.2f);
            Run(1.3f);
            Assert.True(Tutorial.RedWallHealth.activeSelf);
            Assert.Equal(health, redWall.Health);
        }
        Assert.True(Reaches("TeachObjective", 1f));
    }

    [Fact]
    public void LookingAtTheWristWhereTheRobotPointsPassesTheObjectiveStep()
    {
        StartAt("TeachObjective");
        Assert.True(Said("Deplete your opponent's\nhealth to win!", 4.5f));
        Assert.True(Said("Your health is located\non your left wrist.", 4.5f));
        var wrist = Tutorial.HandHealthDisplay;
        Assert.True(RunUntil(() => wrist.gameObject.activeSelf, 1.2f));
        Run(2.5f);
        var hand = Robot.LeftHandModel.transform;
        // The robot's hand must be within 5 cm of a point 0.3 below the player's left hand.
        Assert.True(Vector3.Distance(hand.position, Trainee.Left.position + Vector3.down * 0.3f) < 0.05f);
        Run(2f);
        // The step does not pass until the player looks there.
        Assert.Equal("TeachObjective", State());

        Trainee.Look(Trainee.Left.position + Vector3.down * 0.3f);
        Assert.True(Said("Now, let's have a friendly bout!", 3.5f));
        Assert.True(Reaches("PracticePlay", 1.2f));
    }

    [Fact]
    public void ThePracticeBoutTeachesSupportOrbsThenShieldsAndEndsOnTheEndScreen()
    {
        StartAt("PracticePlay");
        var blue = Wall(Tutorial.BlueWallHealth);
        // Wait until the AI holds five elements.
        Assert.True(RunUntil(() => Tutorial.elementSpawner.GetEnemyElements().Count == 5, 4f));
        Run(1.1f);

        // At half health the AI stops for the support lesson, which lifts the health back to 60.
        EnemyHits(5);
        // Five hits of 10 take Blue from 100 to 50.
        Assert.Equal(50f, blue.Health);
        Assert.True(Said("These will provide you with extra buffs!", 1f));
        Assert.Equal(5, Object.FindObjectsOfType<OrbEffector>().Length);
        // The lesson adds 10 within 0.5 s, and the wrist read-out shows it too.
        Assert.True(RunUntil(() => blue.Health == 60f, 0.5f));
        Assert.Equal(60f, Tutorial.HandHealthDisplay.HealthValue);
        Run(7f);

        // The bout is on again; at 30 the shield lesson, which counts the shields from when it shows the gesture.
        EnemyHits(3);
        // Three more hits take Blue from 60 to 30.
        Assert.True(Said("You seem to be getting hit alot", 3.5f));
        Assert.True(Said("Pinch your hands together", 3.5f));
        var tap = Tutorial.TapInstruction.GetComponentInChildren<TextMesh>();
        Assert.True(RunUntil(() => tap.text == "Hold down when both\ncontrollers are close", 4.5f));
        Assert.True(tap.gameObject.activeInHierarchy);
        // Three shields; the lesson then lifts Blue from 30 to 40.
        for (int i = 0; i < 3; i++) Trainee.MakeShield();
        Assert.Equal(3, Tutorial.LeftHand.GetShieldGesture().CreatedShieldCounter);
        Assert.Equal("Awesome! And with that,\nyou're ready for the game!", Says());
        Assert.True(RunUntil(() => blue.Health == 40f, 3.5f));
        Run(3.1f);

        // The bout again, until the core falls.
        EnemyHits(4);
        // Four hits take the last 40.
        Assert.Equal(0f, blue.Health);
        var button = GameObject.Find("EndScreenButton").GetComponent<GameButtonUI>();
        Assert.True(RunUntil(() => button.enabled, 15f));
        Assert.NotNull(GameObject.Find("LoseScoreScreen(Clone)"));
        Run(1f);
        // The hand is put on the button to press it.
        Trainee.Right.position = button.Button.transform.position;
        Assert.True(RunUntil(() => Engine.ActiveScene == "MainMenu", 1.5f));
    }

    [Fact]
    public void F2LeavesTheTutorialForTheNetworkMatch()
    {
        Load("TutorialV2");
        Input.SetKey(KeyCode.F2, true);
        Engine.Step(FrameTime);
        Input.SetKey(KeyCode.F2, false);
        // The scene changes in the same frame as F2.
        Assert.Equal("Network 2", Engine.ActiveScene);
    }
}

// "TutorialTest", the first tutorial: from the text on the centre wall through picking, reading, passing, flicking
// and merging to a throw, a lob and a frisbee at the two targets, and on to "The Arena"; and its keys.
public class OldTutorialTests : Game
{
    static L_HandMovementV2 LeftHand => Trainee.Left.GetComponent<L_HandMovementV2>();
    static string Shown(string name) => GameObject.Find(name)?.GetComponent<TextMesh>().text;
    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Step(FrameTime);
        Input.SetKey(key, false);
        Engine.Step(FrameTime);
    }

    // Both targets hit by the spells in the two hands, the hands held at the height that makes the throw what it is.
    static void ThrowAtTargets(float handHeight, float time, float gravity = 1f)
    {
        var manager = Object.FindObjectOfType<TutorialManager>();
        // The hands sit 0.8 apart at z -8; only their height changes between the throws.
        Trainee.Left.position = new Vector3(-0.4f, handHeight, -8f);
        Trainee.Right.position = new Vector3(0.4f, handHeight, -8f);
        Trainee.Throw(Trainee.Left, manager.TargetLeft.transform.position, time, gravity);
        Trainee.Throw(Trainee.Right, manager.TargetRight.transform.position, time, gravity);
    }

    [Fact]
    public void TheOldTutorialLeadsFromTheWallThroughTheThreeThrowsToTheArena()
    {
        Load("TutorialTest");
        var wall = GameObject.Find("CenterWall").GetComponent<MeshRenderer>().material;
        Trainee.Look(Trainee.Head.position + Vector3.left);
        Run(1f);
        Assert.Empty(Object.FindObjectsOfType<BallMerge>());
        Trainee.Look(GameObject.Find("CenterText").transform.position);
        Run(2.1f);
        // The wall has fully dissolved, to 0, after 2.1 s of looking.
        Assert.Equal(0f, wall.GetFloat("_DissolveAmount"), 2);
        Assert.Equal("This is a fire orb!", Shown("Inst1"));
        var orb = Trainee.OrbAt(2);

        Assert.True(RunUntil(() => Shown("Inst2") == "Hover your\nhand over!", 4f));
        Run(1f);
        Trainee.Hover(Trainee.Right, orb);
        Run(0.3f);
        Assert.Equal(" Pull the \n trigger! ", Shown("Inst2"));
        Trainee.Pick(Trainee.Right, orb);
        Assert.True(RunUntil(() => Shown("InstExamine") == "Turn it\ntowards you!", 2.5f));
        Trainee.TurnPalmUp(Trainee.Right);
        Assert.True(RunUntil(() => Shown("Inst3") == "Pass it to\nyour left!", 4f));
        Run(0.3f);
        Trainee.Pass(Trainee.Right, Trainee.Left, orb);
        Assert.Single(LeftHand.GetHeldElements());

        Run(1f);
        var caption = Object.FindObjectOfType<LeftFlickExample>().GetTextMesh();
        Assert.Equal("Flick your wrist like this!", caption.text);
        Trainee.Flick(Trainee.Left);
        Assert.Equal("Now try flicking on your right!", caption.text);
        Assert.NotNull(Object.FindObjectOfType<RightFlickExample>());
        Run(1f);
        Trainee.Pick(Trainee.Right, orb);
        Trainee.Flick(Trainee.Right);
        Assert.Equal("Ok!", caption.text);

        Run(2f);
        Assert.Equal(1f, GameObject.Find("InstMerge").GetComponent<TextMesh>().color.a, 2);
        Trainee.MergeOrbs(1, 3);
        Assert.Equal("THROW", Shown("ThrowObject"));
        Run(0.5f);
        ThrowAtTargets(2.2f, 0.4f); // overhand: the hands above the eyes
        Assert.True(RunUntil(() => Shown("ThrowObject") == "LOB", 1.5f));
        // Throws1 counts both hits.
        Assert.Equal(2, PlayerPrefs.GetInt("Throws1"));

        Trainee.MergeOrbs(0, 4);
        ThrowAtTargets(1.2f, 1.8f); // from below, steeply up
        Assert.True(RunUntil(() => Shown("ThrowObject") == "FRISBEE", 3f));
        Assert.Equal(2, PlayerPrefs.GetInt("Throws2"));

        Run(0.5f);
        Trainee.MergeOrbs(1, 3);
        ThrowAtTargets(1.2f, 0.5f, 0.5f); // from below, flat: it floats on half the gravity
        Assert.True(RunUntil(() => Shown("ThrowObject") == "Going to Arena...", 1.5f));
        Assert.Equal(2, PlayerPrefs.GetInt("Throws3"));
        Assert.True(RunUntil(() => Engine.ActiveScene == "The Arena", 2.5f));
    }

    [Fact]
    public void PlusGoesBackToPickingAndF2AndF1LeaveForTheArenaAndTheNetworkMatch()
    {
        Load("TutorialTest");
        Trainee.Look(GameObject.Find("CenterText").transform.position);
        Run(2.1f);
        // Plus goes back to picking: the hover prompt shows and the left hand can pick again.
        Press(KeyCode.Plus);
        Trainee.Hover(Trainee.Right, Trainee.OrbAt(2));
        Run(0.3f);
        Assert.Equal(" Pull the \n trigger! ", Shown("Inst2"));
        Assert.True(LeftHand.GetBallPicking());

        Press(KeyCode.F2);
        // In this tutorial F2 leads to the Arena and F1 to the network match.
        Assert.Equal("The Arena", Engine.ActiveScene);
        Load("TutorialTest");
        Press(KeyCode.F1);
        Assert.Equal("Network 2", Engine.ActiveScene);
    }
}
