/*
 * Drives a floating controller hint that slowly turns with the viewer, sweeps its controller model
 * through an arc, pulses a light, and draws a line to left or right target markers. Start finds
 * the child parts and builds the looping light and angle tweens. Update applies the angle every
 * frame and, once HasShownController is set, picks which markers and line segments to show from
 * PointAtBoth and the hands' hover state.
 */
using ExtensionMethods;
using DG.Tweening;
using UnityEngine;

public class TutPickupInstruction : MonoBehaviour
{
    public L_HandMovementV2 LeftHand;
    public R_HandMovementV2 RightHand;

    public bool HasShownController;
    GameObject Controller;
    Light ControllerLight;

    /// <summary>
    /// Tweened in Start between 0 and 160 degrees, stored in radians; Update turns it into the
    /// controller's facing.
    /// </summary>
    float AngleValue;

    public GameObject LeftTargetPos;
    public GameObject RightTargetPos;
    /// <summary>
    /// Set by PointAtBothControllers and never cleared here, so once true it overrides the hover
    /// checks.
    /// </summary>
    bool PointAtBoth;
    LineRenderer Connector;
    void Start()
    {
        Controller = transform.Find("Controller").gameObject;
        ControllerLight = Controller.transform.Find("Point Light").GetComponent<Light>();
        Connector = Controller.transform.Find("Connector").GetComponent<LineRenderer>();
        // A zero width keeps the line invisible until Update decides what it should join.
        Connector.widthMultiplier = 0f;

        Sequence lightSeq = DOTween.Sequence();
        // Intensity climbs to 100 and drops back to 10, 0.4 s each way, so one pulse lasts 0.8 s.
        lightSeq.Append(ControllerLight.DOIntensity(100, 0.4f));
        lightSeq.Append(ControllerLight.DOIntensity(10, 0.4f));
        lightSeq.SetLoops(-1);

        AngleValue = 0;
        Sequence angleSeq = DOTween.Sequence();

        angleSeq.Append(DOTween.To(() => AngleValue, x => AngleValue = x, 160 * Mathf.Deg2Rad, 3.5f));
        angleSeq.Append(DOTween.To(() => AngleValue, x => AngleValue = x, 0 * Mathf.Deg2Rad, 3.5f));
        angleSeq.SetLoops(-1);
    }

    public void PointAtBothControllers()
    {
        PointAtBoth = true;
    }

    void Update()
    {
        Vector3 EyeDirection = (transform.position - OVRHandData.centerEye.transform.position);
        // This point lies one unit past the object on the line from the eye, so the object turns
        // to face along the viewer's line of sight.
        EyeDirection = transform.position + EyeDirection.normalized;

        Vector3 NoMoveDir = transform.position + transform.forward;

        // Moving only 1% of the way each frame makes the turn gradual; pinning y to the object's
        // own height keeps it turning only about the vertical axis.
        Vector3 LookDir = Vector3.Lerp(NoMoveDir, EyeDirection, 0.01f);
        LookDir.y = transform.position.y;

        transform.LookAt(LookDir, Vector3.up);

        // At angle 0 this is (0, 1, -1), halfway between up and -Z; at 90 degrees (-1, 1, 0); at
        // 160 degrees about (-0.34, 1, 0.94).
        Controller.transform.forward = new Vector3(-Mathf.Sin(AngleValue), 1, -Mathf.Cos(AngleValue));//lerp between up and left

        if (HasShownController)
        {
            if (PointAtBoth)
            {
                // Three points make the line run from the left marker through the controller to
                // the right marker.
                Connector.positionCount = 3;
                Connector.SetPosition(0, LeftTargetPos.transform.position);
                Connector.SetPosition(1, Connector.transform.position);
                Connector.SetPosition(2, RightTargetPos.transform.position);
                Connector.widthMultiplier = 0.001f;

                LeftTargetPos.GetComponent<MeshRenderer>().enabled = true;
                LeftTargetPos.GetComponent<TutLookAtPlayer>().enabled = true;
                RightTargetPos.GetComponent<MeshRenderer>().enabled = true;
                RightTargetPos.GetComponent<TutLookAtPlayer>().enabled = true;
            }
            else
            {
                // The left hand is checked first, so when both hands hover only the left marker is
                // shown.
                if (LeftHand.CurrentHoveringObject)
                {
                    Connector.positionCount = 2;
                    Connector.SetPosition(0, Connector.transform.position);
                    Connector.SetPosition(1, LeftTargetPos.transform.position);
                    Connector.widthMultiplier = 0.001f;

                    LeftTargetPos.GetComponent<MeshRenderer>().enabled = true;
                    LeftTargetPos.GetComponent<TutLookAtPlayer>().enabled = true;
                    RightTargetPos.GetComponent<MeshRenderer>().enabled = false;
                    RightTargetPos.GetComponent<TutLookAtPlayer>().enabled = false;
                }
                else if (RightHand.CurrentHoveringObject)
                {
                    Connector.positionCount = 2;
                    Connector.SetPosition(0, Connector.transform.position);
                    Connector.SetPosition(1, RightTargetPos.transform.position);
                    Connector.widthMultiplier = 0.001f;

                    LeftTargetPos.GetComponent<MeshRenderer>().enabled = false;
                    LeftTargetPos.GetComponent<TutLookAtPlayer>().enabled = false;
                    RightTargetPos.GetComponent<MeshRenderer>().enabled = true;
                    RightTargetPos.GetComponent<TutLookAtPlayer>().enabled = true;
                }
                else
                {
                    // With nothing hovered, zero points and zero width hide the line, and both
                    // markers are switched off.
                    Connector.positionCount = 0;
                    Connector.widthMultiplier = 0;

                    LeftTargetPos.GetComponent<MeshRenderer>().enabled = false;
                    LeftTargetPos.GetComponent<TutLookAtPlayer>().enabled = false;
                    RightTargetPos.GetComponent<MeshRenderer>().enabled = false;
                    RightTargetPos.GetComponent<TutLookAtPlayer>().enabled = false;
                }
            }
        }
    }
}
