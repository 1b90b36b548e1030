/*
 * Drive the weapon components through a simulated engine and OVRInput: each test builds its
 * objects inside an Engine.DeferAwake block, sets their fields, steps one frame, then presses
 * buttons, sets axes or moves controllers and checks the bullets, haptics, audio and animator
 * states that follow. Hands supplies the bullet and gun prefabs and a one-frame button click
 * shared by every test class.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Example.Scenes;
using Raw = OVRInput.RawButton;

// What the player's hands do on a controller: a click of a button, and the bullets the guns fire.
static class Hands
{
    public static void Click(Raw button)
    {
        // The button is held for one frame and then released for one frame, so a component that
        // reacts to a button going down sees exactly one press, and the next Click starts from a
        // released button.
        OVRInput.SetButton(button, true);
        Engine.Step(FrameTime);
        OVRInput.SetButton(button, false);
        Engine.Step(FrameTime);
    }

    /// <summary>
    /// BulletPrefab puts a Rigidbody on the prefab named "Bullet" too, but only instantiated copies
    /// get the "(Clone)" suffix, so the name filter counts fired bullets and leaves out the prefab.
    /// </summary>
    public static GameObject[] Bullets() =>
        Object.FindObjectsOfType<Rigidbody>().Select(r => r.gameObject).Where(g => g.name == "Bullet(Clone)").ToArray();

    public static GameObject BulletPrefab()
    {
        var bullet = Engine.Prefab("Bullet");
        // Gravity is off so a bullet keeps the velocity it was fired with, which lets tests
        // compare exact vectors such as (0, 0, 10).
        bullet.AddComponent<Rigidbody>().useGravity = false;
        return bullet;
    }

    // The gun prefab: its script with a bullet and a shot sound, a muzzle, and an animator with a Fire state.
    public static GameObject GunPrefab()
    {
        var gun = Engine.Prefab("Gun");
        var script = gun.AddComponent<SimpleGunScript>();
        script.BulletPrefab = BulletPrefab();
        script.PistolAudioList = new List<AudioClip> { Silence("Shot") };
        // The muzzle sits 0.05 up and 0.2 forward of the gun's origin; the barrel test expects the
        // bullet to appear at this child's world position.
        Make("BulletPointCreation", gun.transform).transform.localPosition = new Vector3(0f, 0.05f, 0.2f);
        var animator = gun.AddComponent<Animator>();
        animator.AddParameter("Fire", AnimatorControllerParameterType.Trigger);
        var idle = animator.AddState("Idle");
        var fire = animator.AddState("Fire", 0.3f);
        animator.AddTransition(idle, fire, AnimatorCondition.If("Fire"));
        // Fire goes back to Idle only by exit time, so the animator can still be seen in Fire one
        // frame after a shot.
        animator.AddTransition(fire, idle).hasExitTime = true;
        return gun;
    }
}

// The finger and palm shooting, the guns that appear in a hand and the gesture that calls one.
public class ShootingTests : Game
{
    static Transform Anchor(string name) => GameObject.Find(name).transform;

    [Fact]
    public void ShootSampleFiresOneBulletFromTheFingerForEachTriggerPull()
    {
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            var shooter = new GameObject("Shooter").AddComponent<ShootSample>();
            shooter.pf = Hands.BulletPrefab();
            shooter.PistolAudioList = new List<AudioClip> { Silence("Pistol") };
        }
        // One frame passes before any input so the shooter and rig are set up before the trigger
        // is read.
        Engine.Step(FrameTime);
        OVRInput.SetButton(Raw.LIndexTrigger, true);
        Engine.Step(FrameTime);
        var bullet = Assert.Single(Hands.Bullets());
        Approx.Equal(Anchor("LeftHandAnchor").position, bullet.transform.position);
        Approx.Equal(new Vector3(0f, 0f, 10f), bullet.GetComponent<Rigidbody>().velocity);
        Assert.Single(OVRHaptics.LeftChannel.Given);
        Assert.Empty(OVRHaptics.RightChannel.Given);
        Assert.Equal("Pistol", GameObject.Find("One shot audio").GetComponent<AudioSource>().lastPlayed.name);

        // Holding the trigger for another half second adds no bullet, so a shot comes from the
        // press and not from each held frame.
        Run(0.5f);
        Assert.Single(Hands.Bullets());
        // The trigger is released for a frame first so that the following Click counts as a new
        // press.
        OVRInput.SetButton(Raw.LIndexTrigger, false);
        Engine.Step(FrameTime);
        Hands.Click(Raw.LIndexTrigger);
        Assert.Equal(2, Hands.Bullets().Length);
    }

    [Fact]
    public void ShootSamplePalmShotsGoInwardFromEachPalm()
    {
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            new GameObject("Shooter").AddComponent<ShootSample>().pf = Hands.BulletPrefab();
        }
        Engine.Step(FrameTime);
        Hands.Click(Raw.LHandTrigger);
        var left = Assert.Single(Hands.Bullets());
        // The left palm's bullet moves toward +x, that is, inward toward the right hand; the right
        // palm's bullet moves toward -x. Each palm shot gives its own hand's haptic channel a
        // 300-sample clip.
        Assert.True(left.GetComponent<Rigidbody>().velocity.x > 9f);
        Assert.Equal(300, OVRHaptics.LeftChannel.Last.Samples.Length);

        Hands.Click(Raw.RHandTrigger);
        // The left bullet still exists, so the new one is picked out as the bullet that is not it.
        var right = Hands.Bullets().Single(b => b != left);
        Assert.True(right.GetComponent<Rigidbody>().velocity.x < -9f);
        Assert.Equal(300, OVRHaptics.RightChannel.Last.Samples.Length);
    }

    [Fact]
    public void AGunFiresAlongItsBarrelFromItsMuzzleAndPlaysItsFireAnimation()
    {
        SimpleGunScript gun;
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            // A 90° turn about y points the gun's forward axis along world +x, which is why the
            // expected bullet velocity is (50, 0, 0).
            gun = Object.Instantiate(Hands.GunPrefab(), new Vector3(0.3f, 1.2f, 0.3f), Quaternion.Euler(0f, 90f, 0f)).GetComponent<SimpleGunScript>();
        }
        // The gun is bound to the right controller and its index trigger; the materialize test
        // shows that a gun answers only the trigger it was given.
        gun.InitGun(OVRInput.Controller.RTouch, Raw.RIndexTrigger);
        Engine.Step(FrameTime);
        OVRInput.SetButton(Raw.RIndexTrigger, true);
        Engine.Step(FrameTime);
        var bullet = Assert.Single(Hands.Bullets());
        Approx.Equal(gun.transform.Find("BulletPointCreation").position, bullet.transform.position);
        Approx.Equal(new Vector3(50f, 0f, 0f), bullet.GetComponent<Rigidbody>().velocity);
        Assert.Single(OVRHaptics.RightChannel.Given);
        // One more frame lets the animator act on the Fire trigger before its state is read.
        Engine.Step(FrameTime);
        Assert.True(gun.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Fire"));
    }

    [Fact]
    public void MaterializeGunPutsOneGunInItsHandThatAnswersThatHandsTrigger()
    {
        MaterializeGun materializer;
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            materializer = Make("GunHolder", Anchor("RightHandAnchor")).AddComponent<MaterializeGun>();
            materializer.GunPrefab = Hands.GunPrefab();
            materializer.MaterializeForLeftHand = false;
        }
        Engine.Step(FrameTime);
        // The second call must not add a second gun, as the Single check below requires.
        materializer.Materialize();
        materializer.Materialize();
        var gun = Assert.Single(materializer.GetComponentsInChildren<SimpleGunScript>());
        Approx.Equal(materializer.transform.position, gun.transform.position);

        Hands.Click(Raw.LIndexTrigger);
        Assert.Empty(Hands.Bullets());
        Hands.Click(Raw.RIndexTrigger);
        Assert.Single(Hands.Bullets());
    }

    static void Flick(float acceleration)
    {
        // The left controller's acceleration along x is set for one frame; the tests use 15 as a
        // flick and 0 as rest.
        OVRInput.SetController(OVRInput.Controller.LTouch, acceleration: new Vector3(acceleration, 0f, 0f));
        Engine.Step(FrameTime);
    }

    [Fact]
    public void ChangeEquipShowsItsHintWhenFacedAndCallsForAGunOnHoldingXThenAFlick()
    {
        ChangeEquip equip;
        TextMesh hint;
        int calls = 0;
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            equip = new GameObject("ChangeEquip").AddComponent<ChangeEquip>();
            equip.transform.position = new Vector3(0f, 1.6f, 1f);
            equip.transform.rotation = Quaternion.Euler(0f, 90f, 0f);    // its right side towards the player
            hint = Make("EquipText", equip.transform, typeof(TextMesh)).GetComponent<TextMesh>();
            equip.MaterializeGunEvent = new UnityEvent();
            equip.MaterializeGunEvent.AddListener(() => calls++);
        }
        Engine.Step(FrameTime);
        Assert.True(hint.gameObject.activeSelf);
        // Turned the other way, the hint hides; the rotation is then set back so the gesture part
        // starts with the hint facing the player.
        equip.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
        Engine.Step(FrameTime);
        Assert.False(hint.gameObject.activeSelf);
        equip.transform.rotation = Quaternion.Euler(0f, 90f, 0f);

        OVRInput.SetButton(Raw.X, true);
        Run(0.3f);
        // A flick after only 0.3 s of holding X calls nothing. After a further 0.3 s at rest, the
        // hint's green channel has fallen to 0, and the next flick calls exactly once.
        Flick(15f);
        Assert.Equal(0, calls);
        Flick(0f);
        Run(0.3f);
        Assert.Equal(0f, hint.color.g, 2);
        Flick(15f);
        Assert.Equal(1, calls);

        // The flick has been taken: a later one, X let go, calls for no other gun.
        OVRInput.SetButton(Raw.X, false);
        Flick(0f);
        Flick(15f);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void AimSystemOpensOnAFirmGripAsALeftHandGunAndGoesOnceClosed()
    {
        AimSystemUI ui;
        using (Engine.DeferAwake())
        {
            PlayerRig(Vector3.zero);
            ui = Make("AimSystemUI", Anchor("LeftHandAnchor")).AddComponent<AimSystemUI>();
            ui.AimSystem = Hands.GunPrefab();
            var animator = ui.AimSystem.GetComponent<Animator>();
            animator.AddParameter("OpenSystem", AnimatorControllerParameterType.Trigger);
            animator.AddParameter("CloseSystem", AnimatorControllerParameterType.Trigger);
            var open = animator.AddState("AimSystemOpen", 0.5f);
            var close = animator.AddState("AimSystemClose", 0.5f);
            animator.AddAnyStateTransition(open, AnimatorCondition.If("OpenSystem"));
            animator.AddAnyStateTransition(close, AnimatorCondition.If("CloseSystem"));
            animator.AddTransition(close, animator.AddState("AimSystemCloseFinish")).hasExitTime = true;
        }
        Engine.Step(FrameTime);
        // A grip of 0.7 held for 0.2 s spawns nothing, while 0.9 does, so the opening threshold
        // lies between those two values.
        OVRInput.SetAxis(OVRInput.RawAxis1D.LHandTrigger, 0.7f);
        Run(0.2f);
        Assert.Equal(0, ui.transform.childCount);
        OVRInput.SetAxis(OVRInput.RawAxis1D.LHandTrigger, 0.9f);
        Run(0.2f);
        // The spawned system is an instance of the gun prefab with the extra states added, placed
        // as the UI's only child.
        var system = Assert.Single(ui.GetComponentsInChildren<Animator>());
        Assert.True(system.GetCurrentAnimatorStateInfo(0).IsName("AimSystemOpen"));
        // The left index trigger fires it, so the opened system acts as a left-hand gun.
        Hands.Click(Raw.LIndexTrigger);
        Assert.Single(Hands.Bullets());

        // With the grip released, the system moves to AimSystemClose. Half a second later it is
        // gone: Unity's == compares a destroyed object as equal to null.
        OVRInput.SetAxis(OVRInput.RawAxis1D.LHandTrigger, 0f);
        Run(0.2f);
        Assert.True(system.GetCurrentAnimatorStateInfo(0).IsName("AimSystemClose"));
        Run(0.5f);
        Assert.True(system == null);
    }
}

// The ammo wheel on the left hand: opened by a click of the thumbstick when allowed, turned by pushing it sideways.
public class AmmoWheelTests : Game
{
    /// <summary>
    /// The slots are listed from top to bottom. Wheel places slot i at local y (2 - i) × 0.05,
    /// which puts Previous2 at 0.1, Current at 0 and Next2 at -0.1.
    /// </summary>
    static readonly string[] Slots = { "Previous2", "Previous", "Current", "Next", "Next2" };

    static AmmoSelector Wheel()
    {
        AmmoSelector selector;
        using (Engine.DeferAwake())
        {
            selector = new GameObject("AmmoSelector").AddComponent<AmmoSelector>();
            var wheel = Make("AmmoWheel", selector.transform);
            // The wheel starts at local y 0.1. The tests then find it at zero while closed and
            // back at 0.1 while open.
            wheel.transform.localPosition = new Vector3(0f, 0.1f, 0f);
            Make("AmmoWheelInit", selector.transform);
            for (int i = 0; i < Slots.Length; i++)
            {
                var text = Make(Slots[i], wheel.transform, typeof(TextMesh));
                text.transform.localPosition = new Vector3(0f, (2 - i) * 0.05f, 0f);
                text.GetComponent<TextMesh>().text = Slots[i];
            }
        }
        Engine.Step(FrameTime);
        return selector;
    }

    static Transform Text(AmmoSelector s, string slot) => s.transform.Find("AmmoWheel/" + slot);
    static float Alpha(AmmoSelector s, string slot) => Text(s, slot).GetComponent<TextMesh>().color.a;

    /// <summary>
    /// After the click, 0.2 s passes so the wheel's movement and fades can finish before they are
    /// checked.
    /// </summary>
    static void Push(Raw button)
    {
        Hands.Click(button);
        Run(0.2f);
    }

    [Fact]
    public void AmmoWheelOpensOnAThumbstickClickOnlyWhenAllowed()
    {
        var selector = Wheel();
        var wheel = selector.transform.Find("AmmoWheel");
        Push(Raw.LThumbstick);
        // While opening is not allowed, a click leaves the wheel closed and the middle text fully
        // transparent.
        Approx.Equal(Vector3.zero, wheel.localPosition);
        Assert.Equal(0f, Alpha(selector, "Current"));

        selector.SetOpenable(true);
        Push(Raw.LThumbstick);
        Approx.Equal(new Vector3(0f, 0.1f, 0f), wheel.localPosition);
        // When open, the alphas run 0, 0.4, 0.9, 0.4, 0 from top to bottom, rounded to two places.
        Assert.Equal(new[] { 0f, 0.4f, 0.9f, 0.4f, 0f }, Slots.Select(s => (float)System.Math.Round(Alpha(selector, s), 2)));

        Push(Raw.LThumbstick);
        Approx.Equal(Vector3.zero, wheel.localPosition);
        Assert.Equal(0f, Alpha(selector, "Current"), 2);
    }

    [Fact]
    public void AmmoWheelTurnsTheNeighbouringAmmoIntoTheMiddleByThumbstick()
    {
        var selector = Wheel();
        selector.SetOpenable(true);
        Push(Raw.LThumbstick);

        // Pushing right brings Previous to the centre at local zero with alpha 0.9, and Current
        // drops to 0.4. Two pushes left from there bring Next to the centre.
        Push(Raw.LThumbstickRight);
        Approx.Equal(Vector3.zero, Text(selector, "Previous").localPosition);
        Assert.Equal(0.9f, Alpha(selector, "Previous"), 2);
        Assert.Equal(0.4f, Alpha(selector, "Current"), 2);

        Push(Raw.LThumbstickLeft);
        Push(Raw.LThumbstickLeft);
        Approx.Equal(Vector3.zero, Text(selector, "Next").localPosition);
        Assert.Equal(0.9f, Alpha(selector, "Next"), 2);
    }

    [Fact]
    public void AmmoWheelClosesWhenNoLongerAllowed()
    {
        var selector = Wheel();
        selector.SetOpenable(true);
        Push(Raw.LThumbstick);
        // Withdrawing permission closes an open wheel with no click needed, and a later click then
        // does not reopen it.
        selector.SetOpenable(false);
        Run(0.2f);
        Approx.Equal(Vector3.zero, selector.transform.Find("AmmoWheel").localPosition);
        Push(Raw.LThumbstick);
        Assert.Equal(0f, Alpha(selector, "Current"), 2);
    }
}
