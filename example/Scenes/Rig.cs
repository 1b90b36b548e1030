using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        // The tracked player: OVRPlayerController/OVRCameraRig/TrackingSpace with the head (the main camera) and
        // both hand anchors, each with its OVRHandData and bones. A test moves these transforms as the device would.
        public static GameObject PlayerRig(Vector3 position)
        {
            var player = Make("OVRPlayerController");
            player.transform.position = position;
            var space = Make("TrackingSpace", Make("OVRCameraRig", player.transform).transform).transform;
            var eye = Make("CenterEyeAnchor", space, typeof(Camera), typeof(AudioListener));
            eye.tag = "MainCamera";
            eye.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            Hand("LeftHandAnchor", space, OVRInput.Controller.LTouch, -0.25f);
            Hand("RightHandAnchor", space, OVRInput.Controller.RTouch, 0.25f);
            Make("LocalAvatar", space, typeof(OvrAvatar));
            return player;
        }

        static void Hand(string name, Transform space, OVRInput.Controller controller, float x)
        {
            var anchor = Make(name, space);
            anchor.transform.localPosition = new Vector3(x, 1.2f, 0.3f);
            var data = anchor.Add<OVRHandData>();
            data.controller = controller;
            data.Palm = Make("Palm", anchor.transform).transform;
            data.IndexTip = Make("IndexTip", anchor.transform).transform;
            data.IndexTip.localPosition = new Vector3(0f, 0f, 0.1f);
            data.Base = Make("Base", anchor.transform).transform;
        }

        // The rig of the battle scenes: the hands that pick, merge, pass and throw orbs and press buttons, the shield
        // gesture, the support display on the right hand and the health display on the left wrist. The scene has named
        // the layers ("Buttons", "Blue Orbs", "Red Orbs", "PlayerShield") before.
        public static GameObject BattleRig(Vector3 position)
        {
            var player = PlayerRig(position);
            var space = player.transform.Find("OVRCameraRig/TrackingSpace");
            var left = space.Find("LeftHandAnchor").gameObject.Add<L_HandMovementV2>();
            var right = space.Find("RightHandAnchor").gameObject.Add<R_HandMovementV2>();
            foreach (var hand in new HandMovementV2[] { left, right })
            {
                var finger = hand.gameObject.Add<SphereCollider>();
                finger.radius = 0.02f;
                finger.isTrigger = true;
                hand.gameObject.layer = LayerMask.NameToLayer("Buttons");
                var model = Make("Hand", hand.transform).transform;
                model.localPosition = new Vector3(0f, 0.2f, -0.2f); // where orbs are held: clear of the finger
                var spell = Make("SpellPosition", model, typeof(BallSnatchProxy)).Add<SphereCollider>();
                spell.radius = 0.05f;
                spell.isTrigger = true;
                spell.gameObject.layer = LayerMask.NameToLayer("Mergable Element Orbs");
                Make("Holder", Make("HandPivot", model).transform).transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                hand.gameObject.Add<BallSnatch>();
                hand.layerMask = LayerMask.GetMask("Blue Orbs", "Red Orbs");
                hand.PickErrorPrefab = Alert("PickAlert", a => a.IsPickAlert = true, "ONE ORB\nPER HAND");
                hand.ThrowErrorPrefab = Alert("ThrowAlert", a => { }, "MERGE BEFORE\nTHROWING");
            }

            var support = Make("SupportDisplay", right.transform).Add<SupportDisplay>();
            foreach (var shape in new[] { "Bounce", "Multishot", "Range", "Shrink", "SpeedUp", "Light" }) Mesh(shape, support.transform);
            support.SupportDisplayBurstPrefab = Effect("SupportDisplayBurst");
            support.SupportDisplayTrailPrefab = Effect("SupportDisplayTrail", typeof(TrailRenderer));

            var health = Make("HealthDisplay", left.transform).Add<HealthDisplayV2>();
            var front = Make("DisplayFront", health.transform).transform;
            var bracelet = Make("Bracelet", front).transform;
            for (int i = 0; i < 20; i++) Mesh("Bar" + i, bracelet);
            Make("Health", front, typeof(TextMesh));
            Make("Lower", health.transform);
            health.HealthAlertPrefab = Alert("HealthAlert", null);

            var shield = left.gameObject.Add<GestureShield2>();
            shield.LeftHand = left;
            shield.RightHand = right;
            shield.ShieldPrefab = ShieldPrefab();

            left.leftPalm = left.transform.Find("Palm");
            right.rightPalm = right.transform.Find("Palm");
            left.MergeErrorPrefab = Alert("MergeAlert", a => a.IsMergeAlert = true, "'MERGE' COMMAND\nFAILED");
            right.CombinationTipPrefab = Engine.Prefab("CombinationTip");
            right.CombinationTipPrefab.Add<ShowCombinationTip>();
            Make("Tip", right.CombinationTipPrefab.transform, typeof(TextMesh)).GetComponent<TextMesh>().text = "Combination";
            Make("Combination", right.CombinationTipPrefab.transform, typeof(TextMesh));
            return player;
        }

        // The player's shield (ShieldEffect2), made by the shield gesture.
        static GameObject ShieldPrefab()
        {
            var shield = Shield("Shield", "PlayerShield");
            var effect = shield.Add<ShieldEffect2>();
            effect.ShieldStatusPrefab = ShieldStatus("ShieldStatus");
            effect.ShieldAlertPrefab = Alert("ShieldAlert", a => a.IsShieldAlert = true, "SHIELD: SPREAD\nYOUR HANDS");
            effect.BlueActivatedColor = new Color(0.3f, 0.8f, 1f);
            effect.RedActivatedColor = new Color(1f, 0.3f, 0.3f);
            return shield;
        }

        // A shield of either side: child 0 the mini shield (its hum, child 0 its damage mesh), two trails, child 3 the
        // shield's meshes, and the box that stops orbs.
        static GameObject Shield(string name, string side)
        {
            var shield = Engine.Prefab(name);
            shield.tag = side;
            shield.layer = LayerMask.NameToLayer(side);
            shield.Add<BoxCollider>();
            var mini = Mesh("Mini", shield.transform);
            mini.Add<AudioSource>().playOnAwake = false;
            Mesh("Damage", mini.transform);
            Make("LeftTrail", shield.transform, typeof(TrailRenderer));
            Make("RightTrail", shield.transform, typeof(TrailRenderer));
            Mesh("Front", Mesh("Body", shield.transform).transform);
            return shield;
        }

        // A shield's status read-out: front and back icons, the percentage, the tick with its front and back.
        static GameObject ShieldStatus(string name)
        {
            var status = Engine.Prefab(name);
            Mesh("FrontIcon", status.transform);
            Mesh("BackIcon", status.transform);
            Make("Percentage", status.transform, typeof(TextMesh));
            var tick = Make("Tick", status.transform).transform;
            Mesh("FrontTick", tick);
            Mesh("BackTick", tick);
            return status;
        }

        // An alert panel: background and left bar, the alert text, the message text; a ThrowAlert of the given kind
        // unless it is HealthDisplayV2's (kind null), with the message of its kind that it shows every third time.
        static GameObject Alert(string name, System.Action<ThrowAlert> kind, string message = "")
        {
            var alert = Engine.Prefab(name);
            if (kind != null) kind(alert.Add<ThrowAlert>());
            Mesh("Background", alert.transform);
            Mesh("Left", alert.transform);
            Make("Alert", alert.transform, typeof(TextMesh));
            Make("Message", alert.transform, typeof(TextMesh)).GetComponent<TextMesh>().text = message;
            return alert;
        }

        // Where spells meet a head (HeadshotModifier): the opponent's (Not_Mine) counts the player's headshots, the player's
        // own (Mine) makes the opponent's spells hit harder.
        static void Head(Transform head, HeadshotModifier.Sides side)
        {
            var area = Make("Headshot", head).Add<SphereCollider>();
            area.radius = 0.2f;
            area.isTrigger = true;
            var headshot = area.gameObject.Add<HeadshotModifier>();
            headshot.side = side;
            headshot.HeadshotEffect = Effect("HeadshotEffect");
        }

        // Blank art: an object drawn with a blank material; an effect that only plays particles.
        static GameObject Mesh(string name, Transform parent, Vector3 position = default)
        {
            var go = Make(name, parent);
            go.transform.localPosition = position;
            go.Add<MeshRenderer>().sharedMaterial = Blank();
            return go;
        }
        static GameObject Effect(string name, params System.Type[] components)
        {
            var effect = Engine.Prefab(name);
            effect.Add<ParticleSystem>();
            foreach (var t in components) effect.AddComponent(t);
            return effect;
        }
    }
}
