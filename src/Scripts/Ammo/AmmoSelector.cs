/*
 * Drives a five-slot ammo wheel whose slots are text labels on the left controller. Start caches
 * the labels and their rest poses in slot order (outer previous, previous, current, next, outer
 * next), then hides the wheel at once. Each frame, clicking the left thumbstick opens or closes
 * the wheel, but only after SetOpenable(true). While the wheel is open, flicking the stick left or
 * right rotates it. Opening and closing tween the wheel between two anchors and fade the labels,
 * and rotation animates every label one slot over and then rotates the lists so a label's index
 * still equals its slot.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;

public class AmmoSelector : MonoBehaviour
{
    private bool IsOpened;
    /// <summary>
    /// Gates the thumbstick click; it starts false, so the wheel can't be opened until
    /// SetOpenable(true) is called.
    /// </summary>
    private bool IsOpenable;
    private Transform AmmoWheel;
    private List<TextMesh> AmmoTextList;
    private List<Transform> AmmoTextTransformList;
    /// <summary>
    /// The slot poses are never reordered, so index k always means slot k even after the label
    /// lists rotate.
    /// </summary>
    private List<Vector3> FixedAmmoTextPositionList;
    private List<Vector3> FixedAmmoTextEulerAngleList;
    private Transform AmmoWheelStartObj;
    private Vector3 AmmoWheelFinalPos;

    // Transition time
    private float TweenTime;

    // Start is called before the first frame update
    void Start()
    {
        AmmoWheel = transform.Find("AmmoWheel");

        // Read before InstantHideSelector moves the wheel, so this holds the open pose and
        // AmmoWheelInit holds the closed pose.
        AmmoWheelFinalPos = AmmoWheel.localPosition;
        AmmoWheelStartObj = transform.Find("AmmoWheelInit").transform;

        // Index 2 is the centre (current) slot; the alpha maps below depend on this order.
        AmmoTextList = new List<TextMesh>()
        {
            AmmoWheel.FindRecurse("Previous2").GetComponent<TextMesh>(),
            AmmoWheel.FindRecurse("Previous").GetComponent<TextMesh>(),
            AmmoWheel.FindRecurse("Current").GetComponent<TextMesh>(),
            AmmoWheel.FindRecurse("Next").GetComponent<TextMesh>(),
            AmmoWheel.FindRecurse("Next2").GetComponent<TextMesh>()
        };

        // Kept in step with AmmoTextList: both lists are rotated together in RotateWheel.
        AmmoTextTransformList = new List<Transform>()
        {
            AmmoWheel.FindRecurse("Previous2").GetComponent<Transform>(),
            AmmoWheel.FindRecurse("Previous").GetComponent<Transform>(),
            AmmoWheel.FindRecurse("Current").GetComponent<Transform>(),
            AmmoWheel.FindRecurse("Next").GetComponent<Transform>(),
            AmmoWheel.FindRecurse("Next2").GetComponent<Transform>()
        };

        FixedAmmoTextPositionList = new List<Vector3>()
        {
            AmmoTextTransformList[0].transform.localPosition,
            AmmoTextTransformList[1].transform.localPosition,
            AmmoTextTransformList[2].transform.localPosition,
            AmmoTextTransformList[3].transform.localPosition,
            AmmoTextTransformList[4].transform.localPosition
        };

        FixedAmmoTextEulerAngleList = new List<Vector3>()
        {
            AmmoTextTransformList[0].transform.localEulerAngles,
            AmmoTextTransformList[1].transform.localEulerAngles,
            AmmoTextTransformList[2].transform.localEulerAngles,
            AmmoTextTransformList[3].transform.localEulerAngles,
            AmmoTextTransformList[4].transform.localEulerAngles
        };

        IsOpenable = false;

        TweenTime = 0.1f;

        InstantHideSelector();
    }

    /// <summary>
    /// Any call while the wheel is open closes it, whether the flag turns on or off.
    /// </summary>
    public void SetOpenable(bool flag)
    {
        IsOpenable = flag;
        if (IsOpened)
        {
            HideSelector();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Check opened
        if (IsOpenable && OVRInput.GetDown(OVRInput.RawButton.LThumbstick))
        {
            if (IsOpened)
            {
                HideSelector();
            }
            else
            {
                ShowSelector();
            }
        }

        // Check changed
        if (IsOpened)
        {
            if (OVRInput.GetDown(OVRInput.RawButton.LThumbstickLeft))
            {
                // Turn up
                RotateWheel(false);
            }
            else if (OVRInput.GetDown(OVRInput.RawButton.LThumbstickRight))
            {
                // Turn down
                RotateWheel(true);
            }
        }
    }

    private void HideSelector()
    {
        IsOpened = false;

        // Stops a move tween still running from the last toggle so the two tweens don't fight; the
        // colour tweens aren't on this transform and aren't killed.
        AmmoWheel.transform.DOKill();
        AmmoWheel.transform.DOLocalMove(AmmoWheelStartObj.localPosition, TweenTime);

        for (int i = 0; i < 5; ++i)
        {
            TextMesh textMesh = AmmoTextList[i];
           DOTween.To(() => textMesh.color, col => textMesh.color = col, textMesh.color.CopyAndSetAlpha(0), TweenTime);
        }
    }

    private void ShowSelector()
    {
        IsOpened = true;

        AmmoWheel.transform.DOKill();
        AmmoWheel.transform.DOLocalMove(AmmoWheelFinalPos, TweenTime);

        // Only the centre label is nearly opaque, its neighbours are faint, and the two outer
        // slots stay invisible.
        float[] alpha_map = { 0, 0.4f, 0.9f, 0.4f, 0 };
        for (int i = 0; i < 5; ++i)
        {
            TextMesh textMesh = AmmoTextList[i];
            DOTween.To(() => textMesh.color, col => textMesh.color = col, textMesh.color.CopyAndSetAlpha(alpha_map[i]), TweenTime);
        }
    }

    /// <summary>
    /// Same end state as HideSelector but without tweens; Start uses it so the wheel never animates
    /// in from its editor pose.
    /// </summary>
    private void InstantHideSelector()
    {
        IsOpened = false;

        AmmoWheel.transform.localPosition = AmmoWheelStartObj.localPosition;

        for (int i = 0; i < 5; ++i)
        {
            AmmoTextList[i].color = AmmoTextList[i].color.CopyAndSetAlpha(0);
        }
    }

    // rotateDown = false means revert, rotate up
    private void RotateWheel(bool rotateDown)
    {
        // Rotate
        int v = rotateDown ? 1 : -1;
        float[] alpha_map = { 0, 0.4f, 0.9f, 0.4f, 0 };
        for (int i = 0; i < 5; ++i)
        {
            Transform currTransform = AmmoTextTransformList[i].transform;
            TextMesh currText = currTransform.GetComponent<TextMesh>();

            // Wraps the slot index into 0..4. Example: rotating up (v = -1) with i = 0 gives ((-1
            // % 5) + 5) % 5 = 4, so the outer previous label moves to the hidden outer next slot.
            int target_index = (((i + v) % 5) + 5) % 5;
            currTransform.DOLocalMove(FixedAmmoTextPositionList[target_index], TweenTime);
            currTransform.DOLocalRotate(FixedAmmoTextEulerAngleList[target_index], TweenTime);
            // Sets RGB to white as well as setting the slot's alpha.
            DOTween.To(() => currText.color, col => currText.color = col, new Color(1, 1, 1, alpha_map[target_index]), TweenTime);
        }

        // Change list
        if (rotateDown)
        {
            // Moves the last element to the front so the label that just moved from slot 4 to slot
            // 0 sits at index 0. The else branch does the reverse.
            AmmoTextList.Insert(0, AmmoTextList[4]);
            AmmoTextList.RemoveAt(5);

            AmmoTextTransformList.Insert(0, AmmoTextTransformList[4]);
            AmmoTextTransformList.RemoveAt(5);
        }
        else
        {
            AmmoTextList.Add(AmmoTextList[0]);
            AmmoTextList.RemoveAt(0);

            AmmoTextTransformList.Add(AmmoTextTransformList[0]);
            AmmoTextTransformList.RemoveAt(0);
        }
    }
}
