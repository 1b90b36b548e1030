// The scenes of the game's build, in build order, each built by code in the place of Unity's scene files: the objects
// the scene's scripts find, with the components and field values they read, and blank art.
using System;
using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        public const float FrameTime = 1f / 60f;

        // The project's layers, as its settings name them: the orbs of each side (held, thrown, and their SpellCombiner
        // children), the menu's panels, the VR buttons with the fingers that press them, the cores and the shields.
        static readonly (int, string)[] ProjectLayers = { (8, "Blue Orbs"), (9, "Red Orbs"), (10, "Mergable Element Orbs"),
            (11, "Blue Orbs Special"), (12, "Menu Panels"), (13, "Buttons"), (14, "Red Orbs Special"), (15, "PlayerCore"),
            (16, "EnemyCore"), (17, "PlayerShield"), (18, "EnemyShield"), (19, "Mergable Element Orbs Special") };

        // The layer collision matrix: one side's orbs pass through each other; an orb in a hand meets the other hand's
        // orb and the hands' SpellPosition (on its layer), not what lies around (the heads, the pushers' fields), the
        // fingers, the VR buttons nor the orbs and spells of either side; two spells held do not fuse (their
        // SpellCombiners), two thrown do.
        static readonly (string, string)[] IgnoredLayerPairs = { ("Blue Orbs", "Blue Orbs"), ("Red Orbs", "Red Orbs"),
            ("Mergable Element Orbs", "Default"), ("Mergable Element Orbs", "Buttons"), ("Mergable Element Orbs", "Blue Orbs"),
            ("Mergable Element Orbs", "Red Orbs"), ("Mergable Element Orbs", "Blue Orbs Special"),
            ("Mergable Element Orbs", "Red Orbs Special"), ("Mergable Element Orbs Special", "Mergable Element Orbs Special") };

        public static void Register()
        {
            foreach (var (number, layer) in ProjectLayers) Engine.Layers[number] = layer;
            foreach (var (one, other) in IgnoredLayerPairs)
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer(one), LayerMask.NameToLayer(other));

            Engine.RegisterScene("Splash", Splash);
            Engine.RegisterScene("MainMenu", MainMenu);
            Engine.RegisterScene("The Arena", Arena);
            Engine.RegisterScene("Network 2", NetworkMatch);
            Engine.RegisterScene("TutorialV2", RobotTutorial);
            Engine.RegisterScene("TutorialTest", OldTutorial);
        }

        // A scene object named name under parent, with the given components.
        public static GameObject Make(string name, Transform parent = null, params Type[] components)
        {
            var go = new GameObject(name, components);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static T Add<T>(this GameObject go) where T : Component => go.AddComponent<T>();

        // Blank art: a material with no texture, a silent clip.
        public static Material Blank() => new Material(Shader.Find("Standard"));
        public static AudioClip Silence(string name, float seconds = 0.5f) => AudioClip.Create(name, (int)(seconds * 8000), 1, 8000, false);
    }
}
