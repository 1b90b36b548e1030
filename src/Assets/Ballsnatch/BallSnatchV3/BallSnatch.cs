/*
 * Lets one hand take the orb held by the other hand when the orb enters this hand's detector
 * trigger, with one BallSnatch on each hand. SetHand links the pair and must run before any
 * trigger, since the handler reads both hands and the partner script. A snatch moves the other
 * hand's first held element into this hand's list, hands the orb over by bouncing or parenting it,
 * and recolours its rim. The two scripts then take turns: the snatcher is blocked and its partner
 * re-enabled.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;
public class BallSnatch : MonoBehaviour {
    public Transform DetectorTransform { set; get; }
    public bool CanSnatchOtherBall { set; get; }
    /// <summary>
    /// Set by the partner script; while true, triggers here are ignored until the partner's Update
    /// sees the detectors separate.
    /// </summary>
    public bool PauseSnatchingDueToDistance { set; get; }
    private Transform HandPivotTransform;
    private L_HandMovementV2 leftHand;
    private R_HandMovementV2 rightHand;

    BallSnatch otherSnatchScript;
    bool isLeft;
    /// <summary>
    /// True while this script watches detector separation on behalf of a paused partner.
    /// </summary>
    bool isDoingDistanceCheck;

    // Use this for initialization
    void Start() {
        DetectorTransform = transform.FindRecurse("SpellPosition");
        HandPivotTransform = transform.FindRecurse("HandPivot");
        CanSnatchOtherBall = true;
        PauseSnatchingDueToDistance = false;
    }

    public BallSnatch SetHand(L_HandMovementV2 hand) {
        leftHand = hand;
        rightHand = leftHand.RightHandMovement;
        isLeft = true;
        otherSnatchScript = rightHand.GetComponent<BallSnatch>();
        return this;
    }

    public BallSnatch SetHand(R_HandMovementV2 hand) {
        rightHand = hand;
        leftHand = rightHand.LeftHandMovement;
        isLeft = false;
        otherSnatchScript = leftHand.GetComponent<BallSnatch>();
        return this;
    }

    public void SetAbleToSnatchOther(bool flag) {
        CanSnatchOtherBall = flag;
    }

    void Update() {
        if (isDoingDistanceCheck)
            if (Vector3.SqrMagnitude(DetectorTransform.position - otherSnatchScript.DetectorTransform.position) > 0.07f) {
                isDoingDistanceCheck = false;
                otherSnatchScript.PauseSnatchingDueToDistance = false;
            }
    }

    public void OnChildTriggerEnter(GameObject child, Collider other) {
        if (!enabled)
            return;
        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerShield") || other.gameObject.layer == LayerMask.NameToLayer("EnemyShield"))
            return;

        // A side that just snatched stays blocked until its partner snatches back and sets this
        // flag true again.
        if (PauseSnatchingDueToDistance || !CanSnatchOtherBall)
            return;

        // An orb that is already first in this hand's list is not taken again.
        if (isCurrentlyHolding(other.gameObject))
            return;

        // Every collider that passes the shield-layer test is expected to carry BallBehaviour;
        // orbs already shot are left alone.
        if (other.GetComponent<BallBehaviour>().IsShot())
            return;
        if (isLeft)
        {
            // Nothing to snatch when the other hand's list is empty; the element moved later is
            // always index 0 of that list.
            if (rightHand.GetHeldElements().Count == 0)
                return;
            leftHand.ResetFromHover(leftHand.CurrentHoveringObject);
        }
        else
        {
            if (leftHand.GetHeldElements().Count == 0)
                return;
            rightHand.ResetFromHover(rightHand.CurrentHoveringObject);
        }
        other.GetComponent<ShowOrbDescription>().Disable();
        if (other.GetComponent<BallBounce>())
        {
            other.GetComponent<BallBounce>().MakeBallBounce(HandPivotTransform.gameObject);
            other.GetComponent<BallMerge>().SetIsLeft(isLeft);
            if (isLeft)
            {
                other.GetComponent<ShowOrbDescription>().Enable(leftHand);
                leftHand.GetHeldElements().Add(rightHand.GetHeldElements()[0]);
                rightHand.GetHeldElements().Clear();
                leftHand.HeldOriginalPos = rightHand.HeldOriginalPos;
                ChangeOrbColorTo(other.gameObject, leftHand.SelectedColor);
            }
            else
            {
                other.GetComponent<ShowOrbDescription>().Enable(rightHand);
                rightHand.GetHeldElements().Add(leftHand.GetHeldElements()[0]);
                leftHand.GetHeldElements().Clear();
                rightHand.HeldOriginalPos = leftHand.HeldOriginalPos;
                ChangeOrbColorTo(other.gameObject, rightHand.SelectedColor);
            }
        }
        else
        {
            if (isLeft)
            {
                other.GetComponent<ShowOrbDescription>().Enable(leftHand);
                rightHand.HoldingSpell = false;
                leftHand.HoldingSpell = true;
                leftHand.GetHeldElements().Add(rightHand.GetHeldElements()[0]);
                rightHand.GetHeldElements().Clear();
            }
            else
            {
                other.GetComponent<ShowOrbDescription>().Enable(rightHand);
                leftHand.HoldingSpell = false;
                rightHand.HoldingSpell = true;
                rightHand.GetHeldElements().Add(leftHand.GetHeldElements()[0]);
                leftHand.GetHeldElements().Clear();
            }
            // Non-bouncing orbs are parented under the pivot's first child and slid to its origin
            // over 0.1 s.
            other.transform.parent = HandPivotTransform.transform.GetChild(0);
            other.transform.DOLocalMove(Vector3.zero, 0.1f).SetEase(Ease.InOutBounce);
        }

        CanSnatchOtherBall = false;
        otherSnatchScript.CanSnatchOtherBall = true;
        // Both scripts compare the same two hand objects, so the outcome is the same whichever
        // side snatches; only then is the partner paused and this side left to end the pause from
        // Update.
        if (rightHand.gameObject.GetInstanceID() < leftHand.gameObject.GetInstanceID()) {
            isDoingDistanceCheck = true;
            otherSnatchScript.PauseSnatchingDueToDistance = true;
        } else
            isDoingDistanceCheck = false;

        RFXManager.Rumble(RFXManager.OnSnatchClip);
    }
    private void ChangeOrbColorTo(GameObject orbObject, Color col) {

        Material projectileMat = orbObject.transform.GetChild(0).GetComponent<MeshRenderer>().material;

        // Stopping earlier tweens on the material keeps a quick second snatch from mixing colours
        // with the first; the rim flashes white for 0.1 s, then takes the hand colour over the
        // next 0.1 s.
        projectileMat.DOKill();
        projectileMat.DOColor(Color.white, "_RimColor", 0.1f);
        projectileMat.DOColor(col, "_RimColor", 0.1f).SetDelay(0.1f);
    }

    public void OnChildTriggerExit(GameObject child, Collider other) {

    }

    private bool isCurrentlyHolding(GameObject gameObject) {
        if (isLeft) {
            return leftHand.GetHeldElements().Count > 0 && leftHand.GetHeldElements()[0] as GameObject == gameObject;          
        } else {
            return rightHand.GetHeldElements().Count > 0 && rightHand.GetHeldElements()[0] as GameObject == gameObject;
        }
    }
}
