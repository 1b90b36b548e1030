using System.Linq;
using UnityEngine;
using Xunit;
using static OVRInput;

// The shields in the arena: the one the player pulls out between the index fingers (GestureShield2, ShieldEffect2)
// and the one the AI raises against an incoming orb (SimpleAI, AIShield).
public class ShieldTests : Game
{
    const float Frame = Example.Scenes.FrameTime;
    static readonly Vector3 Centre = new Vector3(0f, 1.4f, -8f);   // in front of the player's chest

    static Transform Anchor(string name) => GameObject.Find(name).transform;
    static GameObject[] Shields() => Object.FindObjectsOfType<ShieldEffect2>().Select(s => s.gameObject).ToArray();
    static int Dial(GameObject status) => int.Parse(status.transform.Find("Percentage").GetComponent<TextMesh>().text);
    static string Points(string wall) => GameObject.Find(wall).transform.Find("Markings/PointNumber").GetComponent<TextMesh>().text;

    // Moves the hand anchors so that their index tips are at these points.
    static void Tips(Vector3 left, Vector3 right)
    {
        foreach (var (hand, at) in new[] { ("LeftHandAnchor", left), ("RightHandAnchor", right) })
        {
            var anchor = Anchor(hand);
            // Shifts the whole anchor by the tip's offset, so its rotation is kept.
            anchor.position += at - anchor.Find("IndexTip").position;
        }
    }

    static void Triggers(bool left, bool right)
    {
        SetButton(RawButton.LIndexTrigger, left);
        SetButton(RawButton.RIndexTrigger, right);
        // One frame lets the game read the new trigger state.
        Engine.Step(Frame);
    }

    // The gesture up to the release: the index tips together, both triggers pulled, the hands drawn apart across the
    // given width and height.
    static void Pull(float width, float height)
    {
        // The tips start 4 cm apart.
        Tips(Centre + new Vector3(-0.02f, 0f, 0f), Centre + new Vector3(0.02f, 0f, 0f));
        Engine.Step(Frame);
        Triggers(true, true);
        for (int i = 1; i <= 10; i++)
        {
            // The tenth step reaches half the size: for 0.6 by 0.5 the tips end at ±(0.3, 0.25)
            // from the centre, 0.6 by 0.5 apart.
            var half = new Vector3(width, height, 0f) * (0.05f * i);
            Tips(Centre - half, Centre + half);
            Engine.Step(Frame);
        }
    }

    static void Shield(float width, float height)
    {
        Pull(width, height);
        Triggers(false, false);
    }

    static void Rest()
    {
        Anchor("LeftHandAnchor").localPosition = new Vector3(-0.25f, 1.2f, 0.3f);
        Anchor("RightHandAnchor").localPosition = new Vector3(0.25f, 1.2f, 0.3f);
    }

    // A fire ball made from two fire elements (BallManager.Combine), held at a point until it has woken, then thrown by
    // its side as the thrower does: the AI's from its hand, the player's from the right hand's spell position.
    static BallBehaviour Throw(string owner, Vector3 from, float scale, Vector3 impulse)
    {
        var fire = Object.FindObjectOfType<ElementSpawner>().Elements[0].GetComponent<BallBehaviour>().info;
        var orb = BallManager.GetInstance().Combine(fire, fire).GetComponent<BallBehaviour>();
        orb.transform.position = from;
        orb.transform.localScale = Vector3.one * scale;
        // Stepped once at its place so that it wakes before it is thrown.
        Engine.Step(Frame);
        orb.OwnerTag = owner;
        bool ai = owner == "Enemy";
        // An AI orb goes on the red layer and a player's on the blue one; the two flags are
        // opposite.
        orb.Throw(impulse, LayerMask.NameToLayer(ai ? "Red Orbs" : "Blue Orbs"), !ai, ai);
        return orb;
    }

