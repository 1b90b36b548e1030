/*
 * Drives hand-based menu pointing: each hand casts a sphere from the head through its palm, marks
 * the struck orb or panel as hovered, and grabs the hovered orb on an index-trigger press so it
 * follows that hand's orbTransform. The held orb sits in the static orb field, so both hands share
 * one held orb and a grab by either hand returns the previous one. A wrist flick or a sharp
 * downward shake below eye level returns the held orb. Touching the hands together moves the orb
 * to the other hand.
 */
using UnityEngine;
using DG.Tweening;

public class MenuHandBehavior : MonoBehaviour
{
    /// <summary>
    /// Static, so one switch pauses both hands; MenuLogic sets it true when the menu scene starts.
    /// </summary>
    public static bool Enable = true;
    public bool isLeftHand;
    /// <summary>
    /// Unit vector from head to palm; it keeps its last value on frames without hand tracking data.
    /// </summary>
    private Vector3 direction;
    public LayerMask layerMask;
    public Transform head;
    public Transform orbTransform;
    /// <summary>
    /// Shared by both hands: the orb currently held, or null.
    /// </summary>
    public static GameObject orb;
    public Transform otherHand;
    private GameObject currentHoveredOrb;
    private GameObject currentHoveredPanel;
    public float spherecastRadius = 0.1f;
    /// <summary>
    /// Stays set while the hands are close so the orb changes hands once per touch, not back and
    /// forth every frame.
    /// </summary>
    private bool stopDetectingSwap;
    /// <summary>
    /// While false, this hand neither points nor checks gestures; MenuSpellHandBehavior sets it
    /// true again after a throw.
    /// </summary>
    [HideInInspector]
    public bool UpdateHand = true;

    // Start is called before the first frame update
    void Start()
    { }

    // Update is called once per frame
    void Update()
    {
        if (!Enable || !UpdateHand)
        {
            return;
        }

        if (!isLeftHand)
        {
            if (OVRHandData.GetRightHand().HasHandData())
            {
                direction = (OVRHandData.GetRightHand().Palm.transform.position - head.position).normalized;
            }
        }
        else
        {
            if (OVRHandData.GetLeftHand().HasHandData())
            {
                direction = (OVRHandData.GetLeftHand().Palm.transform.position - head.position).normalized;
            }
        }

        DoMenuInteraction();
        CheckForDiscardGesture();

        // 0.02 is a squared distance, so hands within about 0.141 units count as touching. The
        // hand not holding the orb takes it and sets the other hand's flag, so that hand cannot
        // take it back in its own Update.
        if (Vector3.SqrMagnitude(otherHand.position - transform.position) < 0.02f)
        {
            if (!stopDetectingSwap && orb && orb.GetComponent<MenuBallBehavior>().followObject != orbTransform)
            {
                orb.GetComponent<MenuBallBehavior>().followObject = orbTransform;
                otherHand.GetComponent<MenuHandBehavior>().stopDetectingSwap = true;
            }

            stopDetectingSwap = true;
        }
        else
        {
            stopDetectingSwap = false;
        }
    }

