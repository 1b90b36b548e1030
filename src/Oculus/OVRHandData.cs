using UnityEngine;

// The tracked head and hands of the player rig (OVRCameraRig/TrackingSpace with CenterEyeAnchor and the hand anchors).
// One component on each hand anchor, with the hand's bones; the head and tracking space are found from the rig.
public class OVRHandData : MonoBehaviour
{
    public OVRInput.Controller controller;
    public Transform Palm;
    public Transform IndexTip;
    public Transform Base;

    static OVRHandData leftHand, rightHand;
    static Transform eye, space;

    public static Transform centerEye
    {
        get
        {
            if (!eye)
            {
                GameObject found = GameObject.Find("CenterEyeAnchor");
                eye = found ? found.transform : null;
            }
            return eye;
        }
    }

    public static Transform trackingSpace
    {
        get
        {
            if (!space && centerEye)
                space = centerEye.parent;
            return space;
        }
    }

    void Awake()
    {
        if (controller == OVRInput.Controller.LTouch)
            leftHand = this;
        else
            rightHand = this;
    }

    public static OVRHandData GetLeftHand()
    {
        if (!leftHand)
            leftHand = FindHand(OVRInput.Controller.LTouch);
        return leftHand;
    }

    public static OVRHandData GetRightHand()
    {
        if (!rightHand)
            rightHand = FindHand(OVRInput.Controller.RTouch);
        return rightHand;
    }

    static OVRHandData FindHand(OVRInput.Controller controller)
    {
        foreach (OVRHandData hand in FindObjectsOfType<OVRHandData>())
            if (hand.controller == controller)
                return hand;
        return null;
    }

    // The bones are there once the hand has been given them.
    public bool HasHandData()
    {
        return Palm && IndexTip && Base;
    }

    public Vector3 GetWorldPosition()
    {
        return transform.position;
    }
}
