/*
 * Fills the hand-specific hooks of HandMovementV2 for the left side: the left palm, the right hand
 * as its partner, and a SupportDisplay borrowed from the right hand, which owns it. Awake first
 * runs the base setup, then finds the sibling RightHandAnchor and the scene's GestureShield2, and
 * registers itself with its own BallSnatch. The remaining members are plain getters and setters
 * for state that other scripts read and change.
 */
using UnityEngine;

// The player's left hand (on LeftHandAnchor). Besides the orbs it keeps the merge error shown between the hands and
// the switch of the shield gesture.
public class L_HandMovementV2 : HandMovementV2
{
    public Transform leftPalm;
    public GameObject MergeErrorPrefab;

    public R_HandMovementV2 RightHandMovement { get; private set; }

    public ElementSpawner ElementManager
    {
        get { return elementManager; }
    }

    GameObject currentMergingError;
    GestureShield2 shieldGesture;
    bool shieldAbility = true;

    protected override bool IsLeftHand
    {
        get { return true; }
    }

    protected override HandMovementV2 OtherHand
    {
        get { return RightHandMovement; }
    }

    protected override Transform Palm
    {
        get { return leftPalm; }
    }

    protected override SupportDisplay Display
    {
        // Reads through the right hand, so it gives a usable display only once the right hand's
        // Awake has found its SupportDisplay.
        get { return RightHandMovement.GetSupportDisplay(); }
    }

    protected override void Awake()
    {
        base.Awake();
        RightHandMovement = transform.parent.Find("RightHandAnchor").GetComponent<R_HandMovementV2>();
        shieldGesture = FindObjectOfType<GestureShield2>();
        GetComponent<BallSnatch>().SetHand(this);
    }

    protected override void EnableMerge(BallMerge merge)
    {
        merge.Enable(this);
    }

    protected override void EnableDescription(ShowOrbDescription description)
    {
        description.Enable(this);
    }

    public bool GetBallPicking()
    {
        return ballPicking;
    }

    public GameObject GetCurrentMergingError()
    {
        return currentMergingError;
    }

    public void SetCurrentMergingError(GameObject error)
    {
        currentMergingError = error;
    }

    public void SetShieldAbility(bool b)
    {
        shieldAbility = b;
    }

    public bool GetShieldAbility()
    {
        return shieldAbility;
    }

    public GestureShield2 GetShieldGesture()
    {
        return shieldGesture;
    }
}
