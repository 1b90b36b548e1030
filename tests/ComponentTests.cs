/*
 * Checks gameplay and display components one at a time, each in a scene built by hand rather than
 * loaded. Each test creates its objects and sets the component fields inside an
 * Engine.DeferAwake() block, then advances frames with Engine.Step or Run and reads back
 * positions, rotations, scales, colours, texts or material values. Place.At makes positioned
 * objects and Approx.Equal compares vectors; both are shared by the three test classes. Tests that
 * need a head or hand call PlayerRig first and use its CenterEyeAnchor, hand anchors or
 * OVRHandData.centerEye.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Example.Scenes;

/// <summary>
/// Compares vectors by the length of their difference, not axis by axis. With the default 0.01, an
/// error of 0.006 on each of three axes has a length of about 0.0104 and fails, even though each
/// axis alone would pass.
/// </summary>
static class Approx
{
    public static void Equal(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected.ToString("F3")}, got {actual.ToString("F3")}");
}

/// <summary>
/// Components are passed to the GameObject constructor, so they are on the object before its world
/// position is set.
/// </summary>
static class Place
{
    // A scene object at a world position, with the given components.
    public static GameObject At(string name, Vector3 position, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.position = position;
        return go;
    }
}

// Components that move their object on their own: springs, followers, trails, billboards and the held UI panel.
public class MovingComponentTests : Game
{
    /// <summary>
    /// Gravity is off, so only TestBounce can move the body. It starts 2 m short of the target
    /// along z and must end within 0.05 of it after three seconds, with bValue at 20.
    /// </summary>
    [Fact]
    public void TestBounceSpringsItsBodyToTheTarget()
    {
        GameObject target;
        Rigidbody body;
        using (Engine.DeferAwake())
        {
            target = Place.At("Target", new Vector3(0f, 1f, 2f));
            body = Place.At("Ball", new Vector3(0f, 1f, 0f), typeof(Rigidbody)).GetComponent<Rigidbody>();
            body.useGravity = false;
            var bounce = body.gameObject.AddComponent<TestBounce>();
            bounce.TargetObject = target;
            bounce.bValue = 20f;
        }
        Run(3f);
        Approx.Equal(target.transform.position, body.transform.position, 0.05f);
    }

    /// <summary>
    /// The ball starts as a kinematic, fully frozen child of its pedestal, with a Holder child
    /// raised 0.2. The test checks that it leaves the pedestal, re-centres the Holder, springs to
    /// the target and then holds still once stopped.
    /// </summary>
    [Fact]
    public void BallBounceLeavesItsPedestalSpringsToTheTargetAndStopsWhenTold()
    {
        BallBounce ball;
        GameObject target;
        using (Engine.DeferAwake())
        {
            var pedestal = Place.At("Pedestal", new Vector3(0f, 1f, 1f));
            ball = Make("Ball", pedestal.transform, typeof(SphereCollider), typeof(Rigidbody)).AddComponent<BallBounce>();
            ball.GetComponent<Rigidbody>().isKinematic = true;
            ball.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            Make("Holder", ball.transform).transform.localPosition = new Vector3(0f, 0.2f, 0f);
            target = Place.At("Target", new Vector3(0.5f, 1.5f, 0.5f));
        }
        // One frame passes before the call, so MakeBallBounce runs after the scene's first update.
        Engine.Step(FrameTime);
        ball.MakeBallBounce(target);
        // Still parented at 0.2 s and unparented by 0.6 s, so the ball leaves its pedestal inside
        // that window, not at the call.
        Run(0.2f);
        Assert.NotNull(ball.transform.parent);
        Run(0.4f);
        Assert.Null(ball.transform.parent);
        Approx.Equal(Vector3.zero, ball.transform.Find("Holder").localPosition);
        Run(2f);
        Approx.Equal(target.transform.position, ball.transform.position, 0.05f);

        ball.StopBouncing();
        // The target then jumps about 1.6 m away. The ball must stay within 0.01 of where it
        // stopped, so neither the spring nor leftover motion may carry it on.
        var stoppedAt = ball.transform.position;
        target.transform.position = new Vector3(-1f, 1f, 1f);
        Run(0.5f);
        Approx.Equal(stoppedAt, ball.transform.position);
    }

    /// <summary>
    /// The body drifts at 1 m/s along x with no gravity, so x equals elapsed time and line
    /// positions can be read as times.
    /// </summary>
    [Fact]
    public void TempMoveCurveDrawsTheLastSecondOfItsPathEachSecond()
    {
        LineRenderer line;
        using (Engine.DeferAwake())
        {
            var ball = new GameObject("Ball", typeof(Rigidbody), typeof(LineRenderer));
            ball.GetComponent<Rigidbody>().useGravity = false;
            ball.GetComponent<Rigidbody>().velocity = new Vector3(1f, 0f, 0f);
            ball.AddComponent<TempMoveCurve>();
            line = ball.GetComponent<LineRenderer>();
        }
        Run(1.1f);
        // 7 points at 1.1 s and 12 at 2.1 s means two fixed points plus five more each second.
        Assert.Equal(2 + 5, line.positionCount);
        Run(1f);
        Assert.Equal(2 + 10, line.positionCount);
        // Indices 7, 9 and 11 lie at x 1.2, 1.6 and 2.0. That is 0.2 m, so 0.2 s, per index, and
        // the last five points cover only the most recent second of travel.
        Assert.Equal(1.2f, line.GetPosition(7).x, 1);
        Assert.Equal(1.6f, line.GetPosition(9).x, 1);
        Assert.Equal(2.0f, line.GetPosition(11).x, 1);
    }

    /// <summary>
    /// The rig's head starts at a height of 1.6, so an OffsetYBy of -0.5 puts the menu at 1.1. Its
    /// x and z stay at 0 and 1.5 even when the head moves to x 1, so only the height is followed.
    /// </summary>
    [Fact]
    public void FollowKeepsToItsTargetsHeightAlsoWhileTheGameIsPaused()
    {
        Transform follower, head;
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            head = GameObject.Find("CenterEyeAnchor").transform;
            var follow = Place.At("Menu", new Vector3(0f, 0f, 1.5f)).AddComponent<Follow>();
            follow.follow = head.gameObject;
            follow.OffsetYBy = -0.5f;
            follower = follow.transform;
        }
        Run(3f);
        Approx.Equal(new Vector3(0f, 1.1f, 1.5f), follower.position);
        head.position = new Vector3(1f, 1.8f, 0f);
        Run(3f);
        Approx.Equal(new Vector3(0f, 1.3f, 1.5f), follower.position);

        // With timeScale at zero the menu still reaches 1.2 - 0.5 = 0.7 within a second, so its
        // motion must not rest on scaled time.
        Time.timeScale = 0f;
        head.position = new Vector3(1f, 1.2f, 0f);
        Run(1f);
        Approx.Equal(new Vector3(0f, 0.7f, 1.5f), follower.position);
    }

    /// <summary>
    /// The camera is at the rig's head. From a board at (3, 1.6, 0) it lies straight along -x, and
    /// after the camera moves to (3, 1.6, 4) it lies along +z. The board's forward must point at
    /// the camera each time.
    /// </summary>
    [Fact]
    public void BillboardTurnsToTheMainCamera()
    {
        Transform board;
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            board = Place.At("Sign", new Vector3(3f, 1.6f, 0f)).AddComponent<Billboard>().transform;
        }
        Engine.Step(FrameTime);
        Approx.Equal(Vector3.left, board.forward);
        GameObject.Find("CenterEyeAnchor").transform.position = new Vector3(3f, 1.6f, 4f);
        Engine.Step(FrameTime);
        Approx.Equal(Vector3.forward, board.forward);
    }

    /// <summary>
    /// X and Z are locked to the 10 and 0 of LockRotation. Its 99 for Y is ignored because LockY
    /// stays false, so Y keeps whatever the staff was given: 45, then 120.
    /// </summary>
    [Fact]
    public void RotationLockerHoldsTheLockedAxesAndLeavesTheOthers()
    {
        Transform staff;
        using (Engine.DeferAwake())
        {
            staff = Make("Staff").transform;
            var locker = new GameObject("Locker").AddComponent<RotationLocker>();
            locker.tform = staff;
            locker.LockX = locker.LockZ = true;
            locker.LockRotation = new Vector3(10f, 99f, 0f);
        }
        staff.rotation = Quaternion.Euler(30f, 45f, 60f);
        Engine.Step(FrameTime);
        Approx.Equal(new Vector3(10f, 45f, 0f), staff.eulerAngles, 0.1f);
        staff.rotation = Quaternion.Euler(-20f, 120f, 5f);
        Engine.Step(FrameTime);
        Approx.Equal(new Vector3(10f, 120f, 0f), staff.eulerAngles, 0.1f);
    }

    /// <summary>
    /// The shadow has no parent and is placed each frame, 0.1 below the spell in y with the same x
    /// and z. The spell's destruction must remove the shadow within 0.05 s.
    /// </summary>
    [Fact]
    public void SpellShadowKeepsUnderItsSpellAndGoesWithIt()
    {
        GameObject spell;
        SpellShadowProjector shadow;
        using (Engine.DeferAwake())
        {
            spell = Place.At("Fireball", new Vector3(1f, 2f, 3f));
            shadow = new GameObject("Shadow").AddComponent<SpellShadowProjector>();
            shadow.transform.localScale = new Vector3(0.5f, 0.1f, 0.5f);
            shadow.target = spell;
        }
        Engine.Step(FrameTime);
        Approx.Equal(new Vector3(1f, 1.9f, 3f), shadow.transform.position);
        spell.transform.position = new Vector3(2f, 1f, 4f);
        Engine.Step(FrameTime);
        Approx.Equal(new Vector3(2f, 0.9f, 4f), shadow.transform.position);

        Object.Destroy(spell);
        Run(0.05f);
        Assert.True(shadow == null);
    }

    /// <summary>
    /// The ball is a child of an OverloadField object, and the rise and shrink are read in local
    /// space. At 1.2 s it has risen to between 0.8 and 1 and grown to a scale between 0.4 and 0.5.
    /// It stays undissolved through 7.2 s and is fully dissolved by 9.7 s.
    /// </summary>
    [Fact]
    public void OverloadHoverBallRisesAppearsHoversAndDissolvesAfterSevenSeconds()
    {
        OverloadHoverBall ball;
        using (Engine.DeferAwake())
        {
            var field = Make("OverloadField");
            ball = Make("HoverBall", field.transform, typeof(MeshRenderer)).AddComponent<OverloadHoverBall>();
        }
        var material = ball.GetComponent<MeshRenderer>().material;
        Run(1.2f);
        Assert.Equal(0f, material.GetFloat("_DissolveAmount"));
        Assert.InRange(ball.transform.localPosition.y, 0.8f, 1f);
        Assert.InRange(ball.transform.localScale.x, 0.4f, 0.5f);
        Run(6f);
        Assert.Equal(0f, material.GetFloat("_DissolveAmount"));
        Run(2.5f);
        Assert.Equal(1f, material.GetFloat("_DissolveAmount"));
    }

    /// <summary>
    /// While grabbed the panel turns kinematic and moves onto the hand within 1.5 s. The rotation
    /// is changed to 90° just before release, so returning to 30° shows that the panel goes back to
    /// its start pose, not to the pose it was let go in.
    /// </summary>
    [Fact]
    public void SampleUIComesToTheGrabbingHandAndGoesBackWhenLetGo()
    {
        SampleUIV1 panel;
        OVRGrabber hand;
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            hand = GameObject.Find("RightHandAnchor").AddComponent<OVRGrabber>();
            panel = Place.At("SampleUI", new Vector3(0f, 1.5f, 1f), typeof(Rigidbody), typeof(BoxCollider)).AddComponent<SampleUIV1>();
            panel.GetComponent<Rigidbody>().useGravity = false;
            panel.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
        }
        Engine.Step(FrameTime);
        panel.GrabBegin(hand, panel.GetComponent<Collider>());
        Run(1.5f);
        Assert.True(panel.GetComponent<Rigidbody>().isKinematic);
        Approx.Equal(hand.transform.position, panel.transform.position, 0.005f);

        panel.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        panel.GrabEnd(Vector3.zero, Vector3.zero);
        Run(1.5f);
        Approx.Equal(new Vector3(0f, 1.5f, 1f), panel.transform.position, 0.005f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 30f, 0f), panel.transform.rotation) < 0.5f);
    }
}

// The displays: the health beside the left hand, the match timers, the tutorial's notes, side texts and line paths.
public class HudComponentTests : Game
{
    /// <summary>
    /// The display finds the hand bone by the child name "hands:b_l_hand". Its two header borders
    /// and border parts get renderers, and the Health text gets a TextMesh.
    /// </summary>
    [Fact]
    public void HealthDisplayStaysBesideTheLeftPalmFacingWithTheHead()
    {
        HealthDisplayV1 display;
        Transform hand;
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            hand = GameObject.Find("LeftHandAnchor").transform;
            Make("hands:b_l_hand", hand);   // the avatar's hand bone
            display = new GameObject("HealthDisplay").AddComponent<HealthDisplayV1>();
            display.ForwardMul = 0.1f;
            display.UpMul = 0.05f;
            foreach (var part in new[] { "Header", "LBorder", "RBorder" }) Make(part, display.transform, typeof(MeshRenderer));
            Make("Health", display.transform, typeof(TextMesh));
        }
        Engine.Step(FrameTime);
        // With the head facing +z, the 0.1 of ForwardMul lies along +x and the 0.05 of UpMul along
        // +y.
        Approx.Equal(hand.position + new Vector3(0.1f, 0.05f, 0f), display.transform.position);

        hand.localPosition = new Vector3(-0.4f, 1f, 0.5f);
        OVRHandData.centerEye.rotation = Quaternion.Euler(0f, 90f, 0f);
        Engine.Step(FrameTime);
        // After the head turns 90° about y, the same 0.1 lies along -z, the head's right side, so
        // the offset follows the head's yaw. The display then faces +x, the way the head looks.
        Approx.Equal(hand.position + new Vector3(0f, 0.05f, -0.1f), display.transform.position);
        Approx.Equal(Vector3.right, display.transform.forward);
    }

    /// <summary>
    /// The timer hides itself on its first frame and reappears on StartTimer. Halfway through its 3
    /// s, the text reads 1 and the border's _Cutoff is near 0.5. By 3.5 s the text reads 0 and the
    /// timer is scaled to nothing.
    /// </summary>
    [Fact]
    public void TimerV1CountsDownOnceStartedAndVanishesAtZero()
    {
        TimerV1 timer;
        using (Engine.DeferAwake())
        {
            timer = new GameObject("RedTimer").AddComponent<TimerV1>();
            timer.StartTime = 3f;
            Make("Border", timer.transform, typeof(MeshRenderer));
            Make("Text", timer.transform, typeof(TextMesh));
        }
        Engine.Step(FrameTime);
        Assert.False(timer.gameObject.activeSelf);
        timer.StartTimer();
        Run(1.5f);
        Assert.Equal("1", timer.transform.Find("Text").GetComponent<TextMesh>().text);
        Assert.InRange(timer.transform.GetChild(0).GetComponent<MeshRenderer>().material.GetFloat("_Cutoff"), 0.4f, 0.6f);
        Run(2f);
        Assert.Equal("0", timer.transform.Find("Text").GetComponent<TextMesh>().text);
        Assert.Equal(Vector3.zero, timer.transform.localScale);
    }

    /// <summary>
    /// The seconds count up from zero toward MatchTime over TimeUpTweenTime. At 1.5 s that is about
    /// 1.5 / 3 × 120 = 60, hence the 50–70 window. Once done, the body has moved to FinalPosition
    /// at a quarter scale, the header reads "Time Left", and the tick animation holder is shown and
    /// playing.
    /// </summary>
    [Fact]
    public void TimerV2CountsUpToTheMatchTimeThenSettlesAsTheTimeLeft()
    {
        TimerV2 timer;
        Transform body;
        using (Engine.DeferAwake())
        {
            timer = new GameObject("Timer").AddComponent<TimerV2>();
            timer.MatchTime = 120f;
            timer.TimeUpTweenTime = 3f;
            body = Make("TimerObject", timer.transform).transform;
            Make("Seconds", body, typeof(TextMesh));
            Make("Header", body, typeof(TextMesh)).GetComponent<TextMesh>().text = "Match Time";
            Make("AnimationHolder", body, typeof(Animation)).GetComponent<Animation>().AddClip("Tick", 1f, loop: true);
            Make("FinalPosition", timer.transform).transform.localPosition = new Vector3(0f, 2f, 0f);
        }
        var seconds = body.Find("Seconds").GetComponent<TextMesh>();
        var holder = body.Find("AnimationHolder");
        Engine.Step(FrameTime);
        Assert.False(holder.gameObject.activeSelf);
        Run(1.5f);
        Assert.InRange(int.Parse(seconds.text), 50, 70);
        Run(6f);
        Assert.Equal("120", seconds.text);
        Approx.Equal(new Vector3(0f, 2f, 0f), body.localPosition);
        Approx.Equal(Vector3.one * 0.25f, body.localScale);
        Assert.Equal("Time Left", body.Find("Header").GetComponent<TextMesh>().text);
        Approx.Equal(Vector3.one, holder.localScale);
        Assert.True(holder.GetComponent<Animation>().isPlaying);
    }

    /// <summary>
    /// Builds a note 0.5 above and 1 to the left of a target, both at z 2 in front of the rig's
    /// head. It runs one frame before returning, so each caller starts after the note's first
    /// update.
    /// </summary>
    static (AttentionText note, GameObject target) Note()
    {
        AttentionText note;
        GameObject target;
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            target = Place.At("FireOrb", new Vector3(1f, 1f, 2f));
            note = Place.At("Inst1", new Vector3(0f, 1.5f, 2f), typeof(TextMesh), typeof(LineRenderer)).AddComponent<AttentionText>();
            note.GetComponent<TextMesh>().text = "Pick up the fire orb";
        }
        Engine.Step(FrameTime);
        return (note, target);
    }

    [Fact]
    public void AttentionTextRisesFadesInAndDrawsItsLineToTheTarget()
    {
        var (note, target) = Note();
        var text = note.GetComponent<TextMesh>();
        // The preset text is cleared after the first frame and only comes back once the note is
        // activated.
        Assert.Equal("", text.text);
        note.Activate(target);
        Run(0.8f);
        Assert.Equal("Pick up the fire orb", text.text);
        Assert.Equal(1f, text.color.a, 2);
        // Activating lifts the note from 1.5 to 2.0 while it fades in. The line then runs from the
        // note's new position to the target, and the note faces +z, away from the head at the
        // origin.
        Assert.Equal(2f, note.transform.position.y, 2);
        var line = note.GetComponent<LineRenderer>();
        Approx.Equal(note.transform.position, line.GetPosition(0));
        Approx.Equal(target.transform.position, line.GetPosition(1));
        Approx.Equal(Vector3.forward, note.transform.forward);
    }

    [Fact]
    public void AttentionTextGivenAnOffsetFadesInDrawsItsLineToThePointByTheTargetAndCallsBack()
    {
        var (note, target) = Note();
        int looks = 0;
        // Activate returns an object that OnLook can be chained to. The head faces straight ahead
        // at the note, so the callback fires during the fade-in.
        note.Activate(target, new Vector3(0f, 0.5f, 0f)).OnLook(() => looks++);
        Run(0.8f);
        Assert.Equal(1f, note.GetComponent<TextMesh>().color.a, 2);
        // The offset moves only the line's far end, to 0.5 above the target.
        Approx.Equal(target.transform.position + new Vector3(0f, 0.5f, 0f), note.GetComponent<LineRenderer>().GetPosition(1));
        Assert.Equal(1, looks);
    }

    [Fact]
    public void AttentionTextCallsBackOnceWhenLookedAtAndFadesAwayWhenDismissed()
    {
        var (note, target) = Note();
        int looks = 0;
        // The head is turned 90° to face +x, away from the note at z 2, so no look is counted
        // until it turns back. Turning back counts exactly one.
        OVRHandData.centerEye.rotation = Quaternion.Euler(0f, 90f, 0f);
        note.Activate(target).OnLook(() => looks++);
        Run(0.5f);
        Assert.Equal(0, looks);
        OVRHandData.centerEye.rotation = Quaternion.identity;
        Run(0.5f);
        Assert.Equal(1, looks);

        note.Deactivate();
        Run(0.3f);
        // Deactivate fades the text: partly faded at 0.3 s, and the note is destroyed by 0.7 s.
        Assert.InRange(note.GetComponent<TextMesh>().color.a, 0.05f, 0.95f);
        Run(0.4f);
        Assert.True(note == null);
    }

    /// <summary>
    /// The panel at x -1 is turned 180° with the head at the origin. Moving the head to x -2 puts
    /// it on the panel's other side, and the outward and inward texts swap visibility.
    /// </summary>
    [Fact]
    public void ShowTextOn1SideShowsTheOutwardTextFromItsSideAndTheInwardOneFromTheOther()
    {
        ShowTextOn1Side panel;
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            panel = Place.At("LeftInfo", new Vector3(-1f, 1.6f, 0f)).AddComponent<ShowTextOn1Side>();
            panel.IsLeft = panel.ShowOutward = panel.ShowInward = true;
            panel.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            Make("Outward", panel.transform, typeof(TextMesh));
            Make("Inward", panel.transform, typeof(TextMesh));
        }
        Engine.Step(FrameTime);
        Assert.Equal(1f, panel.OutTextObj.color.a, 2);
        Assert.Equal(0f, panel.InTextObj.color.a, 2);
        OVRHandData.centerEye.position = new Vector3(-2f, 1.6f, 0f);
        Engine.Step(FrameTime);
        Assert.Equal(0f, panel.OutTextObj.color.a, 2);
        Assert.Equal(1f, panel.InTextObj.color.a, 2);
    }

    [Fact]
    public void ShowLinePathDrawsASmoothLineThroughItsPointsThenFadesAndGoes()
    {
        ShowLinePath path;
        var points = new List<Vector3> { new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 0f), new Vector3(2f, 1f, 0f) };
        using (Engine.DeferAwake())
        {
            path = new GameObject("FlickPath", typeof(LineRenderer)).AddComponent<ShowLinePath>();
            path.PositionList = points;
        }
        Engine.Step(FrameTime);
        var line = path.GetComponent<LineRenderer>();
        // Three points give 15 line positions, five per point. The given points land on indices 0,
        // 5 and 10.
        Assert.Equal(15, line.positionCount);
        for (int i = 0; i < 3; i++) Approx.Equal(points[i], line.GetPosition(i * 5));
        // Index 2 falls strictly between the first two points in both x and y, so the line is
        // interpolated between them, not stepped.
        Assert.InRange(line.GetPosition(2).x, 0.1f, 0.9f);
        Assert.InRange(line.GetPosition(2).y, 1.1f, 1.9f);
        Run(0.2f);
        Assert.Equal(1f, line.material.color.a, 2);
        // Fully opaque at 0.2 s, the path object is destroyed by 1.2 s.
        Run(1f);
        Assert.True(path == null);
    }
}

// Effects that show something on a call or at start: the damage field, the shield, the sanctuary, colours, a spectrum.
public class EffectComponentTests : Game
{
    /// <summary>
    /// Children are read by index: child 0 is the Wall, with WallFront first, and child 1 is the
    /// Text. Make must keep that creation order.
    /// </summary>
    [Fact]
    public void DamageFieldFlashesItsWallAndTextThenHidesItself()
    {
        DamageFieldEffect field;
        using (Engine.DeferAwake())
        {
            field = new GameObject("BlueField").AddComponent<DamageFieldEffect>();
            var wall = Make("Wall", field.transform);
            Make("WallFront", wall.transform, typeof(MeshRenderer));
            Make("WallBack", wall.transform, typeof(MeshRenderer));
            Make("DamageText", Make("Text", field.transform).transform, typeof(MeshRenderer));
        }
        Engine.Step(FrameTime);
        // After the first frame the field has hidden itself and cleared the wall's alpha, so
        // DoEffect starts from an invisible state.
        Assert.False(field.gameObject.activeSelf);
        var wallTransform = field.transform.GetChild(0);
        var wallMaterial = wallTransform.GetChild(0).GetComponent<MeshRenderer>().material;
        Assert.Equal(0f, wallMaterial.color.a);

        field.DoEffect();
        Run(0.1f);
        Assert.True(field.gameObject.activeSelf);
        Assert.InRange(wallMaterial.color.a, 0.9f, 1f);
        // Partway through the flash the wall is nearly opaque and stretched past its height. By
        // 2.2 s it is hidden again, with alpha and y scale back at 0 and the text child at a world
        // height of 0.8.
        Assert.True(wallTransform.localScale.y > 1f);
        Run(2.1f);
        Assert.False(field.gameObject.activeSelf);
        Assert.Equal(0f, wallMaterial.color.a, 2);
        Assert.Equal(0f, wallTransform.localScale.y, 2);
        Assert.Equal(0.8f, field.transform.GetChild(1).position.y, 2);
    }

    /// <summary>
    /// The shield sits under the left hand anchor and starts flat in y. Partway through it is
    /// between 0.5 and 0.99, and it lands on exactly 1 and exactly 0, so the scale is set to its
    /// end value rather than only approaching it.
    /// </summary>
    [Fact]
    public void ShieldEffectGrowsWhenActivatedAndShrinksWhenDeactivated()
    {
        ShieldEffect1 shield;
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            shield = Make("Shield", GameObject.Find("LeftHandAnchor").transform).AddComponent<ShieldEffect1>();
        }
        Engine.Step(FrameTime);
        Assert.Equal(0f, shield.transform.localScale.y);
        shield.ActivateShield();
        Run(0.3f);
        Assert.InRange(shield.transform.localScale.y, 0.5f, 0.99f);
        Run(0.7f);
        Assert.Equal(1f, shield.transform.localScale.y);
        shield.DeactivateShield();
        Run(1f);
        Assert.Equal(0f, shield.transform.localScale.y);
    }

    /// <summary>
    /// Only alpha changes: partway at 0.75 s, and by 1.75 s the colour is exactly the original RGB
    /// with alpha 1.
    /// </summary>
    [Fact]
    public void SanctuaryFadesItsBaseIn()
    {
        Material material;
        using (Engine.DeferAwake())
        {
            var sanctuary = new GameObject("Sanctuary").AddComponent<SanctuaryAppearLogic>();
            material = Make("Base", sanctuary.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material;
            material.color = new Color(0.2f, 0.8f, 1f, 0f);
        }
        Run(0.75f);
        Assert.InRange(material.color.a, 0.3f, 0.95f);
        Run(1f);
        Assert.Equal(new Color(0.2f, 0.8f, 1f, 1f), material.color);
    }

    /// <summary>
    /// The three-argument Color has alpha 1, so Green sets (141, 255, 181) / 255 fully opaque.
    /// White brings back the RGB set before the first frame but with alpha 1, not the original 0.3.
    /// </summary>
    [Fact]
    public void WingColorTurnsGreenAndBackToItsOwnOpaqueColour()
    {
        WingColor wing;
        using (Engine.DeferAwake())
        {
            wing = new GameObject("Wing", typeof(MeshRenderer)).AddComponent<WingColor>();
            wing.GetComponent<MeshRenderer>().material.color = new Color(0.5f, 0.6f, 0.7f, 0.3f);
        }
        Engine.Step(FrameTime);
        wing.Green();
        Assert.Equal(new Color(141f / 255f, 1f, 181f / 255f), wing.GetComponent<MeshRenderer>().material.color);
        wing.White();
        Assert.Equal(new Color(0.5f, 0.6f, 0.7f, 1f), wing.GetComponent<MeshRenderer>().material.color);
    }

    /// <summary>
    /// The button uses six children by index: the label's TextMesh is under child 4 and the
    /// recoloured renderer is child 5. Each ChangeText and ToggleColor pair flips the state: first
    /// Ready in green, then Unready in its own colour made opaque.
    /// </summary>
    [Fact]
    public void ReadyButtonTogglesBetweenReadyInGreenAndUnreadyInItsOwnColour()
    {
        ReadyButton button;
        using (Engine.DeferAwake())
        {
            button = new GameObject("ReadyButton").AddComponent<ReadyButton>();
            for (int i = 0; i < 6; i++) Make("Part" + i, button.transform);
            Make("Label", button.transform.GetChild(4), typeof(TextMesh));
            button.transform.GetChild(5).gameObject.AddComponent<MeshRenderer>().material.color = new Color(0.9f, 0.9f, 0.9f, 0.5f);
        }
        Engine.Step(FrameTime);
        var label = button.transform.GetChild(4).GetChild(0).GetComponent<TextMesh>();
        var material = button.transform.GetChild(5).GetComponent<MeshRenderer>().material;
        button.ChangeText();
        button.ToggleColor();
        Assert.Equal("Ready", label.text);
        Assert.Equal(new Color(141f / 255f, 1f, 181f / 255f), material.color);
        button.ChangeText();
        button.ToggleColor();
        Assert.Equal("Unready", label.text);
        Assert.Equal(new Color(0.9f, 0.9f, 0.9f, 1f), material.color);
    }

    // In silence the effect rests at its start height; the music it listens to raises it.
    [Fact]
    public void AudioSpectrumListenerSetsTheEffectsDissolveHeightFromTheSpectrum()
    {
        MeshRenderer fx;
        AudioSource music;
        using (Engine.DeferAwake())
        {
            fx = new GameObject("EngineGlow", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            fx.material.SetFloat("_DissolveY", 5f);
            var listener = new GameObject("Music").AddComponent<AudioSpectrumListener>();
            listener.fxRenderer = fx;
            listener.startY = 0.3f;
            listener.height = 2f;
            music = listener.GetComponent<AudioSource>();
            // playOnAwake is off, so the first frame is silent and _DissolveY drops from 5 to
            // exactly startY.
            music.playOnAwake = false;
        }
        Engine.Step(FrameTime);
        Assert.Equal(0.3f, fx.material.GetFloat("_DissolveY"));

        var tone = AudioClip.Create("Tone", 48000, 1, 48000, false); // a second of 1500 Hz
        var samples = new float[48000];
        // Unit-amplitude sine with 48000 / 1500 = 32 samples per cycle.
        for (int i = 0; i < samples.Length; i++) samples[i] = (float)System.Math.Sin(2 * System.Math.PI * 1500 * i / 48000);
        tone.SetData(samples, 0);
        music.clip = tone;
        music.Play();
        Engine.Step(FrameTime);
        // One frame of the tone lifts _DissolveY only 0.01 to 0.03 above startY, with height at 2.
        Assert.InRange(fx.material.GetFloat("_DissolveY"), 0.31f, 0.33f);
    }
}
