/*
 * Builds the splash scene in code: a tagged main camera and a SplashLogic object whose five fields
 * are filled with child objects carrying the renderer, text and image components it reads.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        static void Splash()
        {
            Make("Main Camera", null, typeof(Camera)).tag = "MainCamera";
            var logic = Make("SplashLogic").Add<SplashLogic>();
            logic.digiLogo = Make("DigiLogo", logic.transform).Add<MeshRenderer>();
            logic.snowballLogo = Make("SnowballLogo", logic.transform).Add<MeshRenderer>();
            logic.copyright = Make("Copyright", logic.transform).Add<TextMesh>();
            logic.snowballTitle = Make("SnowballTitle", logic.transform).Add<TextMesh>();
            logic.mask = Make("Mask", logic.transform).Add<Image>();
            // Both logos start with _DissolveAmount at 1 on their renderer's material, and the
            // chained assignment makes both texts and the mask fully transparent.
            logic.digiLogo.material.SetFloat("_DissolveAmount", 1f);
            logic.snowballLogo.material.SetFloat("_DissolveAmount", 1f);
            logic.copyright.color = logic.snowballTitle.color = logic.mask.color = Color.clear;
        }
    }
}
