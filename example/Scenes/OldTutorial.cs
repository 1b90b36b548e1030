using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        // "TutorialTest", the first tutorial (TutorialManager on the player rig): look at the text on the centre wall, the
        // wall dissolves and a fire orb comes up; pick it, turn it to read it, pass it to the other hand, discard it with
        // a flick of each hand as the flick examples show, merge two, then hit both targets with a throw, a lob and a
        // frisbee, and on to "The Arena".
        static void OldTutorial()
        {
            Managers();

            var ground = Make("Ground").Add<BoxCollider>();
            ground.tag = "Ground";
            ground.size = new Vector3(14f, 0.5f, 26f);
            ground.transform.position = new Vector3(0f, -0.25f, 0f);

            var spawner = Make("ElementManager").Add<ElementSpawner>();
            spawner.PlayerHolders = Holders("PlayerHolder", spawner.transform, -6.5f);
            spawner.EnemyHolders = Holders("EnemyHolder", spawner.transform, 6.5f);
            spawner.Elements = new[] { Element("Fire", SpellInfo.SpellType.FIRE), Element("Ice", SpellInfo.SpellType.ICE),
                Element("Lightning", SpellInfo.SpellType.LIGHTNING) };
            Spells();

            Mesh("CenterWall", null, new Vector3(0f, 3f, 0f)).GetComponent<MeshRenderer>().material.SetFloat("_DissolveAmount", 1f);
            var title = Make("CenterText", null, typeof(TextMesh));
            title.transform.position = new Vector3(0f, 2.6f, -4f);
            title.GetComponent<TextMesh>().text = "Welcome to Zone";
            TutNote("Inst1", new Vector3(0.5f, 1.4f, -6.5f), "This is a fire orb!");
            TutNote("Inst2", new Vector3(-0.5f, 1.4f, -6.5f), "Hover your\nhand over!");
            TutNote("Inst3", new Vector3(0f, 1.4f, -7.5f), "Pass it to\nthe other hand!");
            TutNote("InstExamine", new Vector3(0f, 1.4f, -7.5f), "Turn it\ntowards you!");
            var merge = Make("InstMerge", null, typeof(TextMesh));
            merge.transform.position = new Vector3(0f, 2.2f, -6.5f);
            merge.GetComponent<TextMesh>().text = "Pick two and put them together!";

            // The targets first: each hides itself at its start, before the tutorial hides them too.
            var targets = (TutTarget("TargetLeft", new Vector3(-1.5f, 2.9f, -2f)), TutTarget("TargetRight", new Vector3(1.5f, 2.9f, -2f)));
            var rig = BattleRig(new Vector3(0f, 0f, -8.5f));
            var manager = rig.Add<TutorialManager>();
            manager.elementSpawner = spawner;
            (manager.TargetLeft, manager.TargetRight) = targets;
            manager.ThrowObject = Make("ThrowObject", null, typeof(TextMesh));
            manager.ThrowObject.transform.position = new Vector3(0f, 3.6f, -2f);
            manager.ThrowObject.GetComponent<TextMesh>().text = "THROW";
            foreach (var icon in new[] { "ThrowIcon", "LobIcon", "FrisbeeIcon" })
                Mesh(icon, manager.ThrowObject.transform).SetActive(icon == "ThrowIcon");
            manager.FlickExampleRightPrefab = TutFlickExample("FlickExampleRight", "RightHandAnchor");
            manager.FlickExampleRightPrefab.Add<RightFlickExample>();
            manager.FlickExampleLeftPrefab = TutFlickExample("FlickExampleLeft", "LeftHandAnchor");
            manager.FlickExampleLeftPrefab.Add<LeftFlickExample>();
        }

        // A note that points at what it is about (AttentionText): its text and its line.
        static void TutNote(string name, Vector3 position, string text)
        {
            var note = Make(name, null, typeof(TextMesh), typeof(LineRenderer));
            note.transform.position = position;
            note.GetComponent<TextMesh>().text = text;
            note.Add<AttentionText>();
        }

        // A flick example: a hand (its looping "FlickExample" clip) that flicks a fire orb away, its caption on a stick.
        static GameObject TutFlickExample(string name, string hand)
        {
            var example = Engine.Prefab(name);
            var anchor = Make(hand, example.transform);
            anchor.Add<Animation>().AddClip("FlickExample", 1.5f, true);
            Mesh("FireOrb", anchor.transform, new Vector3(0f, 0.05f, 0.1f)).transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            var caption = Make("FlickText", example.transform, typeof(TextMesh));
            caption.transform.localPosition = new Vector3(0f, 0.3f, 0f);
            caption.GetComponent<TextMesh>().text = "Flick your wrist like this!";
            Mesh("Stick", example.transform, new Vector3(0f, 0.15f, 0f)).transform.localScale = new Vector3(0.3f, 0.01f, 0.01f);
            return example;
        }
    }
}
