using UnityEngine;
using UnityEngine.UI;
using Type = SpellInfo.SpellType;

namespace Example
{
    public static partial class Scenes
    {
        // What a spell does on a direct hit (SpellInfo assets), in percent of a core's health.
        static SpellInfo Info(Type type, int damage = 0)
        {
            var info = ScriptableObject.CreateInstance<SpellInfo>();
            info.name = type.ToString();
            info.type = type;
            info.damage = damage;
            return info;
        }

        // An orb (BallBehaviour): a trigger sphere, a body that waits kinematic in a hand, its light (on once thrown) and
        // child 0, the "Holder" mesh whose rim shows the hand that holds it; its description when the palm turns to the eye.
        static GameObject Orb(string name, Type type, int damage = 0)
        {
            var orb = Engine.Prefab(name);
            orb.Add<BallBehaviour>().info = Info(type, damage);
            orb.Add<SphereCollider>().isTrigger = true;
            orb.Add<Rigidbody>().isKinematic = true;
            orb.Add<Light>().enabled = false;
            Mesh("Holder", orb.transform);
            var description = orb.Add<ShowOrbDescription>();
            description.CombinationLeftPrefab = Description("DescriptionLeft");
            description.CombinationRightPrefab = Description("DescriptionRight");
            return orb;
        }

        // An element orb on a pedestal: picked by a hand (BallBounce springs it to the hand), merged with another held
        // one (BallMerge and its read-outs).
        static GameObject Element(string name, Type type)
        {
            var orb = Orb(name, type);
            orb.layer = LayerMask.NameToLayer("Blue Orbs");
            orb.GetComponent<Rigidbody>().useGravity = false;
            orb.Add<BallBounce>();
            var merge = orb.Add<BallMerge>();
            merge.enabled = false; // until a hand picks the orb (BallMerge.Enable)
            merge.CombinationHeader1 = Engine.Prefab("CombinationHeader");
            Make("Percentage", merge.CombinationHeader1.transform, typeof(TextMesh));
            Make("Output", merge.CombinationHeader1.transform, typeof(TextMesh));
            merge.CombinationLeftPrefab = Combination("CombinationLeft", "LineEnd");
            merge.CombinationRightPrefab = Combination("CombinationRight", "Line");
            merge.CombinationEffectVFX = Effect("CombinationEffect");
            return orb;
        }

        // One side of a merge read-out: the box, its stick, the chatter text and the line end (left) or the line (right).
        static GameObject Combination(string name, string line)
        {
            var side = Engine.Prefab(name);
            Mesh("Box", side.transform);
            Mesh("Stick", side.transform);
            Make("Chatter", side.transform, typeof(TextMesh)).Add<CombinationChatter>();
            var end = Make(line, side.transform);
            if (line == "Line") end.Add<LineRenderer>().positionCount = 2;
            return side;
        }

        // An orb's description panel: the stick, the separator line, the label, description and extra texts, two backs.
        static GameObject Description(string name)
        {
            var panel = Engine.Prefab(name);
            var stick = Make("StickHolder", panel.transform).transform;
            Mesh("Stick", stick);
            Mesh("Separator", panel.transform);
            foreach (var text in new[] { "Label", "Descript", "Extra" }) Make(text, panel.transform, typeof(TextMesh));
            Mesh("BackBG", panel.transform);
            Mesh("FrontBG", panel.transform);
            return panel;
        }

        // A support orb (OrbEffector) that a thrown spell picks up for the player: its icon, a trigger sphere.
        static GameObject SupportOrb()
        {
            var orb = Engine.Prefab("SupportOrb");
            orb.tag = "Support Orbs";
            orb.transform.localScale = Vector3.zero;
            var effector = orb.Add<OrbEffector>();
            effector.SupportOrbTravelParticlePrefab = Effect("SupportOrbTravelParticle");
            effector.SupportOrbTravelTrailPrefab = Effect("SupportOrbTravelTrail", typeof(TrailRenderer));
            orb.Add<SphereCollider>().isTrigger = true;
            Mesh("Icon", orb.transform);
            return orb;
        }

        static GameObject LightPrefab(string name)
        {
            var light = Engine.Prefab(name);
            light.Add<Light>();
            return light;
        }

        // An end screen: rings (meshes that fade) and texts (that scale in and count up).
        static GameObject Screen(string name, params string[] parts)
        {
            var screen = Engine.Prefab(name);
            foreach (var part in parts)
                if (part.EndsWith("Text")) Make(part, screen.transform, typeof(TextMesh), typeof(MeshRenderer));
                else Mesh(part, screen.transform);
            return screen;
        }

        // The score screen: the result text, the rings and the C-ring whose five nested layers unfold one by one.
        static GameObject ScoreScreen(string name, string result)
        {
            var screen = Screen(name, result, "HalfRing", "ScoreText", "ScoreValueText", "DottedRing", "CRing");
            var layer = Make("CRingChild", screen.transform.Find("CRing")).transform;
            for (int i = 1; i <= 5; i++) layer = Mesh("Layer" + i, layer).transform;
            return screen;
        }

