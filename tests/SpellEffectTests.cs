/*
 * Each test loads the arena with Arena, makes every spell it throws through Cast, then advances
 * the engine with Run, RunUntil or single frames and checks what the landing left: effect objects
 * found by name with All, rigidbody velocities and scales, and the red or blue health read-outs.
 * Where two spells meet, the first is waited for (its landing, its wall, its field) before the
 * second is cast, so the order of steps carries the test.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Type = SpellInfo.SpellType;

// What each spell does where it lands, and the rules of the support buffs a spell carries. The spells are made by
// BallManager from two elements and thrown as a hand throws them (BallBehaviour.Throw, owned by the player), from where
// the landing is easy to aim; the match is not started, so the AI stays still.
public class SpellEffectTests : ArenaGame
{
    // "The Arena" before a match, the right hand raised above the head: BallBehaviour.Throw takes throws from a hand
    // below the head for lobs (half gravity).
    static void Arena()
    {
        Load("The Arena");
        Rest(Right, 1.7f);
        Engine.Step(Frame);
    }

    /// <summary>
    /// The first element whose info has the type; First throws if the spawner has none of it.
    /// </summary>
    static SpellInfo Element(Type type) => GameObject.Find("ElementManager").GetComponent<ElementSpawner>().Elements
        .Select(e => e.GetComponent<BallBehaviour>().info).First(i => i.type == type);

    // The spell of two elements, the size it has in a hand, thrown from a point with a velocity by the player.
    static BallBehaviour Cast(Type a, Type b, Vector3 from, Vector3 velocity, params BaseModifier[] buffs)
    {
        var spell = BallManager.GetInstance().Combine(Element(a), Element(b));
        spell.transform.position = from;
        // Every cast spell starts at scale 0.3, the value the scale test measures its shrinking
        // against.
        spell.transform.localScale = Vector3.one * 0.3f;
        var ball = spell.GetComponent<BallBehaviour>();
        ball.OwnerTag = "Player";
        // Buffs are added before the throw, so their one-second timers in the buff tests run from
        // the throw itself.
        foreach (var buff in buffs) ball.AddModifier(buff);
        // The velocity is divided by BallBehaviour.Velocity_Boost before Throw, and the layer is
        // "Blue Orbs", the player's.
        ball.Throw(velocity / BallBehaviour.Velocity_Boost, LayerMask.NameToLayer("Blue Orbs"), true);
        return ball;
    }

    /// <summary>
    /// Matches the exact object name, so spawned effects are looked for with their "(Clone)"
    /// suffix; FindObjectsOfType returns only active objects.
    /// </summary>
    static GameObject[] All(string name) => Object.FindObjectsOfType<Transform>().Where(t => t.name == name).Select(t => t.gameObject).ToArray();

    [Fact]
    public void AFireBallSpillsFireThatBurnsTheEnemyCoreWhenInRange()
    {
        Arena();
        // The spell landing at z 7 is the one out of the core's range, the one at z 10.3 the one
        // in it.
        var far = Cast(Type.FIRE, Type.FIRE, new Vector3(0f, 1f, 7f), Vector3.down);
        var near = Cast(Type.FIRE, Type.FIRE, new Vector3(0f, 1f, 10.3f), Vector3.down);
        Assert.True(RunUntil(() => far == null && near == null, 2f));
        Assert.Equal(2, All("FireballSpill(Clone)").Length);
        // Both spills exist, but the core has lost 3; four seconds on it has lost 9, so the burn
        // goes on over time.
        Assert.Equal("97", Health("Red"));
        Run(4f);
        Assert.Equal("91", Health("Red"));
    }

    [Fact]
    public void AFrostbiteRaisesAnIceWallThatSlowsSpellsAndWhenBrokenFreezesThemAndHurtsTheCore()
    {
        Arena();
        Cast(Type.ICE, Type.ICE, new Vector3(0f, 1.5f, 7.5f), new Vector3(0f, -3f, 1f));
        Assert.True(RunUntil(() => GameObject.Find("IceWall(Clone)"), 2f));
        var wall = GameObject.Find("IceWall(Clone)");
        var from = new Vector3(0f, 1.5f, 5f);
        // Thrown at the top of the wall, so it passes through the slowing field first and then
        // breaks the wall.
        var fire = Cast(Type.FIRE, Type.FIRE, from, Aim(from, wall.transform.position + Vector3.up, 0.3f)).GetComponent<Rigidbody>();
        // Thrown straight up beside the wall, away from the other spell, so it is still flying
        // when the wall breaks.
        var bystander = Cast(Type.FIRE, Type.FIRE, new Vector3(2f, 1f, 6f), new Vector3(0f, 3f, 0f)).GetComponent<Rigidbody>();
        float speed = fire.velocity.magnitude;
        // Slowed below 60% of its launch speed inside half a second.
        Assert.True(RunUntil(() => fire.velocity.magnitude < speed * 0.6f, 0.5f));
        Assert.True(RunUntil(() => wall == null, 0.5f));
        // One frame after the wall is gone, for the freeze to reach the spells around it.
        Engine.Step(Frame);
        Assert.True(bystander.isKinematic);
        var frozen = bystander.position;
        Run(3f);
        // Exact equality: a frozen spell does not move at all for three seconds.
        Assert.Equal(frozen, bystander.position);
        Assert.Equal("90", Health("Red"));
        Run(1.2f);
        // Freed again about 4.2 s after the break.
        Assert.False(bystander.isKinematic);
    }

    // A spell gone inside the wall's slowing field leaves it unannounced (no OnTriggerExit), so nothing fails.
    [Fact]
    public void ASpellThatLandsInAnIceWallsFieldEndsThereWithoutAnError()
    {
        Arena();
        Cast(Type.ICE, Type.ICE, new Vector3(0f, 1.5f, 7.5f), new Vector3(0f, -3f, 1f));
        Assert.True(RunUntil(() => GameObject.Find("IceWall(Clone)"), 2f));
        var wall = GameObject.Find("IceWall(Clone)").transform;
        // Placed inside the wall's field, one unit up and half a unit forward in the wall's own
        // space, and thrown down so it ends there.
        var fire = Cast(Type.FIRE, Type.FIRE, wall.TransformPoint(new Vector3(0f, 1f, 0.5f)), Vector3.down * 3f);
        Assert.DoesNotContain("Exception", Logged(() => { Assert.True(RunUntil(() => fire == null, 1f)); Run(0.1f); }));
        // Unity's bool conversion: the wall is still alive after the spell ended in its field.
        Assert.True(wall);
        Assert.Single(All("FireballSpill(Clone)"));
    }

    [Fact]
    public void ASteamCloudPushesSpellsAwayAndBlindsTheAIWhileItLasts()
    {
        Arena();
        // Lands at z 1, so the steam below lands half a metre behind it, on the player's side.
        var plasma = Cast(Type.FIRE, Type.LIGHTNING, new Vector3(0f, 1.5f, 1f), Vector3.down).GetComponent<Rigidbody>();
        Assert.True(RunUntil(() => plasma.GetComponent<ConcentratedPlasma>().plasmaLanded, 2f));
        Run(0.3f);
        Assert.Equal(Vector3.zero, plasma.velocity);

        var steam = Cast(Type.FIRE, Type.ICE, new Vector3(0f, 1.5f, -0.5f), Vector3.down);
        Assert.True(RunUntil(() => steam == null, 2f));
        Engine.Step(Frame);
        // The plasma, still a moment before, is pushed along +z, away from the steam and toward
        // the AI.
        Assert.True(plasma.velocity.z > 6f);
        var smoke = Object.FindObjectOfType<SmokeScreenEffect>().gameObject;
        // Exactly this one smoke field is registered with the AI while the cloud lasts.
        Assert.Equal(new[] { smoke }, SimpleAI.instance.smokeFields);
        Run(4.5f);
        Assert.Empty(SimpleAI.instance.smokeFields);
    }

    [Fact]
    public void AnOverloadPullsSpellsIntoItsField()
    {
        Arena();
        Cast(Type.LIGHTNING, Type.LIGHTNING, new Vector3(0f, 1.5f, 0f), Vector3.down);
        Assert.True(RunUntil(() => Object.FindObjectOfType<OverloadEffect>(), 2f));
        // Half a second for the overload's field to take hold before the plasma lands 1.5 m from
        // it.
        Run(0.5f);
        var plasma = Cast(Type.FIRE, Type.LIGHTNING, new Vector3(0f, 1.5f, 1.5f), Vector3.down);
        Assert.True(RunUntil(() => plasma.GetComponent<ConcentratedPlasma>().plasmaLanded, 2f));
        float landed = plasma.transform.position.z;
        Run(1f);
        // The plasma creeps toward the overload at z 0, more than 0.3 m within a second.
        Assert.True(plasma.transform.position.z < landed - 0.3f);
    }

    [Fact]
    public void TwoOverloadsThatMeetFuseIntoABigOneThatHitsHarder()
    {
        Arena();
        var meet = new Vector3(2f, 2.5f, 6f); // beside the AI's head
        // Both are aimed at the same point from either side, so they meet in flight.
        var a = Cast(Type.LIGHTNING, Type.LIGHTNING, new Vector3(1f, 2.5f, 4f), Aim(new Vector3(1f, 2.5f, 4f), meet, 0.2f));
        var b = Cast(Type.LIGHTNING, Type.LIGHTNING, new Vector3(3f, 2.5f, 4f), Aim(new Vector3(3f, 2.5f, 4f), meet, 0.2f));
        Assert.True(RunUntil(() => GameObject.Find("BigOverload(Clone)"), 0.5f));
        var big = GameObject.Find("BigOverload(Clone)").GetComponent<BallBehaviour>();
        Engine.Step(Frame);
        // The two small overloads are used up by the fusion.
        Assert.True(a == null && b == null);
        // The fused spell is already in flight and keeps the player as owner, so its hit counts
        // against the red core.
        Assert.True(big.IsShot());
        Assert.Equal("Player", big.OwnerTag);
        Assert.True(RunUntil(() => big == null, 2f));
        Assert.Equal("80", Health("Red"));
    }

    [Fact]
    public void ConcentratedPlasmaDetonatesSecondsAfterLandingAndHurtsTheCoreNearby()
    {
        Arena();
        var plasma = Cast(Type.FIRE, Type.LIGHTNING, new Vector3(0f, 1.5f, 10f), Vector3.down);
        Assert.True(RunUntil(() => plasma.GetComponent<ConcentratedPlasma>().plasmaLanded, 1f));
        // Still full health 3 s after landing and 93 a second later: the detonation comes between
        // those times.
        Run(3f);
        Assert.Equal("100", Health("Red"));
        Run(1f);
        Assert.Equal("93", Health("Red"));
    }

    [Fact]
    public void ASanctuaryHealsItsSideAtItsZoneAndFlashesTheViewerLookingAtIt()
    {
        Arena();
        // Damage first, so the sanctuary has 20 points to heal back.
        GameObject.Find("Game Logic").GetComponent<ArenaLogic>().BlueTakeDamage(20);
        Assert.Equal("80", Health("Blue"));
        // The eye tilted 50 degrees down, toward the landing point just in front of the player.
        OVRHandData.centerEye.rotation = Quaternion.Euler(50f, 0f, 0f);
        var from = new Vector3(0.25f, 1.9f, -8.4f);
        var spell = Cast(Type.ICE, Type.LIGHTNING, from, Aim(from, new Vector3(0f, 0f, -7.8f), 0.4f));
        Assert.True(RunUntil(() => spell == null, 1f));
        Engine.Step(Frame);
        // Each of the three eye cameras gets its own white flash.
        foreach (var eye in new[] { "LeftEye", "RightEye", "CenterEye" })
            Assert.True(GameObject.Find(eye + " Flashbang/White(Clone)"));
        Run(6f);
        // Six seconds in the zone heal 5 points, 80 to 85, also shown on the wrist display.
        Assert.Equal("85", Health("Blue"));
        Assert.Equal("85%", GameObject.Find("HealthDisplay/DisplayFront/Health").GetComponent<TextMesh>().text);
        Assert.Empty(All("White(Clone)"));
    }

    // The buffs a support orb gives: impulse and scale act a second after the throw, multishot too, bounce and range
    // when the spell hits.
    [Fact]
    public void ImpulseSpeedsUpAndScaleShrinksTheSpellASecondAfterTheThrow()
    {
        Arena();
        // Same launch velocity for all three, started 4 m apart along z so they do not touch.
        var plain = Cast(Type.FIRE, Type.FIRE, new Vector3(0f, 2f, -9f), new Vector3(0f, 8f, 3f)).GetComponent<Rigidbody>();
        var impulse = Cast(Type.FIRE, Type.FIRE, new Vector3(0f, 2f, -5f), new Vector3(0f, 8f, 3f), new ImpulseModifier()).GetComponent<Rigidbody>();
        var scale = Cast(Type.FIRE, Type.FIRE, new Vector3(0f, 2f, -1f), new Vector3(0f, 8f, 3f), new ScaleModifier()).transform;
        Run(0.95f);
        // At 0.95 s the buffs have not acted yet: the velocities equal and the scale still 0.3.
        Assert.Equal(plain.velocity, impulse.velocity);
        Assert.Equal(0.3f, scale.localScale.x, 3);
        Run(0.1f);
        // By 1.05 s the impulse has added 10 to the speed relative to the plain spell.
        Assert.Equal(10f, (impulse.velocity - plain.velocity).magnitude, 2);
        Run(0.5f);
        // Half a second later the scaled spell is between 0.06 and 0.15.
        Assert.InRange(scale.localScale.x, 0.3f * 0.2f, 0.3f * 0.5f);
    }

    [Fact]
    public void MultishotSendsTwoCopiesBesideTheSpellASecondAfterTheThrow()
    {
        Arena();
        Cast(Type.FIRE, Type.FIRE, new Vector3(0f, 2f, -5f), new Vector3(0f, 8f, 3f), new MultishotModifier());
        Run(1.05f);
        // The thrown spell plus its two copies; the count is the same 0.3 s later, so the copies
        // come only once.
        Assert.Equal(3, Object.FindObjectsOfType<BallBehaviour>().Count(b => b.IsShot()));
        Run(0.3f);
        Assert.Equal(3, Object.FindObjectsOfType<BallBehaviour>().Count(b => b.IsShot()));
    }

    [Fact]
    public void ABouncingSpellLivesOnAfterItsFirstHit()
    {
        Arena();
        var from = new Vector3(-2f, 2f, 8f);
        // Aimed from the left at a point just short of the red core, 3.4 m ahead.
        var spell = Cast(Type.FIRE, Type.FIRE, from, Aim(from, new Vector3(-2f, 2f, 11.4f), 0.3f), new BounceModifier());
        Assert.True(RunUntil(() => Health("Red") == "90", 1f));
        Run(0.1f);
        Assert.True(spell);
        // No explosion effect after the first hit, which took the core to 90.
        Assert.Empty(All("FireballExplode(Clone)"));
        Assert.True(RunUntil(() => spell == null, 2f));
        // The spell ends later with a single spill.
        Assert.Single(All("FireballSpill(Clone)"));
    }

    [Fact]
    public void TheRangeBuffMakesAPlasmaDetonateHarderTheLongerItFlew()
    {
        Arena();
        var plasma = Cast(Type.FIRE, Type.LIGHTNING, new Vector3(0f, 1.5f, 10f), Vector3.up * 8f, new DistanceDamageModifier());
        Assert.True(RunUntil(() => plasma.GetComponent<ConcentratedPlasma>().plasmaLanded, 3f));
        Run(5f);
        Assert.Equal("87", Health("Red")); // 7 as a plain one, x 2.5 per second flown after the buff woke (0.8 s)
    }
}