    [Fact]
    public void AShieldPulledToAGoodSizeDeploysAndBlocksAnEnemyOrb()
    {
        Load("The Arena");
        Shield(0.6f, 0.5f);
        Rest();
        Run(0.5f);
        var status = GameObject.Find("ShieldStatus(Clone)");
        Assert.Equal("Shield(Clone)", status.transform.parent.name);
        int before = Dial(status);
        Assert.Equal(63, before);                       // 10.7 s of the most 16 s, half a second gone

        Throw("Enemy", new Vector3(0f, 1.4f, 1f), 0.15f, new Vector3(0f, 0.5f, -4f));   // straight at the player's core
        Run(2f);
        Assert.Equal("100", Points("BlueWallHealth"));
        Assert.InRange(before - Dial(status), 18, 22);  // 2 s gone and 1.2 s taken by the hit
    }

    [Fact]
    public void AShieldPulledTooSmallOrOutOfShapeFailsWithTheErrorAlert()
    {
        Load("The Arena");
        // One shield too small and one too flat for its width.
        foreach (var (width, height) in new[] { (0.1f, 0.08f), (0.6f, 0.05f) })
        {
            Shield(width, height);
            var alert = Assert.Single(Object.FindObjectsOfType<ThrowAlert>());
            Assert.True(alert.IsShieldAlert);
            Run(0.5f);
            Assert.Empty(Shields());
            Assert.Null(GameObject.Find("ShieldStatus(Clone)"));
            // The next case takes exactly one alert, so this one needs to have gone by then.
            Run(2f);
        }
    }

    [Fact]
    public void ADeployedShieldPushedThroughByAHandFliesOnAndGrows()
    {
        Load("The Arena");
        Shield(0.6f, 0.5f);
        Run(0.5f);
        var shield = Assert.Single(Shields()).transform;
        var (start, size) = (shield.position, shield.localScale);
        var spell = Anchor("RightHandAnchor").Find("Hand/SpellPosition");

        void Through(float x)
        {
            var hand = Anchor("RightHandAnchor");
            // Puts the spell position 10 cm in front of the shield, shifted sideways by x.
            hand.position += start + new Vector3(x, 0f, -0.1f) - spell.position;
            Engine.Step(Frame);
            // The controller reports 3 m/s forward for the one frame in which the hand moves 20 cm
            // through the shield.
            SetController(Controller.RTouch, velocity: new Vector3(0f, 0f, 3f));
            hand.position += new Vector3(0f, 0f, 0.2f);
            Engine.Step(Frame);
            SetController(Controller.RTouch, velocity: Vector3.zero);
            Run(0.6f);
        }

        Through(0.3f);                                  // beside its middle part: not a push
        Approx.Equal(start, shield.position);
        Through(0f);
        Approx.Equal(start + new Vector3(0f, 0f, 4.5f), shield.position);   // 1.5 m for each m/s of the hand
        Approx.Equal(new Vector3(size.x * 1.3f, size.y * 1.3f, size.z), shield.localScale);
    }

