/*
 * Instruction panel that types out its text and then shows a live power meter. Start sets the
 * panel's scale to zero, clears its text and tweens CharsToDisplay from 0 to the full length over
 * three seconds. Update then reveals characters as that count grows. When all characters are
 * shown, the PowerBar children are set to 0.3 alpha. While the player holds an element, that
 * controller's acceleration then drives the bars and a percentage. Init must supply the hand
 * references before the text finishes, because Update reads them from then on.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;

public class TutDiscardInst : MonoBehaviour
{
    TextMesh TextObject;
    string FullText;
    float CharsToDisplay;
    int PreviousCharCount;

    bool showPower = false;

    L_HandMovementV2 leftHand;
    R_HandMovementV2 rightHand;

    Transform PowerBar;

    void Start()
    {
        TextObject = transform.Find("Text").GetComponent<TextMesh>();
        PowerBar = transform.Find("PowerBar");

        FullText = TextObject.text;
        TextObject.text = string.Empty;
        CharsToDisplay = 0;
        PreviousCharCount = 0;

        transform.localScale = Vector3.zero;

        DOTween.To(() => (CharsToDisplay), x => CharsToDisplay = x, FullText.Length, 3)
            .SetDelay(0.3f);

        showPower = false;
        for (int i = 0; i < PowerBar.childCount; ++i)
        {
            var mr = PowerBar.GetChild(i).GetComponent<MeshRenderer>();
            mr.material.color = mr.material.color.CopyAndSetAlpha(0);
        }
    }

    public void Init(TutorialV2 mgr)
    {
        leftHand = mgr.LeftHand;
        rightHand = mgr.RightHand;
    }

    private void Update()
    {
        // The text is rebuilt only when the integer part of the tweened float changes.
        int CharsToDisplayInt = (int)(CharsToDisplay);
        if (PreviousCharCount != CharsToDisplayInt)
        {
            TextObject.text = FullText.Substring(0, CharsToDisplayInt);
            if (CharsToDisplayInt == FullText.Length)
            {
                showPower = true;
                for (int i = 0; i < PowerBar.childCount; ++i)
                {
                    var mr = PowerBar.GetChild(i).GetComponent<MeshRenderer>();
                    mr.material.color = mr.material.color.CopyAndSetAlpha(0.3f);
                }
            }
        }
        PreviousCharCount = CharsToDisplayInt;

        if (showPower == true)
        {
            Vector3 handAccel;
            // The left hand wins if both hold something. If neither holds anything, the panel
            // shows Good!, colours every bar and stops updating the meter.
            if (leftHand.GetHeldElements().Count > 0)
            {
                handAccel = OVRInput.GetLocalControllerAcceleration(OVRInput.Controller.LTouch);
            }
            else if (rightHand.GetHeldElements().Count > 0)
            {
                handAccel = OVRInput.GetLocalControllerAcceleration(OVRInput.Controller.RTouch);
            } else
            {
                TextObject.text = FullText + "                               Good!";
                showPower = false;
                for (int i = 0; i < PowerBar.childCount; ++i)
                {
                    var mr = PowerBar.GetChild(i).GetComponent<MeshRenderer>();
                    mr.material.color = new Color(1, 0.95f, 0.53f);
                }
                return;                
            }

            // Downward acceleration gives a positive fraction: y = -12.5 gives 0.5, which shows 50
            // % and, with ten bars, fills five.
            float powerFraction = -handAccel.y / 25f;

            int percentageToDisplay = (int)(powerFraction * 100);
            // Upward acceleration shows 0 %, and barsToFill is then at or below zero, so no bar
            // fills. Values below -25 go past 100 % and fill every bar.
            percentageToDisplay = percentageToDisplay < 0 ? 0 : percentageToDisplay;

            int barsToFill = (int)(powerFraction * (PowerBar.childCount));
            for (int i = 0; i < PowerBar.childCount; ++i)
            {
                var mr = PowerBar.GetChild(i).GetComponent<MeshRenderer>();
                if (i < barsToFill)
                {
                    mr.material.color = mr.material.color.CopyAndSetAlpha(1);
                }
                else
                {
                    mr.material.color = mr.material.color.CopyAndSetAlpha(0.3f);
                }

                
            }

            TextObject.text = FullText + "                               " + percentageToDisplay.ToString() + " % ";
        }
    }
}
