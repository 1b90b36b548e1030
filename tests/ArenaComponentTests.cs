/*
 * Each test builds a small scene, either by loading "The Arena" or by placing objects with
 * Place.At, and assigns the objects' fields inside an Engine.DeferAwake using block so that all of
 * them are set before the block is disposed. It then advances simulated time with Run, RunUntil or
 * Engine.Step and checks positions, scales, physics flags, displayed text or whether an object is
 * gone. Run, RunUntil, Load and Logged are members of the Game base class. RunUntil takes a
 * predicate and a number of seconds, and its result is asserted true.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Components that act on their own in the battle: the old enemy's homing volleys, the grab-and-throw ball, the core's
// effect pusher, the hovered button panel, the VR button and checkbox, the flick example that counts the player's
// discards and the tutorial's flick example on its stick.
public class ArenaComponentTests : Game
{
    [Fact]
    public void EnemyAIVolleysHomeOntoThePlayersSide()
    {
        // Seeds the static generator that every caller of Random shares, so the random values the
        // volleys use are the same on each run of this test.
        Random.InitState(3);
        using (Engine.DeferAwake())
        {
            var enemy = Place.At("EnemyAI", new Vector3(0f, 3f, 10f)).AddComponent<EnemyAI>();
            enemy.ProjectilePrefab = Engine.Prefab("Missile");
            enemy.ProjectilePrefab.AddComponent<HomingMissile>();
        }
        // Just over one second of simulated time; the next assertion expects exactly three
        // HomingMissile objects by then.
        Run(1.05f);
        var missiles = Object.FindObjectsOfType<HomingMissile>().Select(m => m.transform).ToList();
        Assert.Equal(3, missiles.Count);
        var last = new Dictionary<Transform, Vector3>();
        Assert.True(RunUntil(() =>
        {
            // A destroyed missile converts to false, so only live ones are recorded, and the
            // dictionary ends holding each missile's last position before it disappeared.
            foreach (var m in missiles.Where(m => m)) last[m] = m.position;
            return missiles.All(m => !m);
        }, 6f));
        // The enemy fires from z = 10, so every missile must end roughly 21 to 22 units away along
        // -z, within a box around the player's side.
        foreach (var end in last.Values)
        {
            Assert.InRange(end.z, -12f, -11f);
            Assert.InRange(end.x, -1.5f, 2.5f);
            Assert.InRange(end.y, 0f, 3f);
        }
    }

    [Fact]
    public void MultiThrowLobsFromLowHandsAndThrowsStraightFromHighOnes()
    {
        MultiThrow ball;
        OVRGrabber hand;
        using (Engine.DeferAwake())
        {
            Example.Scenes.PlayerRig(Vector3.zero);
            hand = GameObject.Find("RightHandAnchor").AddComponent<OVRGrabber>();
            ball = Place.At("Ball", new Vector3(0f, 1.2f, 0.5f)).AddComponent<MultiThrow>();
        }
        // One frame passes before the Rigidbody is fetched; the setup above does not add one
        // itself.
        Engine.Step(Example.Scenes.FrameTime);
        var body = ball.GetComponent<Rigidbody>();
        // Gravity is switched off so the two assertions below see only the value that GrabEnd
        // sets.
        body.useGravity = false;

        hand.transform.position = new Vector3(0.2f, 1.2f, 0.3f);   // 0.4 below the eye: a lob
        ball.GrabBegin(hand, null);
        // Both grabs end with the same forward velocity and no spin, so only the hand height
        // differs between the two cases.
        ball.GrabEnd(Vector3.forward, Vector3.zero);
        Assert.True(body.useGravity);

        hand.transform.position = new Vector3(0.2f, 0.6f, 0.3f);   // 1.0 below the eye: a straight throw
        ball.GrabBegin(hand, null);
        ball.GrabEnd(Vector3.forward, Vector3.zero);
        Assert.False(body.useGravity);
    }

    [Fact]
    public void EffectPusherPushesLingeringEffectsAwayFromItsCore()
    {
        using (Engine.DeferAwake())
        {
            var pusher = Place.At("BluePusher", new Vector3(0f, 1f, -10f), typeof(BoxCollider), typeof(Rigidbody));
            pusher.GetComponent<BoxCollider>().isTrigger = true;
            // With its centre at (0, 1, -10), the 4 x 4 x 2 trigger spans x -2..2, y -1..3 and z
            // -11..-9, so both the smoke and the stone start inside it.
            pusher.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 2f);
            pusher.GetComponent<Rigidbody>().isKinematic = true;
            var push = pusher.AddComponent<EffectPusher>();
            push.PushEffect = Engine.Prefab("PushEffect");
        }
        var effect = Place.At("Smoke", new Vector3(0f, 1f, -10f), typeof(SphereCollider));
        // The smoke and the stone both carry sphere colliders; this tag is the only difference
        // between them.
        effect.tag = "Pushable Effect";
        var stone = Place.At("Stone", new Vector3(0.5f, 1f, -10f), typeof(SphereCollider));
        Run(0.1f);
        // Instantiate names copies with the "(Clone)" suffix, and Find without a slash looks only
        // at direct children, so the effect must be parented to the smoke itself.
        Assert.NotNull(effect.transform.Find("PushEffect(Clone)"));
        Assert.True(effect.transform.position.z > -10f);
        // The stone's z, still exactly -10, shows that the untagged object is left where it was.
        Assert.Equal(-10f, stone.transform.position.z);
    }

    [Fact]
    public void HoverExpandGrowsWhileAFingerIsInItAndShrinksAfter()
    {
        Load("The Arena");
        var right = GameObject.Find("RightHandAnchor").transform;
        HoverExpand panel;
        using (Engine.DeferAwake())
        {
            panel = Place.At("Flux", right.position + new Vector3(0f, 0f, 1f), typeof(BoxCollider)).AddComponent<HoverExpand>();
            panel.gameObject.layer = right.gameObject.layer;
            // The start scale of 0.2 differs from the 1.5 expected half a second later, so the
            // first check shows that the component sets the resting size itself.
            panel.transform.localScale = Vector3.one * 0.2f;
        }
        Run(0.5f);
        // The last argument is a precision of two decimal places, so the scale must round to 1.50.
        Assert.Equal(1.5f, panel.transform.localScale.x, 2);
        // The hand is moved to the panel's centre, inside its box collider.
        right.position = panel.transform.position;
        Run(0.5f);
        Assert.Equal(1.7f, panel.transform.localScale.x, 2);
        // Moving the hand 2 units back along -z leaves it 1 unit behind its first position and
        // well outside the panel.
        right.position += new Vector3(0f, 0f, -2f);
        Run(0.5f);
        Assert.Equal(1.5f, panel.transform.localScale.x, 2);
    }

    [Fact]
    public void AVRButtonGoesInUnderAFingerAlongItsTiltedPanelAndNotForAHandBesideIt()
    {
        Engine.LoadScene("The Arena");
        var panel = GameObject.Find("NormalAIButton").transform;
        // Tilting the panel makes the button's up differ from world up, so the later check along
        // button.transform.up tests that the press follows the panel's tilt.
        panel.rotation = Quaternion.Euler(-30f, 0f, 0f);
        // The rest position is read only after a frame has passed with the tilt applied.
        Engine.Step(Example.Scenes.FrameTime);
        var button = panel.GetComponent<GameButtonUI>().Button.GetComponent<VRButton>();
        var right = GameObject.Find("RightHandAnchor").transform;
        var rest = button.transform.position;
        // The hand is set 0.15 along the button's own right axis, beside it rather than on it.
        right.position = rest + button.transform.right * 0.15f;
        Run(0.5f);
        Approx.Equal(rest, button.transform.position, 0.001f);
        right.position = rest;
        Assert.True(RunUntil(() => button.IsPressed, 0.5f));
        // Pressed, the button must sit 0.0202 down along its own up axis, within 0.002.
        Approx.Equal(rest - button.transform.up * 0.0202f, button.transform.position, 0.002f);
    }

    [Fact]
    public void VRCheckBoxLeavesABoxRestingInItAlone()
    {
        // No BoxCollider or Rigidbody is listed here, yet the next two lines read both right after
        // AddComponent<VRCheckBox>.
        var box = Place.At("CheckBox", new Vector3(0f, 1f, 0f), typeof(MeshRenderer)).AddComponent<VRCheckBox>();
        box.GetComponent<BoxCollider>().isTrigger = true;
        box.GetComponent<Rigidbody>().isKinematic = true;
        // The crate sits at the same point as the box, so the two overlap from the first step.
        Place.At("Crate", new Vector3(0f, 1f, 0f), typeof(BoxCollider));
        // Logged returns the log output of the run, and no line of it may contain "Exception".
        Assert.DoesNotContain("Exception", Logged(() => Run(0.2f)));
        Assert.False(box.isChecked);
    }

    [Fact]
    public void TheFlickExampleCountsThePlayersDiscardsAndGoesAfterThree()
    {
        Load("The Arena");
        var left = Object.FindObjectOfType<L_HandMovementV2>();
        FlickExampleScript example;
        using (Engine.DeferAwake())
        {
            example = new GameObject("FlickExample").AddComponent<FlickExampleScript>();
            new GameObject("RightHandAnchor", typeof(Animation)).transform.SetParent(example.transform, false);
            example.GetComponentInChildren<Animation>().AddClip("FlickExample", 1f, true);
            new GameObject("FireOrb").transform.SetParent(example.transform, false);
            new GameObject("FlickText", typeof(TextMesh)).transform.SetParent(example.transform, false);
            new GameObject("Stick").transform.SetParent(example.transform, false);
            // Both hand scripts are passed in; the loop below changes only the left hand's held
            // elements.
            example.Initialize(left, Object.FindObjectOfType<R_HandMovementV2>());
        }
        var text = example.GetComponentInChildren<TextMesh>();
        for (int flick = 1; flick <= 3; flick++)
        {
            // Adding an object to the held list stands for picking up an orb, and clearing the
            // list stands for discarding it.
            left.GetHeldElements().Add(new GameObject("Orb"));
            Run(0.1f);
            Assert.Equal("Flick Example", text.text);
            left.GetHeldElements().Clear();
            Run(0.1f);
            Assert.Equal("Flick Example\nTry it again!", text.text);
        }
        Run(0.6f);
        // After the third discard and 0.6 more seconds the example must be destroyed; Unity's
        // overloaded == makes a destroyed object compare equal to null.
        Assert.True(example == null);
    }

    [Fact]
    public void TheTutorialsFlickExampleShowsItsHiddenStickAtFullWidth()
    {
        RightFlickExample example;
        Transform stick;
        using (Engine.DeferAwake())
        {
            example = new GameObject("FlickExampleRight").AddComponent<RightFlickExample>();
            var hand = new GameObject("RightHandAnchor", typeof(Animation));
            hand.transform.SetParent(example.transform, false);
            hand.GetComponent<Animation>().AddClip("FlickExample", 1.5f, true);
            new GameObject("FireOrb").transform.SetParent(hand.transform, false);
            new GameObject("FlickText", typeof(TextMesh)).transform.SetParent(example.transform, false);
            stick = new GameObject("Stick").transform;
            stick.SetParent(example.transform, false);
            // An x scale of 0.3 is the width the stick must return to; one frame later the next
            // assertion expects exactly 0.
            stick.localScale = new Vector3(0.3f, 0.01f, 0.01f);
        }
        Engine.Step(Example.Scenes.FrameTime);
        Assert.Equal(0f, stick.localScale.x);
        example.ShowStick();
        Run(2.1f);
        // 2.1 seconds is longer than the 1.5 given to the hand's clip above, and with a precision
        // of 3 the x scale must round to 0.300.
        Assert.Equal(0.3f, stick.localScale.x, 3);
    }
}
