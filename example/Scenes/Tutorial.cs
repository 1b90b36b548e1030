using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        // The robot's steps in their order: each a state whose StateMachineBehaviour fires its trigger when the player
        // has done what it asks, which moves the robot on to the next; the last one (the practice bout) has none.
        static readonly (string state, System.Func<StateMachineBehaviour> step, string done)[] TutSteps = {
            ("Start", ScriptableObject.CreateInstance<TutAIStart>, "StartDone"),
            ("PostStart", ScriptableObject.CreateInstance<TutAIPostStart>, "PickupDone"),
            ("ShowDescription", ScriptableObject.CreateInstance<TutAIShowDescription>, "ChangeHandDone"),
            ("Discard", ScriptableObject.CreateInstance<TutAIDiscard>, "DiscardDone"),
            ("Merge", ScriptableObject.CreateInstance<TutAIMerge>, "MergeDone"),
            ("TeachObjective", ScriptableObject.CreateInstance<TutAITeachObjective>, "ObjectiveDone"),
            ("PracticePlay", ScriptableObject.CreateInstance<TutAIPracticePlay>, null) };

        // "TutorialV2": the arena with the robot guide (TutorialAI). Its Animator runs the lessons: look at the robot to
        // wake it, pick a fire orb, turn it to read it, pass it, discard it, merge two and throw at the targets, then at
        // the red core; learn the goal and the wrist health; then a practice bout against the AI with the support-orb and
        // shield lessons, until a core falls and the end screen offers the way back to the main menu.
        static void RobotTutorial()
        {
            // The support spawner is left enabled so that its start readies the support orbs; TutorialV2 turns it off
            // until the support lesson.
            var (spawner, player, eyes, support) = Field();
            // The player's two hand scripts, passed to the tap instruction and used as parents of
            // the controller lights.
            var left = player.GetComponentInChildren<L_HandMovementV2>();
            var right = player.GetComponentInChildren<R_HandMovementV2>();
            var eye = OVRHandData.centerEye;

            var tutorial = Make("TutorialV2").Add<TutorialV2>();
            Make("Game Logic"); // found by the scripts shared with the arena (HeadshotModifier), without its ArenaLogic
            // The end screen and its buttons sit on the TutorialV2 object itself.
            var end = tutorial.gameObject.Add<WinLoseLogic>();
            var buttons = tutorial.gameObject.Add<GameButtonLogic>();
            buttons.black_fade = Engine.Prefab("BlackFade");
            // Black at alpha 0, so the fade starts fully clear.
            buttons.black_fade.Add<Image>().color = new Color(0f, 0f, 0f, 0f);
            (buttons.leftCanvas, buttons.rightCanvas, buttons.ctrCanvas) = eyes;
            // The way back to the main menu on the end screen; it calls the buttons' action 0.
            var back = ButtonUI("EndScreenButton", null, new Vector3(0f, 1.3f, -6.8f), () => buttons.OnPress(0), false);

            tutorial.elementSpawner = spawner;
            tutorial.SupportManager = support;
            // The red light and monoliths are on +z, the enemy half; the blue ones mirror them on
            // -z.
            tutorial.RedLight = Lamp("RedLight", new Vector3(0f, 4f, 10f));
            tutorial.RedLight.color = new Color(1f, 0.2f, 0.2f);
            var blueLight = Lamp("BlueLight", new Vector3(0f, 4f, -10f));
            var (redLeft, redRight, redScreen) = Monolith("MonolithEnemy", 10.5f);
            var (blueLeft, blueRight, blueScreen) = Monolith("MonolithPlayer", -10.5f);
            tutorial.RedLeftMonolith = redLeft.GetComponent<MeshRenderer>();
            tutorial.RedRightMonolith = redRight.GetComponent<MeshRenderer>();
            // Renderer.material gives each renderer its own material copy, so only these two doors
            // take the red emission.
            foreach (var door in new[] { tutorial.RedLeftMonolith, tutorial.RedRightMonolith })
                door.material.SetColor("_EmissionColor", new Color(1f, 0.2f, 0.2f));
            tutorial.RedScreen = redScreen.GetComponent<MeshRenderer>();
            tutorial.BlueLeftMonolith = blueLeft.GetComponent<MeshRenderer>();
            tutorial.BlueRightMonolith = blueRight.GetComponent<MeshRenderer>();
            tutorial.BlueScreen = blueScreen.GetComponent<MeshRenderer>();
            tutorial.ArenaBox = Mesh("ArenaBox", null).GetComponent<MeshRenderer>();
            tutorial.BlueCoreParticle1 = Make("BlueCoreParticle1", null, typeof(ParticleSystem));
            tutorial.BlueCoreParticle1.transform.position = new Vector3(-1f, 2f, -11f);
            tutorial.BlueCoreParticle2 = Make("BlueCoreParticle2", null, typeof(ParticleSystem));
            tutorial.BlueCoreParticle2.transform.position = new Vector3(1f, 2f, -11f);
            // The black walls that hide the red half (moved back along z as more of it is shown).
            tutorial.BlackScreens = Mesh("BlackScreens", null);
            // The walls' read-outs and the wrist display, hidden until the steps show them.
            tutorial.RedWallHealth = WallHealth("RedWallHealth", 11.3f);
            tutorial.BlueWallHealth = WallHealth("BlueWallHealth", -11.3f);
            tutorial.BlueWallHealth.SetActive(false);
            tutorial.HandHealthDisplay = player.GetComponentInChildren<HealthDisplayV2>();
            tutorial.HandHealthDisplay.gameObject.SetActive(false);
            // The fields stand at ±10.8, between the monoliths (±10.5) and the wall read-outs
            // (±11.3).
            tutorial.BlueField = TutField("BlueField", -10.8f);
            tutorial.RedField = TutField("RedField", 10.8f);
            // Parented to the hand objects, so the lights move with the controllers.
            tutorial.LeftControllerLight = Make("ControllerLight", left.transform).Add<Light>();
            tutorial.RightControllerLight = Make("ControllerLight", right.transform).Add<Light>();
            tutorial.TutorialTargetLeft = TutTarget("TutorialTargetLeft", new Vector3(-1.5f, 2.9f, -2f));
            tutorial.TutorialTargetRight = TutTarget("TutorialTargetRight", new Vector3(1.5f, 2.9f, -2f));
            tutorial.TapInstruction = TutTapInstruction(left, right);
            tutorial.DiscardInstruction = TutDiscardInstruction();

            // Must run before the split plane is read from end just below.
            EndScreens(end, tutorial.RedLight, blueLight, tutorial.RedWallHealth, tutorial.BlueWallHealth, spawner, support, player);
            end.buttonUI = back.gameObject;
            tutorial.SplitPlane = end.splitPlane.GetComponent<MeshRenderer>();
            tutorial.SplitPlane.enabled = false;

            // The spell manager is wired to the same wrist display the tutorial shows, and to the
            // tutorial itself.
            var balls = Spells();
            balls.HealthDisplay = tutorial.HandHealthDisplay;
            balls.TutorialMgr = tutorial;

            // Each side gets its sanctuary at ±9 and its pusher at ±10.6.
            Sanctuary("BlueSanctuary", SanctuaryEffect.Sides.Blue, -9f);
            Sanctuary("RedSanctuary", SanctuaryEffect.Sides.Red, 9f);
            Pusher("BluePusher", EffectPusher.Sides.Blue, -10.6f);
            Pusher("RedPusher", EffectPusher.Sides.Red, 10.6f);

            // AI runs first: the SimpleAI looked up next must exist by then, or reading its shield
            // prefab below throws a NullReferenceException.
            AI(tutorial.RedWallHealth.GetComponent<WallHealthBarV2>());
            tutorial.actualAI = Object.FindObjectOfType<SimpleAI>();
            // The robot forms the same shield prefab as the AI it teaches against.
            tutorial.TutAI = TutRobot(tutorial.actualAI.AIShieldPrefab);
        }

        // The robot guide, above the middle of the blue half: its body ("Player") with the head (its glow and light) and
        // the two hands with the fire orbs of its discard demonstration, the templates of its speech (a box with two
        // lines, a text), the shields it forms in the shield lesson, and its Animator with one state per step.
        static TutorialAI TutRobot(GameObject shieldPrefab)
        {
            var robot = Make("TutorialAI", null, typeof(Animator)).Add<TutorialAI>();
            robot.transform.position = new Vector3(0f, 3f, -4.15f);
            var body = Make("Player", robot.transform).transform;
            var head = Make("Enemy_01", body).transform;
            Mesh("Enemy_01", head);
            Make("Point Light", head, typeof(Light)).GetComponent<Light>().range = 3f;
            Head(head, HeadshotModifier.Sides.Not_Mine);
            // The hands mirror each other at x ±0.6, set 0.55 back from the body.
            foreach (var (side, x) in new[] { ("Left", 0.6f), ("Right", -0.6f) })
            {
                var hand = Make(side, body).transform;
                hand.localPosition = new Vector3(x, 0f, -0.55f);
                // The fire orbs start at zero scale, invisible until the discard demonstration
                // grows them.
                Mesh("FireOrb", Mesh("EnemyVari_04_Hand", hand).transform).transform.localScale = Vector3.zero;
            }
            Make("Text", robot.transform, typeof(TextMesh));
            var box = Mesh("Box", robot.transform).transform;
            Make("Left", box, typeof(LineRenderer));
            Make("Right", box, typeof(LineRenderer));

            robot.AIShieldPrefab = shieldPrefab;
            robot.AIShieldReadyPrefab = Engine.Prefab("AIShieldReady");
            Mesh("Glow", robot.AIShieldReadyPrefab.transform);
            Mesh("Ring", robot.AIShieldReadyPrefab.transform);

            var animator = robot.GetComponent<Animator>();
            AnimatorState previous = null;
            string trigger = null;
            // Chains the states in TutSteps order, each transition taking the previous step's
            // trigger: Start --StartDone--> PostStart --PickupDone--> ShowDescription, and so on
            // up to TeachObjective --ObjectiveDone--> PracticePlay.
            foreach (var (name, step, done) in TutSteps)
            {
                // step() makes a new behaviour instance for each state.
                var state = animator.AddState(name, 1f, step());
                if (previous != null) animator.AddTransition(previous, state, AnimatorCondition.If(trigger));
                // Only states with a done trigger get a parameter, so PracticePlay adds none and
                // leads nowhere.
                if (done != null) animator.AddParameter(done, AnimatorControllerParameterType.Trigger);
                (previous, trigger) = (state, done);
            }
            return robot;
        }

        // The tap instruction (TutPickupInstruction), hidden until a step shows it by the robot: a controller whose light
        // pulses, the line from it to the marks over the player's controllers, its text.
        static GameObject TutTapInstruction(L_HandMovementV2 left, R_HandMovementV2 right)
        {
            var tap = Make("TapInstruction").Add<TutPickupInstruction>();
            tap.transform.position = new Vector3(1.1f, 2.3f, -4.4f);
            var controller = Mesh("Controller", tap.transform);
            Make("Point Light", controller.transform, typeof(Light));
            Make("Connector", controller.transform, typeof(LineRenderer));
            Make("Text", tap.transform, typeof(TextMesh)).GetComponent<TextMesh>().text = "Tap the trigger!";
            tap.LeftHand = left;
            tap.RightHand = right;
            tap.LeftTargetPos = TutButtonMark("LeftTargetPos", left.transform);
            tap.RightTargetPos = TutButtonMark("RightTargetPos", right.transform);
            // Hidden until a step shows it; its marks and line are already set up.
            tap.gameObject.SetActive(false);
            return tap.gameObject;
        }

        // A mark over a controller's trigger, shown (and turned to the player) while the line points at it.
        static GameObject TutButtonMark(string name, Transform hand)
        {
            // 0.05 above and ahead of the controller's origin, so it follows the hand.
            var mark = Mesh(name, hand, new Vector3(0f, 0.05f, 0.05f));
            // Both stay off until the line from the tap instruction points at this mark.
            mark.GetComponent<MeshRenderer>().enabled = false;
            mark.Add<TutLookAtPlayer>().enabled = false;
            return mark;
        }

        // The discard instruction (TutDiscardInst), hidden until the discard step: its text, typed in, and the power bar
        // that shows how hard the hand holding the orb shakes downwards.
        static GameObject TutDiscardInstruction()
        {
            var discard = Make("DiscardInstruction").Add<TutDiscardInst>();
            discard.transform.position = new Vector3(0.7f, 1.9f, -7.2f);
            Make("Text", discard.transform, typeof(TextMesh)).GetComponent<TextMesh>().text = "Shake it down hard!";
            var bar = Make("PowerBar", discard.transform).transform;
            // Ten segments 0.05 apart: x runs from 0 to 0.45 along the bar, 0.1 below its origin.
            for (int i = 0; i < 10; i++) Mesh("Bar" + i, bar, new Vector3(0.05f * i, -0.1f, 0f));
            discard.gameObject.SetActive(false);
            return discard.gameObject;
        }

        // A target (InfinityTarget) to throw at: its own mesh, child 0 the ring that spins the other way, a trigger
        // sphere that a thrown spell passes through. It hides itself until a step shows it.
        static GameObject TutTarget(string name, Vector3 position)
        {
            var target = Mesh(name, null, position);
            // The ring is 0.4 of the target's size, so it sits inside it.
            Mesh("Ring", target.transform).transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            var area = target.Add<SphereCollider>();
            area.radius = 0.3f;
            // A trigger, so a thrown spell passes through it instead of bouncing off.
            area.isTrigger = true;
            target.Add<InfinityTarget>();
            return target;
        }

        // The flash in front of a core when it is hit (DamageFieldEffect): child 0 the wall, child 1 the text.
        static DamageFieldEffect TutField(string name, float z)
        {
            var field = Make(name).Add<DamageFieldEffect>();
            field.transform.position = new Vector3(0f, 0f, z);
            var wall = Make("Wall", field.transform).transform;
            Mesh("LeftWall", wall);
            Mesh("RightWall", wall);
            Mesh("Warning", Make("Text", field.transform).transform);
            return field;
        }
    }
}