    /// <summary>
    /// Keeps currentHoveredOrb and currentHoveredPanel in step with the sphere cast hit, unhovering
    /// the old target whenever the target changes.
    /// </summary>
    private void DoMenuInteraction()
    {
        // When the hand's side axis (right, mirrored for the left hand) is within 90 degrees of
        // the pointing direction, all hover is cleared and nothing is cast.
        if (Vector3.Angle(isLeftHand ? -transform.right : transform.right, direction) < 90)
        {
            if (currentHoveredOrb)
            {
                currentHoveredOrb.GetComponent<MenuBallBehavior>().UnHover();
                currentHoveredOrb = null;
            }

            if (currentHoveredPanel != null)
            {
                currentHoveredPanel.GetComponent<MenuHoverPanel>().hovered = false;
                currentHoveredPanel = null;
            }

            return;
        }

        if (Physics.SphereCast(
            head.position,
            spherecastRadius, direction,
            out RaycastHit hit,
            maxDistance: 100, layerMask: layerMask,
            queryTriggerInteraction: QueryTriggerInteraction.UseGlobal))
        {
            float dist = hit.distance;

            MenuHoverPanel hoverPanel = hit.transform.gameObject.GetComponent<MenuHoverPanel>();

            if (currentHoveredOrb && (hoverPanel != null || !hit.transform.gameObject.GetComponent<MenuBallBehavior>()))
            {
                currentHoveredOrb.GetComponent<MenuBallBehavior>().UnHover();
                currentHoveredOrb = null;
            }

            // Panels take hover only while no hand holds an orb; otherwise a panel hit hovers
            // nothing.
            if (orb == null && hoverPanel != null)
            {
                hoverPanel.hovered = true;

                if (currentHoveredPanel && currentHoveredPanel != hit.transform.gameObject)
                {
                    currentHoveredPanel.GetComponent<MenuHoverPanel>().hovered = false;
                }

                currentHoveredPanel = hit.transform.gameObject;

                return;
            }

            MenuBallBehavior ballBehavior = hit.transform.gameObject.GetComponent<MenuBallBehavior>();

            // Reacts only to a newly hit orb, so the rumble and hover sound play once per orb, not
            // every frame.
            if (ballBehavior != null && currentHoveredOrb != hit.transform.gameObject && hoverPanel == null)
            {

                ballBehavior.Hover();

                if(isLeftHand)
                {
                    RFXManager.RumbleLeft(RFXManager.OnHoverBallClip);
                } else
                {
                    RFXManager.RumbleRight(RFXManager.OnHoverBallClip);
                }

                if (currentHoveredOrb)
                {
                    currentHoveredOrb.GetComponent<MenuBallBehavior>().UnHover();
                }

                if (currentHoveredPanel != null)
                {
                    currentHoveredPanel.GetComponent<MenuHoverPanel>().hovered = false;
                    currentHoveredPanel = null;
                }

                currentHoveredOrb = hit.transform.gameObject;

                SFXManager.PlayHover(this.gameObject);
            }
            if (isLeftHand)
            {
                // Grab needs the index trigger pressed this frame with the hand trigger not held;
                // an orb held by either hand is returned first.
                if (currentHoveredOrb != null
                    && OVRInput.GetDown(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Active)
                    && !OVRInput.Get(OVRInput.RawButton.LHandTrigger, OVRInput.Controller.Active))
                {
                    if (orb != null)
                    {
                        orb.GetComponent<MenuBallBehavior>().Return();
                    }

                    currentHoveredOrb.GetComponent<MenuBallBehavior>().Follow(orbTransform);

                    orb = currentHoveredOrb;

                    RFXManager.RumbleLeft(RFXManager.OnGrabBallClip);
                    SFXManager.PlayGrab(this.gameObject);
                }
            }
            else
            {
                if (currentHoveredOrb != null
                    && OVRInput.GetDown(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Active)
                    && !OVRInput.Get(OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Active))
                {
                    if (orb != null)
                    {
                        orb.GetComponent<MenuBallBehavior>().Return();
                    }

                    currentHoveredOrb.GetComponent<MenuBallBehavior>().Follow(orbTransform);

                    orb = currentHoveredOrb;

                    RFXManager.RumbleRight(RFXManager.OnGrabBallClip);
                    SFXManager.PlayGrab(this.gameObject);
                }
            }
        }
        else
        {
            if (currentHoveredOrb)
            {
                currentHoveredOrb.GetComponent<MenuBallBehavior>().UnHover();
            }

            currentHoveredOrb = null;

            if (currentHoveredPanel != null)
            {
                currentHoveredPanel.GetComponent<MenuHoverPanel>().hovered = false;
                currentHoveredPanel = null;
            }
        }
    }

    private void CheckForDiscardGesture()
    {
        if (orb == null)
        {
            return;
        }

        Vector3 angularvelocity = OVRInput.GetLocalControllerAngularVelocity(isLeftHand ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch);
        // Flick test on z angular velocity: past 20 either way, or past 18 in a hand-specific
        // direction. Example: z = -19 discards for the left hand but not the right, where |-19| <
        // 20 and -19 is not above 18.
        if (Mathf.Abs(angularvelocity.z) > 20f
            || (isLeftHand && angularvelocity.z < -18f)
            || (!isLeftHand && angularvelocity.z > 18f))
        {
            orb.GetComponent<MenuBallBehavior>().Return();
            SFXManager.PlayDiscard(this.gameObject);
            orb = null;

            if (isLeftHand)
            {
                RFXManager.RumbleLeft(RFXManager.OnFlickReturnBallClip);
            }
            else
            {
                RFXManager.RumbleRight(RFXManager.OnFlickReturnBallClip);
            }
        }

        Vector3 acceleration = OVRInput.GetLocalControllerAcceleration(isLeftHand ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch);
        // The orb check skips this after a flick already returned the orb this frame. Example:
        // acceleration (0, -30, 5) gives -y = 30 > 25 and a dot with down near 0.99, so it
        // discards if the hand is below eye height.
        if (orb != null
            && -acceleration.y > 25f)
        {
            // Requires the acceleration within about 37 degrees of straight down.
            if (Vector3.Dot(acceleration.normalized, Vector3.down) < 0.8f)
            {
                return;
            }

            if (transform.position.y > OVRHandData.centerEye.position.y)
            {
                return;
            }

            orb.GetComponent<MenuBallBehavior>().Return();
            SFXManager.PlayDiscard(this.gameObject);
            orb = null;

            if (isLeftHand)
            {
                RFXManager.RumbleLeft(RFXManager.OnFlickReturnBallClip);
            }
            else
            {
                RFXManager.RumbleRight(RFXManager.OnFlickReturnBallClip);
            }
        }
    }
}
