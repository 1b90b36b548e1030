/*
 * Builds the main menu scene from code, in the order its parts refer to each other. First come the
 * audio, stats and ball managers, with their clip fields filled by Silence. Next the three test
 * spells, shared by BallManager and both hands, then the player rig with two linked menu hands.
 * After that, MenuLogic is handed the confirmation ring, its text and the head; then come the
 * pickable orbs and registered prefabs, the monolith, and the panels. The helpers put objects on
 * the layer constants, so the hands' casts (BlueOrbs, MenuPanels) and the finger triggers
 * (Buttons) find them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        // Layers the menu's scripts name or its casts and overlaps test: the menu orbs at rest (and test throws), the
        // held orb, the panels the hands point at, and the sliders with the fingers that touch them.
        const int BlueOrbs = 8, MergableElementOrbs = 10, MenuPanels = 12, Buttons = 13;

        // The main menu: orbs to pick (Play, Tutorial, Exit; Play brings the AI and VS orbs) and confirm in the ring with a
        // roll of the wrist, the monolith that opens onto the chosen scene, and the stats, help, credits and settings panels.
        static void MainMenu()
        {
            // The managers first: MenuLogic's Start plays the ambient music through BGMManager.
            var bgm = Make("BGMManager", null, typeof(AudioSource)).Add<BGMManager>();
            bgm.AmbientBGM = Silence("Ambient", 60f);
            // The source loops, so the ambient clip repeats for as long as it plays.
            bgm.GetComponent<AudioSource>().loop = true;
            var sfx = Make("SFXManager").Add<SFXManager>();
            sfx.HoverSFXList = new List<AudioClip> { Silence("Hover") };
            sfx.GrabSFXList = new List<AudioClip> { Silence("Grab") };
            sfx.ShieldActivatedSFXList = new List<AudioClip> { Silence("Orbs appear") };
            sfx.CombineEffectsSFXList = new List<AudioClip>();
            // Adds one clip per CombineEffect name, in the order of the enum's values, so a member
            // added to the enum gets a clip here with no other change.
            foreach (var effect in System.Enum.GetNames(typeof(SFXManager.CombineEffect))) sfx.CombineEffectsSFXList.Add(Silence(effect));
            var rfx = Make("RFXManager").Add<RFXManager>();
            rfx.HoverBallRumble = Silence("Hover rumble");
            rfx.GrabBallRumble = Silence("Grab rumble");
            rfx.FlickReturnBallRumble = Silence("Flick rumble");
            var menuSfx = Make("MenuSFXManager").Add<MenuSFXManager>();
            menuSfx.lockSound = Silence("Lock");
            menuSfx.sliderBeep = Silence("Beep");
            var sounds = Make("MenuSounds").Add<MenuSounds>();
            sounds.MonolithMoveOut = Silence("Monolith out");
            sounds.MonolithMoveTowards = Silence("Monolith towards");
            sounds.OrbEnteredCircle = Silence("Orb entered");
            sounds.MenuConfirmation = Silence("Confirmation");
            sounds.OrbsShrink = Silence("Orbs shrink");
            Make("StatsManager").Add<StatsManager>();

            // The spells the settings' test throw puts in a hand, and what they do when they hit something.
            var fireball = Spell("Fireball", SpellInfo.SpellType.FIRE_BALL);
            var frostbite = Spell("Frostbite", SpellInfo.SpellType.FROSTBITE);
            var overload = Spell("Overload", SpellInfo.SpellType.OVERLOAD);
            var balls = Make("BallManager").Add<BallManager>();
            balls.Fireball = fireball;
            balls.Frostbite = frostbite;
            balls.Overload = overload;
            balls.FireballExplode = Engine.Prefab("FireballExplode");
            balls.FrostbiteExplode = Engine.Prefab("FrostbiteExplode");
            balls.FrostbiteEffect = Engine.Prefab("FrostbiteEffect");
            balls.OverloadExplode = Engine.Prefab("OverloadExplode");

            // Transform.Find returns null when the path does not exist under the rig, and the next
            // lines would then throw on it.
            var space = PlayerRig(Vector3.zero).transform.Find("OVRCameraRig/TrackingSpace");
            var head = space.Find("CenterEyeAnchor");
            // Faded keeps black but sets alpha to 0, so the fade child of the head is fully
            // transparent at the start.
            Make("EyeFade", head, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = Faded(Color.black);
            var spells = new[] { fireball, frostbite, overload };
            var left = MenuHand(space.Find("LeftHandAnchor"), true, head, spells);
            var right = MenuHand(space.Find("RightHandAnchor"), false, head, spells);
            // Each hand gets the other's transform, so both MenuHand calls must have run before
            // these two lines.
            left.GetComponent<MenuHandBehavior>().otherHand = right.transform;
            right.GetComponent<MenuHandBehavior>().otherHand = left.transform;

            // The ring an orb is confirmed in, its text and the arrow pointing at it.
            var ring = Make("ConfirmRing", null, typeof(MeshRenderer));
            ring.transform.position = new Vector3(0f, 1.6f, 1.5f);
            // At zero scale the ring, and every child under it (the locks and the join line),
            // draws at no size until something scales the ring up.
            ring.transform.localScale = Vector3.zero;
            ring.GetComponent<MeshRenderer>().material = Faded(Color.white);
            Make("Quad", ring.transform, typeof(MeshRenderer)).transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            var locks = Make("Locks", ring.transform).transform;
            // The four locks sit half a unit up, down, left and right of the ring's centre in its
            // local space.
            Lock("Lock1", locks, new Vector3(0f, 0.5f, 0f));
            Lock("Lock2", locks, new Vector3(0f, -0.5f, 0f));
            Lock("Lock3", locks, new Vector3(-0.5f, 0f, 0f));
            Lock("Lock4", locks, new Vector3(0.5f, 0f, 0f));
            // Two positions give the line a single segment.
            Make("JoinLine", ring.transform).Add<LineRenderer>().positionCount = 2;
            var cfmText = Make("CfmText", null, typeof(MeshRenderer)).Add<TextMesh>();
            var cfmShadow = Make("CfmTextShadow").Add<TextMesh>();
            cfmText.color = Color.clear;
            // Both texts start with alpha 0; the shadow keeps its grey so it only needs its alpha
            // raised to show.
            cfmShadow.color = new Color(0.25f, 0.25f, 0.25f, 0f);
            // The chained assignment places the text and its shadow at the same point.
            cfmText.transform.position = cfmShadow.transform.position = new Vector3(0.2f, 1.5f, 1.5f);
            Make("DirectedArrow", null, typeof(MeshRenderer)).GetComponent<MeshRenderer>().enabled = false;

            var logic = Make("MenuLogic").Add<MenuLogic>();
            logic.confirmRing = ring.transform;
            logic.confirmText = cfmText.transform;
            logic.confirmTextShadow = cfmShadow.transform;
            logic.playerHead = head;
            logic.gameObject.Add<MenuCheat>();

            // The orbs to pick, and those Play brings.
            MenuOrb(Make("PlaySphere"), 1, new Vector3(0.185f, 2.5f, 2.5f), 0.75f);
            MenuOrb(Make("TutorialSphere"), 4, new Vector3(-1f, 2.2f, 2.3f), 0.5f);
            MenuOrb(Make("ExitSphere"), 0, new Vector3(1.35f, 2.2f, 2.3f), 0.5f);
            // AI and VS orbs are built at the origin with scale 0 and registered under these
            // paths, to be loaded from them later instead of sitting in the scene.
            Resources.Register("Prefabs/Menu/AISphere", MenuOrb(Engine.Prefab("AISphere"), 3, Vector3.zero, 0f));
            Resources.Register("Prefabs/Menu/VSSphere", MenuOrb(Engine.Prefab("VSSphere"), 2, Vector3.zero, 0f));
            var orbRing = Engine.Prefab("OrbRing");
            Make("Quad", orbRing.transform);
            Resources.Register("Prefabs/Menu/OrbRing", orbRing);

            // What the chosen scene opens through.
            var monolith = Make("Monolith").transform;
            monolith.position = new Vector3(0f, 0f, 6f);
            Make("Monolith_left", monolith);
            Make("Monolith_right", monolith);
            // Renderer.material gives the panel its own material instance, so setting
            // _DissolveAmount here changes no other object.
            Make("Monolith_panel", monolith, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material.SetFloat("_DissolveAmount", 1f);
            Make("Player_Light1", monolith, typeof(MeshRenderer));
            Make("Firefly", monolith, typeof(ParticleSystem));
            Make("Energy", monolith, typeof(ParticleSystem));
            Make("EnvironmentSmoke", null, typeof(ParticleSystem));
            // With playOnAwake off, the confirm effect stays idle until something plays it.
            Make("MenuConfirmEffect", null, typeof(ParticleSystem)).GetComponent<ParticleSystem>().playOnAwake = false;

            // The panels, opened by pointing at them.
            StatsPanel(Panel("StatsPanelBillboard", new Vector3(-1.4f, 1.6f, 1.2f), true).transform);
            Panel("HelpPanelBillboard", new Vector3(1.4f, 1.6f, 1.2f), true);
            Panel("CreditsPanelBillboard", new Vector3(-1.6f, 1.6f, -0.4f), true);
            var settingsPanel = Panel("SettingsPanel", new Vector3(1.5f, 1.4f, 0.2f), false);
            // LookRotation points the panel's forward axis from the panel to the head's position
            // at build time; with no Billboard it keeps that rotation.
            settingsPanel.transform.rotation = Quaternion.LookRotation(head.position - settingsPanel.transform.position);
            var settings = settingsPanel.gameObject.Add<GameSettings>();
            settings.hoverPanel = settingsPanel;
            settings.leftHand = left;
            settings.rightHand = right;
            settingsPanel.onHovered.AddListener(settings.OnHovered);
            settingsPanel.onUnHovered.AddListener(settings.OnUnHovered);
            // The rows are 0.1 apart, from 0.15 down to -0.15.
            var bgmSlider = Slider("BGM Slider", settingsPanel.transform, 0.15f);
            var sfxSlider = Slider("SFX Slider", settingsPanel.transform, 0.05f);
            var vibrationSlider = Slider("Vibration Slider", settingsPanel.transform, -0.05f);
            var thresholdSlider = Slider("Threshold Slider", settingsPanel.transform, -0.15f);
            // Each lambda captures its own slider variable, so each handler is passed the slider
            // that changed.
            bgmSlider.onChange.AddListener(() => settings.OnBGMSlide(bgmSlider));
            sfxSlider.onChange.AddListener(() => settings.OnSFXSlider(sfxSlider));
            vibrationSlider.onChange.AddListener(() => settings.OnVibrationSlide(vibrationSlider));
            thresholdSlider.onChange.AddListener(() => settings.OnThresholdSlide(thresholdSlider));
            foreach (var slider in new[] { bgmSlider, sfxSlider, vibrationSlider, thresholdSlider })
            {
                slider.onHold.AddListener(settings.onSliderHeld);
                // The threshold slider is left out here because its release goes to its own
                // handler, added below.
                if (slider != thresholdSlider) slider.onRelease.AddListener(settings.onSliderReleased);
            }
            thresholdSlider.onRelease.AddListener(() => settings.onThresholdSliderReleased(thresholdSlider));
            // This order, BGM, SFX, Vibration, Threshold, matches the labels and texts arrays
            // index for index.
            settings.sliders = new[] { bgmSlider.gameObject, sfxSlider.gameObject, vibrationSlider.gameObject, thresholdSlider.gameObject };
            settings.texts = new TextMesh[4];
            string[] labels = { "BGM Volume", "SFX Volume", "Vibration", "Throw Threshold" };
            for (int i = 0; i < 4; i++)
            {
                settings.texts[i] = Make(labels[i], settingsPanel.transform).Add<TextMesh>();
                settings.texts[i].color = Color.clear;
                // Label rows follow 0.15 - i * 0.1: i = 0 gives 0.15 (BGM), i = 3 gives -0.15
                // (Threshold), each level with its slider but at x -0.4 instead of 0.1.
                settings.texts[i].transform.localPosition = new Vector3(-0.4f, 0.15f - i * 0.1f, 0.05f);
            }
        }

        /// <summary>
        /// Copies the colour's RGB onto a new material from Blank with alpha 0, so the object
        /// starts invisible but keeps its colour for a fade-in.
        /// </summary>
        static Material Faded(Color color)
        {
            var material = Blank();
            material.color = new Color(color.r, color.g, color.b, 0f);
            return material;
        }

        // A hand anchor of the rig as the menu uses it: it aims and grabs orbs, holds a test spell, and its finger
        // touches the sliders.
        static MenuSpellHandBehavior MenuHand(Transform anchor, bool isLeft, Transform head, GameObject[] spells)
        {
            var go = anchor.gameObject;
            // The anchor goes on the Buttons layer, the same layer as the sliders, and its small
            // trigger sphere stands for the fingertip that touches them.
            go.layer = Buttons;
            var finger = go.Add<SphereCollider>();
            finger.radius = 0.02f;
            finger.isTrigger = true;
            var orbPosition = Make("OrbPosition", anchor).transform;
            // The held orb's point is 0.1 ahead of the anchor along its local z.
            orbPosition.localPosition = new Vector3(0f, 0f, 0.1f);
            var pivot = Make("HandPivot", anchor).transform;
            var holder = Make("SpellHolder", pivot).transform;
            holder.localPosition = new Vector3(0f, 0f, 0.05f);
            // The holder hangs under the pivot, so turning handPivot carries the test spell with
            // it.
            holder.localScale = new Vector3(0.15f, 0.15f, 0.15f);

            var hand = go.Add<MenuHandBehavior>();
            hand.isLeftHand = isLeft;
            hand.head = head;
            hand.orbTransform = orbPosition;
            // With BlueOrbs = 8 and MenuPanels = 12, the mask is 256 | 4096 = 4352, so the hand's
            // casts can hit orbs and panels.
            hand.layerMask = (1 << BlueOrbs) | (1 << MenuPanels);
            // Both behaviours sit on the same anchor object; the spell one is returned because the
            // settings panel is given that one.
            var spellHand = go.Add<MenuSpellHandBehavior>();
            spellHand.isLeftHand = isLeft;
            spellHand.handPivot = pivot;
            spellHand.spells = spells;
            return spellHand;
        }

        // A spell orb as the hands hold it before it is thrown.
        static GameObject Spell(string name, SpellInfo.SpellType type)
        {
            var spell = Engine.Prefab(name);
            // A trigger collider on a kinematic body reports overlaps without being pushed by
            // physics; the body is moved only through its transform.
            spell.AddComponent<SphereCollider>().isTrigger = true;
            spell.AddComponent<Rigidbody>().isKinematic = true;
            spell.AddComponent<Light>().enabled = false;
            var ball = spell.AddComponent<BallBehaviour>();
            // Each spell gets a new SpellInfo made at run time, differing only in the type set
            // next.
            ball.info = ScriptableObject.CreateInstance<SpellInfo>();
            ball.info.type = type;
            return spell;
        }

        static GameObject MenuOrb(GameObject orb, int type, Vector3 position, float scale)
        {
            // The BlueOrbs layer is what puts the orb inside the hands' layerMask.
            orb.layer = BlueOrbs;
            orb.transform.position = position;
            // Scale is uniform; the AI and VS orbs are passed 0, so they start with no size.
            orb.transform.localScale = new Vector3(scale, scale, scale);
            orb.AddComponent<SphereCollider>();
            var ball = orb.AddComponent<MenuBallBehavior>();
            ball.myRenderer = orb.AddComponent<MeshRenderer>();
            ball.myRenderer.material = Blank();
            ball.normalColor = new Color(0.3f, 0.6f, 1f, 1f);
            // normalColor goes into the material's _RimColor as a Vector4.
            ball.myRenderer.material.SetVector("_RimColor", ball.normalColor);
            ball.type = type;
            return orb;
        }

        static void Lock(string name, Transform locks, Vector3 open)
        {
            var renderer = Make(name, locks).Add<MeshRenderer>();
            renderer.transform.localPosition = open;
            renderer.material = Blank();
            // Each lock is white at 0.3 alpha, on a Blank material of its own.
            renderer.material.color = new Color(1f, 1f, 1f, 0.3f);
        }

        static MenuHoverPanel Panel(string name, Vector3 position, bool billboard)
        {
            var panel = Make(name);
            panel.layer = MenuPanels;
            panel.transform.position = position;
            // A flat 1 by 0.6 box on the MenuPanels layer is the target the hands' casts hit.
            panel.Add<BoxCollider>().size = new Vector3(1f, 0.6f, 0.05f);
            // Only the three info panels get a Billboard; the settings panel is passed false.
            if (billboard) panel.Add<Billboard>();
            return panel.Add<MenuHoverPanel>();
        }

        // A settings slider, hidden until its panel is opened: the value is where the finger touches the bar.
        static VRSlider Slider(string name, Transform panel, float y)
        {
            var go = Make(name, panel);
            go.layer = Buttons;
            go.transform.localPosition = new Vector3(0.1f, y, 0.05f);
            // Unity sends trigger messages only if at least one of the two colliders has a
            // Rigidbody; a kinematic one stays in place.
            go.Add<Rigidbody>().isKinematic = true;
            var box = go.Add<BoxCollider>();
            box.size = new Vector3(0.5f, 0.08f, 0.1f);
            box.enabled = false;
            SliderPart("Bar", go.transform, Vector3.zero, new Vector3(0.4f, 0.02f, 0.01f));
            // Meter has the same place and size as Bar, so it is drawn over it.
            SliderPart("Meter", go.transform, Vector3.zero, new Vector3(0.4f, 0.02f, 0.01f));
            // The arrows sit at ±0.24, just past the bar's half-length of 0.2.
            SliderPart("LeftArrow", go.transform, new Vector3(-0.24f, 0f, 0f), new Vector3(0.03f, 0.03f, 0.01f));
            SliderPart("RightArrow", go.transform, new Vector3(0.24f, 0f, 0f), new Vector3(0.03f, 0.03f, 0.01f));
            var slider = go.Add<VRSlider>();
            slider.enabled = false;
            return slider;
        }

        static void SliderPart(string name, Transform slider, Vector3 position, Vector3 scale)
        {
            var part = Make(name, slider, typeof(MeshRenderer));
            part.transform.localPosition = position;
            part.transform.localScale = scale;
            part.GetComponent<MeshRenderer>().material = Faded(Color.white);
        }

        static void StatsPanel(Transform billboard)
        {
            var stats = Make("StatsPanel", billboard).Add<MenuStatsPanel>();
            // Bar parents each part to the stats object, and Text to the parent it is given.
            TextMesh Text(string name, Transform parent) => Make(name, parent).Add<TextMesh>();
            Transform Bar(string name) => Make(name, stats.transform).transform;
            stats.fps = Text("FPS", stats.transform);
            stats.fpsBar = Bar("FPSBar");
            stats.fpsHistoryBar = new Transform[10];
            // Ten FPS history bars, named FPSHistory0 to FPSHistory9.
            for (int i = 0; i < 10; i++) stats.fpsHistoryBar[i] = Bar("FPSHistory" + i);
            stats.accHistory = new Transform[5];
            stats.accText = new TextMesh[5];
            // Score bar i and percent text i are made together, so the two arrays line up by
            // index.
            for (int i = 0; i < 5; i++)
            {
                stats.accHistory[i] = Bar("MatchScore" + i);
                stats.accText[i] = Text("Percent" + i, stats.transform);
            }
            stats.throwsText = Text("Throws", stats.transform);
            stats.gameStatsText = Text("GameStats", stats.transform);
        }
    }
}