        // The spells that two elements merge into (BallManager.Combine), with what each leaves behind where it lands.
        static BallManager Spells()
        {
            var balls = Make("BallManager").Add<BallManager>();
            balls.Fireball = SpellOrb("Fireball", Type.FIRE_BALL, 10);
            balls.Frostbite = SpellOrb("Frostbite", Type.FROSTBITE);
            balls.Explosiveball = SpellOrb("Explosiveball", Type.EXPLOSIVE_BALL, 5);
            balls.Plasmaball = SpellOrb("Plasmaball", Type.PLASMA_BALL, 5);
            balls.Plasmaball.Add<ConcentratedPlasma>();
            // Its collider is small, as its ball is (ConcentratedPlasma): Throw scales it to 1.8, so a thrown one is the size
            // of the other thrown spells.
            balls.Plasmaball.GetComponent<SphereCollider>().radius = 0.08f;
            Mesh("InnerBall", Mesh("Ball", balls.Plasmaball.transform).transform);
            var ring = Make("Ring", balls.Plasmaball.transform).Add<ParticleSystem>();
            ring.playOnAwake = false;
            ring.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            Make("Charge", balls.Plasmaball.transform, typeof(ParticleSystem));
            balls.Sparkflash = SpellOrb("Sparkflash", Type.SPARK_FLASH);
            balls.Sparkflash.tag = "Sanctuary";
            balls.Overload = SpellOrb("Overload", Type.OVERLOAD, 10);
            var combiner = Make("Combiner", balls.Overload.transform).Add<SpellCombiner>();
            combiner.gameObject.Add<SphereCollider>().isTrigger = true;
            combiner.info = balls.Overload.GetComponent<BallBehaviour>().info;
            combiner.BigOverload = SpellOrb("BigOverload", Type.BIG_OVERLOAD, 20);
            combiner.BigOverloadEffect = Effect("BigOverloadEffect");

            balls.FireballEffect = Effect("FireballEffect");
            balls.FireballEffect.Add<FireballEffect>();
            Trigger(balls.FireballEffect, 1.5f);
            balls.FireballSpill = Effect("FireballSpill");
            balls.FrostbiteEffect = IceWall();
            balls.IcewallEffect = Effect("IcewallEffect");
            balls.OverloadEffect = Effect("OverloadEffect");
            balls.OverloadEffect.tag = "Pushable Effect";
            balls.OverloadEffect.Add<OverloadEffect>();
            Trigger(balls.OverloadEffect, 2f);
            Make("Base", balls.OverloadEffect.transform, typeof(ParticleSystem));
            Make("Smoke", balls.OverloadEffect.transform, typeof(ParticleSystem));
            balls.SparkflashEffect = Engine.Prefab("SparkflashEffect");
            balls.SparkflashEffect.Add<SparkFlashEffect>().white = Engine.Prefab("White");
            balls.SparkflashEffect.GetComponent<SparkFlashEffect>().white.Add<Image>();
            balls.ExplosiveballEffect = Effect("ExplosiveballEffect", typeof(ExplosiveballEffect), typeof(SmokeScreenEffect));
            balls.ExplosiveballEffect.tag = "Pushable Effect";

            balls.FireballExplode = Effect("FireballExplode", typeof(GrenadePush));
            balls.FrostbiteExplode = Effect("FrostbiteExplode", typeof(GrenadePush));
            balls.ExplosiveballExplode = Effect("ExplosiveballExplode", typeof(GrenadePush));
            balls.OverloadExplode = Effect("OverloadExplode", typeof(GrenadePush));
            balls.SparkFlashExplode = Effect("SparkFlashExplode", typeof(GrenadePush));
            balls.PlasmaballExplode = Effect("PlasmaballExplode", typeof(GrenadePush));

            balls.BallPathPrefab = Engine.Prefab("BallPath");
            balls.BallPathPrefab.Add<LineRenderer>().sharedMaterial = Blank();
            balls.BallPathPrefab.Add<ShowLinePath>();
            return balls;
        }

        // A thrown spell: an orb that falls once thrown, tagged for the effects that slow and push spells.
        static GameObject SpellOrb(string name, Type type, int damage = 0)
        {
            var spell = Orb(name, type, damage);
            spell.tag = "SpellsOrb";
            return spell;
        }

        static void Trigger(GameObject effect, float radius)
        {
            var area = effect.GetComponent<SphereCollider>() ?? effect.Add<SphereCollider>();
            area.radius = radius;
            area.isTrigger = true;
        }

        // The ice wall a Frostbite raises where it lands: it blocks orbs (solid box), slows spells passing by (trigger
        // box) and breaks into an explosion that freezes orbs and hurts cores nearby.
        static GameObject IceWall()
        {
            var wall = Engine.Prefab("IceWall");
            wall.tag = "Icewall";
            wall.Add<FrostbiteEffect>();
            wall.Add<IcewallEffect>().IcewallExplosion = Effect("IcewallExplosion", typeof(IcewallFreeze));
            var solid = wall.Add<BoxCollider>();
            solid.size = new Vector3(2.5f, 2f, 0.3f);
            solid.center = new Vector3(0f, 1f, 0f);
            var slow = wall.Add<BoxCollider>();
            slow.size = new Vector3(3f, 2.5f, 1.5f);
            slow.center = solid.center;
            slow.isTrigger = true;
            Mesh("Ice", wall.transform, solid.center);
            return wall;
        }
    }
}
