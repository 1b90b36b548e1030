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
    }
}
