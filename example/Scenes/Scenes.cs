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
            (16, "EnemyCore"), (17, "PlayerShield"), (18, "EnemyShield") };

        public static void Register()
        {
            foreach (var (number, layer) in ProjectLayers) Engine.Layers[number] = layer;
            foreach (var side in new[] { "Blue Orbs", "Red Orbs" })   // one side's orbs pass through each other
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer(side), LayerMask.NameToLayer(side));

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
