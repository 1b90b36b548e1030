/*
 * Fills the hand-specific hooks of HandMovementV2 for the right side and owns the SupportDisplay
 * that both hands report to. Awake finds the left hand and the child SupportDisplay, then hands
 * itself to that display. Modifier and combine events are forwarded to the display. Each frame,
 * after the base update, it checks whether both hands hold an arrived primitive and spawns or
 * hides a floating tip between them.
 */
using UnityEngine;

// The player's right hand (on RightHandAnchor). It carries the SupportDisplay of the modifiers and tells it about the
// merges; it also shows the combination tip over two held primitives.
public class R_HandMovementV2 : HandMovementV2
{
    public Transform rightPalm;
    public GameObject CombinationTipPrefab;

    public L_HandMovementV2 LeftHandMovement { get; private set; }

    SupportDisplay supportDisplay;
    GameObject combinationTip;
    GameObject tipLeftOrb;
    GameObject tipRightOrb;

    protected override bool IsLeftHand
    {
        get { return false; }
    }

    protected override HandMovementV2 OtherHand
    {
        get { return LeftHandMovement; }
    }

    protected override Transform Palm
    {
        get { return rightPalm; }
    }

    protected override SupportDisplay Display
    {
        get { return supportDisplay; }
    }

    protected override void Awake()
    {
        base.Awake();
        LeftHandMovement = transform.parent.Find("LeftHandAnchor").GetComponent<L_HandMovementV2>();
        GetComponent<BallSnatch>().SetHand(this);
        supportDisplay = transform.Find("SupportDisplay").GetComponent<SupportDisplay>();
        supportDisplay.ReachOut(this);
    }

    void Start()
    {
        // Resets ShowCombinationTip's shared counter, which NeedToShow consults before a new tip
        // is spawned.
        ShowCombinationTip.ResetCounter();
    }

    protected override void Update()
    {
        base.Update();
        UpdateCombinationTip();
    }

    protected override void EnableMerge(BallMerge merge)
    {
        merge.Enable(this);
    }

    protected override void EnableDescription(ShowOrbDescription description)
    {
        description.Enable(this);
    }

    public SupportDisplay GetSupportDisplay()
    {
        return supportDisplay;
    }

    public override void AddModifier(BaseModifier modifier)
    {
        base.AddModifier(modifier);
        supportDisplay.AddModifier(modifier);
    }

    public void ModifierReachedHand(BaseModifier modifier)
    {
        supportDisplay.ModifierReachedHand(modifier);
    }

    public void CombineInRange()
    {
        HideCombinationTip();
        supportDisplay.CombineInRange();
    }

    public void CombineOutOfRange()
    {
        supportDisplay.CombineOutOfRange();
    }

    public void CombineStarted()
    {
        HideCombinationTip();
        supportDisplay.DoSupportAnimation();
    }

    // Once a primitive has come to each hand, name what they would make together (shown once per pair).
    void UpdateCombinationTip()
    {
        GameObject leftOrb = GetArrivedPrimitive(LeftHandMovement);
        GameObject rightOrb = GetArrivedPrimitive(this);

        // Unity's bool test also treats destroyed objects as missing. Forgetting the pair here
        // means the same two orbs, held again later, count as a new pair and can get a tip again.
        if (!leftOrb || !rightOrb)
        {
            HideCombinationTip();
            tipLeftOrb = null;
            tipRightOrb = null;
            return;
        }

        // For the pair already shown nothing is spawned again. When NeedToShow is false the pair
        // is not recorded, so a later frame where it turns true still shows a tip for that pair.
        if ((leftOrb == tipLeftOrb && rightOrb == tipRightOrb) || !ShowCombinationTip.NeedToShow())
        {
            return;
        }

        tipLeftOrb = leftOrb;
        tipRightOrb = rightOrb;

        if (CombinationTipPrefab == null)
        {
            Debug.Log("CombinationTipPrefab not set");
            return;
        }

        HideCombinationTip();
        Transform playerHead = OVRHandData.centerEye;
        Vector3 between = (LeftHandMovement.GetSpellPositionObject().position + SpellPosition.position) * 0.5f;

        combinationTip = Instantiate(CombinationTipPrefab);
        combinationTip.transform.position = between + Vector3.up * 0.2f;
        // The tip's forward axis points from the head to the tip, that is, away from the viewer.
        // With the head at the origin and the tip at (0, 1.2, 0.5), forward is (0, 1.2, 0.5)
        // normalised.
        combinationTip.transform.rotation = Quaternion.LookRotation(combinationTip.transform.position - playerHead.position);
        combinationTip.GetComponent<ShowCombinationTip>().FadeIn(leftOrb, rightOrb);
    }

    void HideCombinationTip()
    {
        if (combinationTip)
        {
            combinationTip.GetComponent<ShowCombinationTip>().FadeOut();
            // Only the reference is dropped and FadeOut handles the object, so calling this again
            // with no tip does nothing.
            combinationTip = null;
        }
    }
}
