/*
 * Builds the two battle scenes from code, by creating named GameObjects with components and
 * children and filling the public fields of the game's components with them. The build is layered:
 * Arena calls Battle, Battle calls Field, and each layer returns the objects the next one wires
 * together. Order matters in places: OVRHandData.centerEye is read only after BattleRig has built
 * the player, and Arena looks up the SimpleAI only after AI has created it. The layout mirrors
 * along z, with the blue side at negative z and the red side at positive z.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        // "The Arena": the player (blue, z < 0) against SimpleAI (red, z > 0). The difficulty buttons start the
        // countdown, the centre wall opens, both sides' element orbs spawn and the match runs until a core falls;
        // then the end screens and the button back to the main menu.
        static void Arena()
        {
            // Battle runs Field first, so the managers, ground, cores, player rig and the Game
            // Logic object already exist here. GameButtonLogic lands on that same Game Logic
            // object, next to ArenaLogic and WinLoseLogic.
            var (arena, end, eyes) = Battle();
            var buttons = arena.gameObject.Add<GameButtonLogic>();
            buttons.black_fade = Engine.Prefab("BlackFade");
            // The fade starts as a black Image with alpha 0, so it covers nothing until its alpha
            // is raised.
            buttons.black_fade.Add<Image>().color = new Color(0f, 0f, 0f, 0f);
            (buttons.leftCanvas, buttons.rightCanvas, buttons.ctrCanvas) = eyes;

            var menu = Make("AISelectionMenu").transform;
            // The menu sits at z -6.8, between the player rig at z -8.5 and the blue pedestals at
            // z -6.5.
            menu.position = new Vector3(0f, 0f, -6.8f);
            var levels = new[] { "EasyAIButton", "NormalAIButton", "HardAIButton" };
            for (int i = 0; i < levels.Length; i++)
            {
                // Copying i gives each lambda its own value. Capturing i itself would make every
                // button call OnPress(3), because the for loop's variable is shared and ends at 3.
                int press = i + 1;
                // The buttons land at local x -1, 0 and 1 and call OnPress with 1, 2 and 3 in the
                // order easy, normal, hard; 0 is left for the end-screen button.
                var level = ButtonUI(levels[i], menu, new Vector3(i - 1f, 1.3f, 0f), () => buttons.OnPress(press), true);
                Mesh("EnemyVari_04", level.headerPanel.transform);
            }
            // With no parent, the local position is the world position. That makes (0, 1.3, -6.8)
            // the same point as the normal button (menu at z -6.8 plus local y 1.3), so the end
            // button appears where the middle difficulty button stood.
            var back = ButtonUI("EndScreenButton", null, new Vector3(0f, 1.3f, -6.8f), () => buttons.OnPress(0), false);
            // WinLoseLogic receives the hidden back button through buttonUI.
            end.buttonUI = back.gameObject;

            // RedWallHealth already carries the WallHealthBarV2 that WallHealth added, so the AI
            // is handed the red side's read-out.
            AI(arena.RedWallHealth.GetComponent<WallHealthBarV2>());
            // FindObjectOfType finds the SimpleAI created just above, so this line has to stay
            // after AI(). The AI's head gets the opposite side to the player's head in Field.
            Head(Object.FindObjectOfType<SimpleAI>().transform, HeadshotModifier.Sides.Not_Mine);
        }

        // What every scene played in the arena has: the managers, the ground, both cores, the pedestals with their
        // elements, the player with the "2DSounds" and the flash-bang canvases at the eye, and the support spawner.
        static (ElementSpawner, GameObject, (GameObject, GameObject, GameObject), SupportSpawner) Field()
        {
            Resources.Register("Prefabs/SupportOrbTaken", Effect("SupportOrbTaken"));
            Managers();

            var ground = Make("Ground").Add<BoxCollider>();
            ground.tag = "Ground";
            ground.size = new Vector3(14f, 0.5f, 26f);
            // The box is 14 wide, 26 long and 0.5 thick. Centred at y -0.25, its top lies at y 0,
            // and it spans z -13 to 13, past both cores at ±11.6.
            ground.transform.position = new Vector3(0f, -0.25f, 0f);
            Core("PlayerCore", -11.6f);
            Core("EnemyCore", 11.6f);

            var spawner = Make("ElementManager").Add<ElementSpawner>();
            spawner.PlayerHolders = Holders("PlayerHolder", spawner.transform, -6.5f);
            // The player's five pedestals stand at z -6.5 and the enemy's at z 6.5, all as
            // children of the spawner.
            spawner.EnemyHolders = Holders("EnemyHolder", spawner.transform, 6.5f);
            spawner.Elements = new[] { Element("Fire", SpellInfo.SpellType.FIRE), Element("Ice", SpellInfo.SpellType.ICE),
                Element("Lightning", SpellInfo.SpellType.LIGHTNING) };

            var player = BattleRig(new Vector3(0f, 0f, -8.5f));
            // centerEye is read only after BattleRig has built the player; it anchors the sound
            // source, the flash-bang canvases and the head marker below.
            var eye = OVRHandData.centerEye;
            // With playOnAwake off, the 2D source stays silent until a clip is played on it.
            Make("2DSounds", eye, typeof(AudioSource)).GetComponent<AudioSource>().playOnAwake = false;
            var eyes = (Make("LeftEye Flashbang", eye), Make("RightEye Flashbang", eye), Make("CenterEye Flashbang", eye));
            Head(eye, HeadshotModifier.Sides.Mine);

            var support = Make("SupportManager").Add<SupportSpawner>();
            support.baseOrb = SupportOrb();
            support.icons = new Texture2D[5];
            // Five empty textures, named SupportIcon0 to SupportIcon4, fill the icon slots.
            for (int i = 0; i < 5; i++) support.icons[i] = new Texture2D { name = "SupportIcon" + i };
            support.yOffset = 3.5f;
            support.size = new Vector2(3f, 0.75f);
            // Spawns come every 5 to 10 seconds once the spawner runs. Battle switches it off
            // right after this returns.
            support.spawnTimeRange = new Vector2(5f, 10f);
            return (spawner, player, eyes, support);
        }

        // What both battle scenes ("The Arena", "Network 2") have: the two sides with their cores, pedestals and heal
        // zones, the player, the game logic with its end screens, the spells and the managers.
        static (ArenaLogic, WinLoseLogic, (GameObject, GameObject, GameObject)) Battle()
        {
            var (spawner, player, eyes, support) = Field();
            var eye = OVRHandData.centerEye;
            // The wrist read-out is found among the player's children and serves both as
            // ArenaLogic.Player and as BallManager.HealthDisplay.
            var wrist = player.GetComponentInChildren<HealthDisplayV2>();
            support.enabled = false;

            Mesh("CenterWall", null, new Vector3(0f, 3f, 0f));
            Make("CenterText", null, typeof(TextMesh)).transform.position = new Vector3(0f, 2.6f, -4f);

            var game = Make("Game Logic");
            var arena = game.Add<ArenaLogic>();
            // Both logic components share the one Game Logic object.
            var end = game.Add<WinLoseLogic>();

            arena.ArenaBox = Mesh("ArenaBox", null).GetComponent<MeshRenderer>();
            arena.RedTimer = Timer("RedTimer", new Vector3(2.5f, 4f, 11f));
            // The timers mirror each other: red at x 2.5, z 11 and blue at x -2.5, z -11.
            arena.BlueTimer = Timer("BlueTimer", new Vector3(-2.5f, 4f, -11f));
            arena.PlatformBlastParticle = Make("PlatformBlastParticle", null, typeof(ParticleSystem));
            // The read-outs stand at z ±11.3, just in front of the cores at ±11.6.
            arena.BlueWallHealth = WallHealth("BlueWallHealth", -11.3f);
            arena.RedWallHealth = WallHealth("RedWallHealth", 11.3f);
            arena.MinY = 0f;
            arena.Player = wrist;
            (arena.MonolithPlayerLeft, arena.MonolithPlayerRight, arena.MonolithPlayerScreen) = Monolith("MonolithPlayer", -10.5f);
            (arena.MonolithEnemyLeft, arena.MonolithEnemyRight, arena.MonolithEnemyScreen) = Monolith("MonolithEnemy", 10.5f);
            arena.elementSpawner = spawner;
            arena.RedLight = Lamp("RedLight", new Vector3(0f, 4f, 10f));
            arena.BlueLight = Lamp("BlueLight", new Vector3(0f, 4f, -10f));
            arena.RedScreen = Mesh("RedScreen", null, new Vector3(0f, 3f, 11.4f)).GetComponent<MeshRenderer>();
            arena.BlueScreen = Mesh("BlueScreen", null, new Vector3(0f, 3f, -11.4f)).GetComponent<MeshRenderer>();

            EndScreens(end, arena.RedLight, arena.BlueLight, arena.RedWallHealth, arena.BlueWallHealth, spawner, support, player);
            // EndScreens sets black_lambert from Blank(), so this renaming has to follow that
            // call.
            end.black_lambert.name = "black_lambert";
            end.redTimer = arena.RedTimer.gameObject;
            end.blueTimer = arena.BlueTimer.gameObject;

            var balls = Spells();
            balls.HealthDisplay = wrist;
            balls.GameLogic = arena;

            // The heal zones at z ±9 and the pushers at z ±10.6 lie between each side's pedestals
            // (±6.5) and its core (±11.6).
            Sanctuary("BlueSanctuary", SanctuaryEffect.Sides.Blue, -9f);
            Sanctuary("RedSanctuary", SanctuaryEffect.Sides.Red, 9f);
            Pusher("BluePusher", EffectPusher.Sides.Blue, -10.6f);
            Pusher("RedPusher", EffectPusher.Sides.Red, 10.6f);
            return (arena, end, eyes);
        }

        // The end of a match (WinLoseLogic): the lights over the result, the planes that close the lost half, the walls'
        // read-outs, the score screens that count up the score, the damage and the headshots.
        static void EndScreens(WinLoseLogic end, Light red, Light blue, GameObject redWall, GameObject blueWall,
            ElementSpawner spawner, SupportSpawner support, GameObject player)
        {
            end.winLight = LightPrefab("WinLight");
            end.loseLight = LightPrefab("LoseLight");
            end.bluePos = Make("BluePos");
            // BluePos and RedPos mark the points z -6 and z 6, one in each half.
            end.bluePos.transform.position = new Vector3(0f, 0f, -6f);
            end.redPos = Make("RedPos");
            end.redPos.transform.position = new Vector3(0f, 0f, 6f);
            end.enemyLight = red.gameObject;
            end.playerLight = blue.gameObject;
            // The two split planes are offset 0.01 to either side of z 0, so they never share a
            // depth at the centre line.
            end.splitPlane = Mesh("SplitPlane", null, new Vector3(0f, 3f, -0.01f));
            end.splitPlaneEnemy = Mesh("SplitPlaneEnemy", null, new Vector3(0f, 3f, 0.01f));
            end.walls = Mesh("Walls", null);
            end.black_lambert = Blank();
            end.redHealthDisplayer = redWall;
            end.blueHealthDisplayer = blueWall;
            end.winScoreScreen = ScoreScreen("WinScoreScreen", "WinText");
            end.loseScoreScreen = ScoreScreen("LoseScoreScreen", "LoseText");
            // For "Win" the names become WinDpmScreen, WinDmgScreen, WinDmgTakenScreen and
            // WinHeadShotScreen. The damage-taken and headshot screens get a third ring,
            // MiddleRing.
            foreach (var side in new[] { "Win", "Lose" })
            {
                var dpm = Screen(side + "DpmScreen", "OuterRing", "InnerRing", "dpmText", "dpmValueText");
                var damage = Screen(side + "DmgScreen", "OuterRing", "InnerRing", "DamageText", "DamageValueText");
                var taken = Screen(side + "DmgTakenScreen", "OuterRing", "MiddleRing", "InnerRing", "DamageText", "DamageValueText");
                var headshots = Screen(side + "HeadShotScreen", "OuterRing", "MiddleRing", "InnerRing", "HeadShotText", "HeadShotValueText");
                // The tuple assignment fills the four win fields or the four lose fields in one
                // step, in the same order the screens were built.
                if (side == "Win") (end.winDpmScreen, end.winDmgScreen, end.winDmgTakenScreen, end.winHeadShotScreen) = (dpm, damage, taken, headshots);
                else (end.loseDpmScreen, end.loseDmgScreen, end.loseDmgTakenScreen, end.loseHeadShotScreen) = (dpm, damage, taken, headshots);
            }
            end.elementSpawner = spawner;
            end.supportSpawner = support;
            // Both parts are looked up among the player rig's children, so the rig must contain a
            // GestureShield2 and a SupportDisplay.
            end.gestureShield = player.GetComponentInChildren<GestureShield2>();
            end.supportDisplay = player.GetComponentInChildren<SupportDisplay>();
            // The list starts empty.
            end.ObjectsToShrinkToZero = new List<GameObject>();
        }

        // The managers every battle scene has, each with blank clips for its sounds.
        static void Managers()
        {
            Silent(Make("SFXManager").Add<SFXManager>());
            var bgm = Make("BGMManager", null, typeof(AudioSource)).Add<BGMManager>();
            // The music source loops, and its blank clips last 60 seconds instead of the default
            // 0.5.
            bgm.GetComponent<AudioSource>().loop = true;
            Silent(bgm, 60f);
            Silent(Make("RFXManager").Add<RFXManager>());
            Make("StatsManager").Add<StatsManager>();
            var numbers = Make("DamageSpawner").Add<DamageSpawner>();
            numbers.damageObject = Engine.Prefab("DamageNumber");
            // Each damage number is a prefab carrying a TextMesh and a Rigidbody.
            numbers.damageObject.Add<TextMesh>();
            numbers.damageObject.Add<Rigidbody>();
        }

        // Gives every clip field of a component a blank clip named after it, and every clip list six of them.
        static void Silent(Component component, float seconds = 0.5f)
        {
            // Only public instance fields whose type is exactly AudioClip or List<AudioClip> are
            // filled; arrays, other types and non-public fields keep their values. For example, a
            // field named hit gets a clip "hit", and a list named steps gets six clips, "steps0"
            // to "steps5".
            foreach (var f in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (f.FieldType == typeof(AudioClip)) f.SetValue(component, Silence(f.Name, seconds));
                else if (f.FieldType == typeof(List<AudioClip>))
                {
                    var clips = new List<AudioClip>();
                    for (int i = 0; i < 6; i++) clips.Add(Silence(f.Name + i, seconds));
                    f.SetValue(component, clips);
                }
        }

        // A core: the wall behind a side that the other side's spells damage, on its own layer.
        static void Core(string name, float z)
        {
            var core = Make(name).Add<BoxCollider>();
            core.tag = name;
            // NameToLayer returns -1 for an unknown name, so "PlayerCore" and "EnemyCore" must
            // exist as layers. The same name is also the core's tag.
            core.gameObject.layer = LayerMask.NameToLayer(name);
            core.size = new Vector3(6f, 4f, 0.4f);
            // The box is 6 wide, 4 high and 0.4 deep; centred at y 2, it stands from the ground at
            // y 0 to y 4.
            core.transform.position = new Vector3(0f, 2f, z);
        }

        // Five pedestals across a side: child 0 the particles, child 1 the lit top.
        static Transform[] Holders(string name, Transform parent, float z)
        {
            var holders = new Transform[5];
            for (int i = 0; i < 5; i++)
            {
                holders[i] = Make(name + i, parent).transform;
                // x = -1.8 + 0.9 i puts the pedestals at -1.8, -0.9, 0, 0.9 and 1.8, centred
                // across the side, at height 1.
                holders[i].position = new Vector3(-1.8f + 0.9f * i, 1f, z);
                // Creation order sets the child indexes, so swapping these two lines swaps
                // children 0 and 1.
                Make("Particles", holders[i], typeof(ParticleSystem));
                Mesh("Top", holders[i]);
            }
            return holders;
        }

        // A difficulty or end-screen panel (GameButtonUI) with its VR button; a hidden one waits for FadeIn.
        static GameButtonUI ButtonUI(string name, Transform parent, Vector3 position, System.Action press, bool shown)
        {
            var ui = Make(name, parent).Add<GameButtonUI>();
            ui.transform.localPosition = position;
            ui.plane = Mesh("Plane", ui.transform);
            ui.plane.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            ui.planeBorder = Mesh("PlaneBorder", ui.plane.transform);
            ui.leftBorder = Mesh("LeftBorder", ui.transform, new Vector3(-0.4f, 0f, 0f));
            ui.rightBorder = Mesh("RightBorder", ui.transform, new Vector3(0.4f, 0f, 0f));
            ui.buttonBorder = Mesh("ButtonBorder", ui.transform);
            ui.wing = Mesh("Wing", ui.transform);
            ui.topBottomBorder = Mesh("TopBottomBorder", ui.transform);
            ui.headerPanel = Make("HeaderPanel", ui.transform);
            ui.headerPanel.transform.localPosition = new Vector3(0f, 0.4f, 0f);
            ui.Button_Pos = Make("Button_Pos", ui.transform);
            ui.Button_Pos.transform.localPosition = new Vector3(0f, 0f, -0.05f);
            // The Button sits 0.05 in front of the panel, at Button_Pos's local position, and
            // takes the plane's -90° tilt.
            ui.Button = Mesh("Button", ui.transform, ui.Button_Pos.transform.localPosition);
            ui.Button.transform.localRotation = ui.plane.transform.localRotation;
            ui.Button.layer = LayerMask.NameToLayer("Buttons");
            var button = ui.Button.Add<VRButton>();
            // This relies on a Rigidbody and a BoxCollider already being on the Button by this
            // point. Kinematic keeps physics from moving it, and the box is 0.2 × 0.05 × 0.2.
            ui.Button.GetComponent<Rigidbody>().isKinematic = true;
            ui.Button.GetComponent<BoxCollider>().size = new Vector3(0.2f, 0.05f, 0.2f);
            button.maxCompression = 0.02f;
            button.effect = Effect("ButtonPressEffect");
            // Both events are created fresh, so neither is null. onPress carries the given action,
            // which is what Program.Press invokes.
            button.onPress = new UnityEvent();
            button.onPress.AddListener(press);
            button.onChange = new UnityEvent();
            // A shown panel is returned as built; the steps below set the hidden start state.
            if (shown) return ui;
            ui.enabled = false;
            // With the Button inactive, isActiveAndEnabled is false, so Program.Press refuses it;
            // GameObject.Find also skips inactive objects.
            ui.Button.SetActive(false);
            foreach (var panel in new[] { ui.plane, ui.planeBorder })
            {
                // A dissolve and glow of 1 give the panel's fully dissolved start.
                panel.GetComponent<MeshRenderer>().material.SetFloat("_DissolveAmount", 1f);
                panel.GetComponent<MeshRenderer>().material.SetFloat("_GlowSize", 1f);
            }
            foreach (var part in new[] { ui.leftBorder, ui.rightBorder, ui.buttonBorder, ui.wing, ui.topBottomBorder, ui.Button })
                part.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0f);
            // The header starts flattened to zero height.
            ui.headerPanel.transform.localScale = new Vector3(1f, 0f, 1f);
            return ui;
        }

        // A match timer (TimerV1): child 0 the border, the text, the header.
        static TimerV1 Timer(string name, Vector3 position)
        {
            var timer = Make(name).Add<TimerV1>();
            timer.transform.position = position;
            Mesh("Border", timer.transform);
            Make("Text", timer.transform, typeof(TextMesh));
            // Creation order makes Border child 0, then Text, then Header, whose text is fixed to
            // "TIME".
            Make("Header", timer.transform, typeof(TextMesh)).GetComponent<TextMesh>().text = "TIME";
            return timer;
        }

        // A side's wall health read-out (WallHealthBarV2): 40 markings with the points, the rings, the side walls.
        static GameObject WallHealth(string name, float z)
        {
            var wall = Make(name);
            wall.transform.position = new Vector3(0f, 3f, z);
            var markings = Make("Markings", wall.transform).transform;
            // Counting from 1 names the markings "1" to "40".
            for (int i = 1; i <= 40; i++) Mesh(i.ToString(), markings);
            // The points text starts at "100".
            Mesh("PointNumber", markings).Add<TextMesh>().text = "100";
            Mesh("PointText", markings).Add<TextMesh>().text = "POINTS";
            var rings = Make("Rings", wall.transform).transform;
            Mesh("Ring1", Make("Inner", rings).transform);
            var outer = Make("Outer", rings).transform;
            Mesh("Ring2", outer);
            Mesh("Ring3", outer);
            Mesh("LeftWall", wall.transform, new Vector3(-4f, 0f, 0f));
            // The side walls stand 4 to either side of the read-out's centre.
            Mesh("RightWall", wall.transform, new Vector3(4f, 0f, 0f));
            wall.Add<WallHealthBarV2>();
            return wall;
        }

        // The doors in front of a core: two halves that slide open and the screen between them.
        static (Transform, Transform, Transform) Monolith(string name, float z) => (
            Mesh(name + "Left", null, new Vector3(-0.75f, 1.5f, z)).transform,
            Mesh(name + "Right", null, new Vector3(0.75f, 1.5f, z)).transform,
            Mesh(name + "Screen", null, new Vector3(0f, 1.5f, z)).transform);

        static Light Lamp(string name, Vector3 position)
        {
            var lamp = Make(name).Add<Light>();
            lamp.transform.position = position;
            return lamp;
        }

        // A heal zone in front of a core (SanctuaryEffect): its particles, child 0 more particles, child 1 the ring.
        static void Sanctuary(string name, SanctuaryEffect.Sides side, float z)
        {
            var zone = Make(name, null, typeof(ParticleSystem)).Add<SanctuaryEffect>();
            // The zone's particles wait for an explicit Play instead of starting when created.
            zone.GetComponent<ParticleSystem>().playOnAwake = false;
            zone.side = side;
            zone.sanctuaryExplosion = Effect("SanctuaryExplosion");
            zone.transform.position = new Vector3(0f, 0f, z);
            var area = zone.gameObject.Add<BoxCollider>();
            area.size = new Vector3(4f, 0.5f, 3f);
            area.center = new Vector3(0f, 0.25f, 0f);
            // The 4 × 0.5 × 3 trigger is centred 0.25 up, so it covers y 0 to 0.5 and z ±1.5
            // around the zone. For blue at -9, that is z -10.5 to -7.5.
            area.isTrigger = true;
            Make("Particles", zone.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>().playOnAwake = false;
            // The ring starts at alpha 0.
            Mesh("Ring", zone.transform).GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0f);
        }

        // The field in front of a core that pushes ice walls and lingering effects away from it (EffectPusher).
        static void Pusher(string name, EffectPusher.Sides side, float z)
        {
            var pusher = Make(name).Add<EffectPusher>();
            pusher.Side = side;
            pusher.PushEffect = Effect("PushEffect");
            pusher.transform.position = new Vector3(0f, 2f, z);
            var field = pusher.gameObject.Add<BoxCollider>();
            field.size = new Vector3(8f, 4f, 2f);
            field.isTrigger = true;
            // The 8 × 4 × 2 trigger centred at y 2 covers y 0 to 4 and z ±1 around the pusher.
            // Unity reports trigger contacts only when one object of the pair has a Rigidbody;
            // kinematic keeps this one from falling or being pushed.
            pusher.gameObject.Add<Rigidbody>().isKinematic = true;
        }

        // The AI opponent (SimpleAI) on the red side, facing the player: its body with the Animator whose states pick
        // two elements and throw the spell they make, its two hands beside the body, the shield it raises.
        static void AI(WallHealthBarV2 redWall)
        {
            var root = Make("AI").transform;
            root.position = new Vector3(0f, 0f, 9.5f);
            var body = Make("SimpleAI", root, typeof(Animator));
            // The body ends up at world (0, 2, 9.5).
            body.transform.localPosition = new Vector3(0f, 2f, 0f);
            var ai = body.Add<SimpleAI>();
            // The AI faces the player toward -z, so its left hand is at world +x and its right at
            // -x. Both hands are 0.3 toward the player, at y 2.2.
            ai.leftHand = Mesh("LeftHand", root, new Vector3(0.6f, 2.2f, -0.3f));
            ai.rightHand = Mesh("RightHand", root, new Vector3(-0.6f, 2.2f, -0.3f));
            ai.RedWallHealth = redWall;
            ai.AIShieldPrefab = Shield("AIShield", "EnemyShield");
            // The AIShield component is added to the prefab that Shield returns, so every shield
            // spawned from it carries one.
            var shield = ai.AIShieldPrefab.Add<AIShield>();
            shield.ShieldStatusPrefab = ShieldStatus("AIShieldStatus");
            shield.RedActivatedColor = new Color(1f, 0.3f, 0.3f);

            // The cycle SimpleAI starts by clearing ShotSpells: pick one element, the other, throw both spells.
            var animator = body.GetComponent<Animator>();
            animator.AddParameter("PickingElement", AnimatorControllerParameterType.Bool);
            animator.AddParameter("ElementCount", AnimatorControllerParameterType.Int);
            // The 1f makes ShotSpells start true, so Idle never leaves for PickElement1 by itself.
            animator.AddParameter("ShotSpells", AnimatorControllerParameterType.Bool, 1f);
            var idle = animator.AddState("Idle");
            var pick1 = animator.AddState("PickElement1", 1f, ScriptableObject.CreateInstance<SimpleAIPickElement>());
            var pick2 = animator.AddState("PickElement2", 1f, ScriptableObject.CreateInstance<SimpleAIPickElement>());
            var shoot = animator.AddState("ShootSpell", 1f, ScriptableObject.CreateInstance<SimpleAIShootSpell>());
            // The same conditions guard both entries into PickElement1. After ShootSpell, the
            // cycle reruns only once ElementCount is back to 0 and ShotSpells is false again.
            var start = new[] { AnimatorCondition.Equal("ElementCount", 0), AnimatorCondition.IfNot("ShotSpells") };
            animator.AddTransition(idle, pick1, start);
            // Each pick advances only when it is no longer picking. For example, once the first
            // pick leaves ElementCount at 1 with PickingElement false, PickElement2 begins, and at
            // 2 ShootSpell follows.
            animator.AddTransition(pick1, pick2, AnimatorCondition.Equal("ElementCount", 1), AnimatorCondition.IfNot("PickingElement"));
            animator.AddTransition(pick2, shoot, AnimatorCondition.Equal("ElementCount", 2), AnimatorCondition.IfNot("PickingElement"));
            animator.AddTransition(shoot, pick1, start);
        }
    }
}