    [Fact]
    public void TheAIRaisesItsShieldAgainstAPlayersOrbAndItBlocksIt()
    {
        Load("The Arena");
        var button = GameObject.Find("NormalAIButton").transform.Find("Button");   // pushed in by the right index finger
        var finger = Anchor("RightHandAnchor");
        // The finger moves from 10 cm above the button to 5 cm into it, in 1.5 cm steps.
        for (int i = 0; i <= 10; i++)
        {
            finger.position = button.position + button.up * (0.1f - 0.015f * i);
            Engine.Step(Frame);
        }
        Rest();
        var wall = GameObject.Find("CenterWall").GetComponent<MeshRenderer>().material;
        Assert.True(RunUntil(() => wall.GetFloat("_DissolveAmount") > 0.9f, 5f));   // the AI wakes once the wall is gone
        Anchor("RightHandAnchor").localPosition = new Vector3(0f, 1.2f, 0.3f);   // straight down the middle at its core
        Engine.Step(Frame);
        Throw("Player", Anchor("RightHandAnchor").Find("Hand/SpellPosition").position, 0.3f, new Vector3(0f, 1.32f, 2.78f));
        // No shield yet in the frame of the throw.
        Assert.Null(GameObject.Find("AIShield(Clone)"));

        Assert.True(RunUntil(() => GameObject.Find("AIShield(Clone)") != null, 1.5f));
        var status = GameObject.Find("AIShieldStatus(Clone)");
        // Waits until the status dial is fixed to the shield before reading it.
        Assert.True(RunUntil(() => status.transform.parent != null, 1f));
        Engine.Step(Frame);
        int before = Dial(status);
        Run(1.5f);
        Assert.Equal("100", Points("RedWallHealth"));
        Assert.InRange(before - Dial(status), 50, 58);  // 1.5 s of its 5 s gone and 1.2 s taken by the hit
    }

    [Fact]
    public void TheGestureMakesNoShieldWhenTurnedOffOrWithoutTheLeftHandsShieldAbility()
    {
        Load("The Arena");
        var gesture = Object.FindObjectOfType<GestureShield2>();
        gesture.GestureEnabled = false;                 // as at the end of a match
        Shield(0.6f, 0.5f);
        Assert.Empty(Shields());

        gesture.GestureEnabled = true;
        gesture.LeftHand.SetShieldAbility(false);       // as in the tutorial before the shield lesson
        Shield(0.6f, 0.5f);
        Assert.Empty(Shields());

        gesture.LeftHand.SetShieldAbility(true);
        Shield(0.6f, 0.5f);
        Assert.Single(Shields());
    }

    [Fact]
    public void AShieldStartsOnlyWhenBothTriggersArePulledWithTheTipsTogether()
    {
        Load("The Arena");
        Tips(Centre + new Vector3(-0.3f, 0f, 0f), Centre + new Vector3(0.3f, 0f, 0f));
        // Both triggers pulled with the tips 60 cm apart.
        Triggers(true, true);
        Tips(Centre + new Vector3(-0.02f, 0f, 0f), Centre + new Vector3(0.02f, 0f, 0f));
        Engine.Step(Frame);
        Assert.Empty(Shields());                        // pulled before the hands met

        Triggers(false, false);
        // The tips are together, but only the left trigger is pulled.
        Triggers(true, false);
        Assert.Empty(Shields());
        Triggers(true, true);
        Assert.Single(Shields());
    }

    [Fact]
    public void AShieldPulledToFullSizeDeploysWhileHeldForTheShortestTimeThenGoes()
    {
        Load("The Arena");
        Pull(0.9f, 0.6f);
        var shield = Assert.Single(Shields());
        var status = GameObject.Find("ShieldStatus(Clone)");
        Assert.Same(shield.transform, status.transform.parent);   // deployed with the triggers still held
        Assert.InRange(Dial(status), 49, 50);           // 8 s of the most 16 s
        Triggers(false, false);

        // The collider is still on at 7.5 s and off by 8 s; the shield object is gone a second
        // after that.
        Run(7.5f);
        Assert.True(shield.GetComponent<BoxCollider>().enabled);
        Run(0.5f);
        Assert.False(shield.GetComponent<BoxCollider>().enabled);
        Run(1f);
        Assert.True(shield == null);
    }

    [Fact]
    public void AThirdShieldMakesTheOldestGiveWay()
    {
        Load("The Arena");
        Shield(0.6f, 0.5f);
        var first = Assert.Single(Shields());
        Shield(0.6f, 0.5f);
        Shield(0.6f, 0.5f);
        Assert.Equal(3, Shields().Length);
        // The oldest shield takes up to 1.5 s to give way.
        Run(1.5f);
        Assert.Equal(2, Shields().Length);
        Assert.True(first == null);
    }
}
