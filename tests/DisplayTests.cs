/*
 * Tests four components that act without input: floating damage numbers, the debug log screen, the
 * tutorial target and the robot that follows the head. Each test builds its objects in code, steps
 * the engine by the example's frame time, then checks text, alpha, position or facing. Fields the
 * component needs are set inside an Engine.DeferAwake block before any frame runs.
 */
using UnityEngine;
using Xunit;

// Components that show something on their own: floating damage numbers, the debug screen, the tutorial's target,
// the robot turning with the player's head.
public class DisplayTests : Game
{
    [Fact]
    public void DamageNumbersRiseFadeAndGo()
    {
        DamageSpawner spawner;
        using (Engine.DeferAwake())
        {
            spawner = new GameObject("DamageSpawner").AddComponent<DamageSpawner>();
            spawner.damageObject = Engine.Prefab("Damage");
            spawner.damageObject.AddComponent<TextMesh>();
            spawner.damageObject.AddComponent<Rigidbody>();
        }
        Engine.Step(Example.Scenes.FrameTime);
        DamageSpawner.AddBlueDamage(25);
        var number = GameObject.Find("Damage(Clone)");
        var text = number.GetComponent<TextMesh>();
        Assert.Equal("25", text.text);
        // After 0.3 s the number has risen above 1.5 and is half faded; by 1.1 s it is destroyed,
        // which Unity's overloaded == reports as null.
        Run(0.3f);
        Assert.True(number.transform.position.y > 1.5f);
        Assert.InRange(text.color.a, 0.1f, 0.9f);
        Run(0.8f);
        Assert.True(number == null);
    }

    [Fact]
    public void DebugScreenShowsTheLogAndItsKeysHideAndClearIt()
    {
        var screen = new GameObject("DebugScreen", typeof(TextMesh)).AddComponent<DebugScreen>();
        Engine.Step(Example.Scenes.FrameTime);
        DebugScreen.Log("first");
        // A null entry is written as "null", and every entry ends with a newline.
        DebugScreen.Log(null);
        var text = screen.GetComponent<TextMesh>();
        Assert.Equal("first\nnull\n", text.text);

        Input.SetKey(KeyCode.Backspace, true);
        Engine.Step(Example.Scenes.FrameTime);
        Assert.Equal(0f, text.color.a);
        // Backspace is released before Backslash is pressed, so the clear step runs with only one
        // key down.
        Input.SetKey(KeyCode.Backspace, false);
        Input.SetKey(KeyCode.Backslash, true);
        Engine.Step(Example.Scenes.FrameTime);
        Assert.Equal("", text.text);
    }

    [Fact]
    public void TutorialTargetIsHitByAThrownOrb()
    {
        GameObject target;
        using (Engine.DeferAwake())
        {
            target = new GameObject("TutorialTarget", typeof(MeshRenderer), typeof(SphereCollider));
            target.GetComponent<SphereCollider>().isTrigger = true;
            target.transform.position = new Vector3(0f, 2f, 5f);
            new GameObject("Inner", typeof(MeshRenderer)).transform.SetParent(target.transform, false);
            target.AddComponent<InfinityTarget>();
        }
        Engine.Step(Example.Scenes.FrameTime);
        // InfinityTarget hides its object on the first frame, so the test shows it again before
        // throwing.
        Assert.False(target.activeSelf);
        target.SetActive(true);

        // With no gravity, the orb starts at z 2 and moves at 10 along z, so it reaches the target
        // at z 5 in about 0.3 s, well inside the 2 s limit.
        var orb = new GameObject("Orb", typeof(SphereCollider), typeof(Rigidbody));
        orb.GetComponent<Rigidbody>().useGravity = false;
        orb.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 10f);
        orb.transform.position = new Vector3(0f, 2f, 2f);
        Assert.True(RunUntil(() => target.GetComponent<InfinityTarget>().IsHit, 2f));
        Assert.Equal(0f, target.GetComponent<MeshRenderer>().material.color.a, 2);
    }

    [Fact]
    public void TheRobotTurnsAsThePlayersHeadMoves()
    {
        TutLookAtPlayer robot;
        using (Engine.DeferAwake())
        {
            Example.Scenes.PlayerRig(Vector3.zero);
            robot = new GameObject("Robot").AddComponent<TutLookAtPlayer>();
            robot.transform.position = new Vector3(0f, 2f, 4f);
            robot.LerpSpeed = 0.2f;
        }
        // With LerpSpeed 0.2, two seconds let the turn settle. The forward then points away from
        // the eye: along +z while the eye is at the origin, and along -x once the eye is at x 8,
        // level with the robot's z.
        Run(2f);
        Assert.True(robot.transform.forward.z > 0.99f);
        OVRHandData.centerEye.position = new Vector3(8f, 1.6f, 4f);
        Run(2f);
        Assert.True(robot.transform.forward.x < -0.99f);
    }
}
