/*
 * Update runs the same steps each frame in a fixed order: the picked orb's arrival, then hover,
 * pick, discard and throw, each of the last four gated by a flag set through the SetBall methods.
 * A pick records the orb in heldElements and starts it towards HandPivot. When the orb comes
 * within 5 cm, FollowOrbToHand tells its BallMerge it has arrived, and a merge comes back through
 * CombineSuccessful, which marks HoldingSpell. A held primitive can only be put back or merged,
 * while a held spell can only be thrown, taking one charge of each modifier. Each hand reads the
 * other's list through OtherHand, so an orb held by either hand is neither hovered nor picked
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;

// What both player hands do with the orbs: hover one by a sphere cast from the head through the palm, pick it with the
// index trigger, put it back with a wrist flick or a downward shake, throw a held spell with a swing, and keep the
// support modifiers for the next throws. L_HandMovementV2 and R_HandMovementV2 add what only one side is asked for.
public abstract class HandMovementV2 : MonoBehaviour
{
    public LayerMask layerMask;
    public float spherecastRadius = 0.1f;
    public Color HoverColor = new Color(1f, 0.86f, 0f, 1f);
    public Color SelectedColor = new Color(0.3f, 0.8f, 1f, 1f);
    public GameObject PickErrorPrefab;
    public GameObject ThrowErrorPrefab;

    public GameObject CurrentHoveringObject { get; private set; }
    /// <summary>
    /// The world position the orb had when picked. Discard tweens the orb back there.
    /// </summary>
    public Vector3 HeldOriginalPos { get; set; }
    public bool HoldingSpell { get; set; }

    protected Transform HandPivot;
    protected Transform SpellPosition;
    protected ElementSpawner elementManager;
    /// <summary>
    /// These flags gate Update's steps. Hovering, picking, discarding and throwing start enabled.
    /// </summary>
    protected bool ballPicking = true;
    bool ballDiscarding = true;
    bool ballThrowing = true;
    bool ballHovering = true;

    /// <summary>
    /// Compared squared in FollowOrbToHand: 0.05² = 0.0025, which is 5 cm.
    /// </summary>
    const float ReachedHandDistance = 0.05f;
    const float ThrowThreshold = 1.15f;

    /// <summary>
    /// The first entry is the held primitive or spell. GetHeldElements returns this same list, not
    /// a copy.
    /// </summary>
    ArrayList heldElements = new ArrayList();
    /// <summary>
    /// Holds at most one modifier per type, because AddModifier replaces by type.
    /// </summary>
    List<BaseModifier> modifiers = new List<BaseModifier>();
    /// <summary>
    /// A picked primitive still on its way to HandPivot. It is cleared on arrival, on discard and
    /// on combine.
    /// </summary>
    GameObject orbMovingToHand;
    GameObject currentAlert;
    /// <summary>
    /// The last head-to-palm direction. It is kept from an earlier frame while the hand has no
    /// bones, and is zero until the first one.
    /// </summary>
    Vector3 direction;
    /// <summary>
    /// The controller speed on the last frame on which something was held.
    /// </summary>
    float lastSpeed;

    protected abstract bool IsLeftHand { get; }
    protected abstract HandMovementV2 OtherHand { get; }
    protected abstract Transform Palm { get; }
    protected abstract SupportDisplay Display { get; }
    protected abstract void EnableMerge(BallMerge merge);
    protected abstract void EnableDescription(ShowOrbDescription description);

    protected virtual void Awake()
    {
        HandPivot = transform.FindRecurse("HandPivot");
        SpellPosition = transform.FindRecurse("SpellPosition");
        elementManager = GameObject.Find("ElementManager").GetComponent<ElementSpawner>();
    }

    protected virtual void Update()
    {
        // Runs whatever the flags are, so a merge still learns that its orb arrived while picking
        // is switched off.
        FollowOrbToHand();

        if (ballHovering)
        {
            DoHover();
        }

        if (ballPicking)
        {
            CheckForPick();
        }

        if (ballDiscarding)
        {
            CheckForDiscardGesture();
        }

        if (ballThrowing)
        {
            CheckForThrowGesture();
        }
    }

    public ArrayList GetHeldElements()
    {
        return heldElements;
    }

    public Transform GetSpellPositionObject()
    {
        return SpellPosition;
    }

    public void ResetFromHover(GameObject hovered)
    {
        // An orb held by either hand keeps its selected rim and is not turned white.
        if (hovered && !IsHeld(hovered) && !OtherHand.IsHeld(hovered))
        {
            SetRimColor(hovered, Color.white);
        }

        CurrentHoveringObject = null;
    }

    public void SetBallPicking(bool b)
    {
        ballPicking = b;
    }

    public void SetBallSnatching(bool b)
    {
        // Switches the BallSnatch component itself, not a flag checked in Update.
        GetComponent<BallSnatch>().enabled = b;
    }

    public void SetBallDiscarding(bool b)
    {
        ballDiscarding = b;
    }

    public void SetBallThrowing(bool b)
    {
        ballThrowing = b;
    }

    public void SetBallHovering(bool b)
    {
        ballHovering = b;

        if (!b)
        {
            ResetFromHover(CurrentHoveringObject);
        }
    }

    // The two primitives became one spell: this hand now holds its copy of it.
    public void CombineSuccessful(GameObject spell)
    {
        heldElements.Clear();
        heldElements.Add(spell);
        HoldingSpell = true;
        orbMovingToHand = null;

        spell.layer = LayerMask.NameToLayer("Mergable Element Orbs");
        // The spell goes under HandPivot's first child at unit scale and moves to its origin over
        // 0.1 s. Clearing orbMovingToHand above stops FinishedMoving from being called on the old
        // primitive.
        spell.transform.SetParent(HandPivot.GetChild(0));
        spell.transform.localScale = Vector3.one;
        spell.transform.DOLocalMove(Vector3.zero, 0.1f).SetEase(Ease.InOutBounce);

        EnableDescription(spell.GetComponent<ShowOrbDescription>());
        GetComponent<BallSnatch>().SetAbleToSnatchOther(false);
    }

    // Both hands get the same modifier; it goes on the spells this player throws until its charges are used up.
    public virtual void AddModifier(BaseModifier modifier)
    {
        // A second modifier of a type already held replaces the first and its charges, and goes to
        // the end of the list.
        modifiers.RemoveAll(m => m.type == modifier.type);
        modifiers.Add(modifier);
    }

    protected bool IsHeld(GameObject orb)
    {
        return heldElements.Contains(orb);
    }

    // The primitive a hand holds once it has come to the hand, else null.
    protected static GameObject GetArrivedPrimitive(HandMovementV2 hand)
    {
        if (hand.heldElements.Count == 0 || hand.HoldingSpell)
        {
            return null;
        }

        GameObject orb = hand.heldElements[0] as GameObject;
        // A primitive still in flight counts as not arrived.
        return orb == hand.orbMovingToHand ? null : orb;
    }

    static bool IsClient()
    {
        // With no network manager, the player counts as not a client, so it takes the blue side.
        return MyNetworkManager.GetInstance() && !MyNetworkManager.GetInstance().IsServer();
    }

    OVRInput.Controller Controller
    {
        get { return IsLeftHand ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch; }
    }

    void Rumble(OVRHapticsClip clip)
    {
        if (IsLeftHand)
        {
            RFXManager.RumbleLeft(clip);
        }
        else
        {
            RFXManager.RumbleRight(clip);
        }
    }

    static void SetRimColor(GameObject orb, Color color)
    {
        // DOKill stops the material's earlier colour tween, so quick hover changes don't fight
        // over _RimColor.
        Material material = orb.transform.GetChild(0).GetComponent<MeshRenderer>().material;
        material.DOKill();
        material.DOColor(color, "_RimColor", 0.1f);
    }

    // An element orb of this player's side that lies on its holder.
    bool CanPick(GameObject orb)
    {
        BallBehaviour ball = orb.GetComponent<BallBehaviour>();

        if (!ball || !orb.GetComponent<BallBounce>() || ball.IsShot())
        {
            return false;
        }

        if (IsHeld(orb) || OtherHand.IsHeld(orb))
        {
            return false;
        }

        // A client picks red orbs, and a server or offline player picks blue ones.
        return IsClient() ? ball.IsRedOrb : ball.IsBlueOrb;
    }

    void DoHover()
    {
        OVRHandData handData = IsLeftHand ? OVRHandData.GetLeftHand() : OVRHandData.GetRightHand();
        Transform head = OVRHandData.centerEye;

        if (handData.HasHandData())
        {
            direction = (handData.Palm.position - head.position).normalized;
        }

        // The palm is turned towards the face: the player looks at the orb in it, not at the holders
        if (Vector3.Angle(IsLeftHand ? -Palm.right : Palm.right, direction) < 90)
        {
            ResetFromHover(CurrentHoveringObject);
            return;
        }

        GameObject hovered = null;
        RaycastHit hit;
        // A sphere of radius spherecastRadius is cast from the head along the head-to-palm
        // direction for up to 100 units. The object hit must also pass CanPick.
        if (Physics.SphereCast(head.position, spherecastRadius, direction, out hit, 100f, layerMask)
            && CanPick(hit.transform.gameObject))
        {
            hovered = hit.transform.gameObject;
        }

        // The same result as last frame gives no new colour, rumble or sound, so the feedback
        // fires once per newly hovered orb.
        if (hovered == CurrentHoveringObject)
        {
            return;
        }

        ResetFromHover(CurrentHoveringObject);

        if (!hovered)
        {
            return;
        }

        CurrentHoveringObject = hovered;
        SetRimColor(hovered, HoverColor);
        Rumble(RFXManager.OnHoverBallClip);
        SFXManager.PlayHover(gameObject);
    }

    void CheckForPick()
    {
        if (!CurrentHoveringObject)
        {
            return;
        }

        // Counts only on the frame the index trigger goes down, and only while that hand's grip
        // trigger is up.
        bool pressed = IsLeftHand
            ? OVRInput.GetDown(OVRInput.RawButton.LIndexTrigger) && !OVRInput.Get(OVRInput.RawButton.LHandTrigger)
            : OVRInput.GetDown(OVRInput.RawButton.RIndexTrigger) && !OVRInput.Get(OVRInput.RawButton.RHandTrigger);

        if (!pressed)
        {
            return;
        }

        // A hand already holding something shows the pick error instead of taking a second orb.
        if (heldElements.Count > 0)
        {
            ShowAlert(PickErrorPrefab);
            return;
        }

        PickUp(CurrentHoveringObject);
    }

    void PickUp(GameObject orb)
    {
        CurrentHoveringObject = null;

        // Stops tweens on the orb's transform, such as a return move started by an earlier
        // Discard.
        orb.transform.DOKill();
        heldElements.Add(orb);
        // Recorded before BallBounce moves the orb, so Discard can send it back where it lay.
        HeldOriginalPos = orb.transform.position;
        HoldingSpell = false;
        orb.layer = LayerMask.NameToLayer("Mergable Element Orbs");

        // BallBounce is given HandPivot, and FollowOrbToHand then waits for the orb to come within
        // 5 cm of it.
        orb.GetComponent<BallBounce>().MakeBallBounce(HandPivot.gameObject);
        EnableMerge(orb.GetComponent<BallMerge>());
        EnableDescription(orb.GetComponent<ShowOrbDescription>());
        orbMovingToHand = orb;

        elementManager.PickedUpElement(orb);
        SetRimColor(orb, SelectedColor);
        GetComponent<BallSnatch>().SetAbleToSnatchOther(false);

        Rumble(RFXManager.OnGrabBallClip);
        SFXManager.PlayGrab(gameObject);
    }

    // BallMerge waits for the picked orb to arrive before it merges; a snatched orb is awaited by the other hand.
    void FollowOrbToHand()
    {
        if (!orbMovingToHand)
        {
            return;
        }

        // If the other hand has taken the orb, that hand inherits the wait, so FinishedMoving is
        // still called once.
        if (!IsHeld(orbMovingToHand))
        {
            if (OtherHand.IsHeld(orbMovingToHand))
            {
                OtherHand.orbMovingToHand = orbMovingToHand;
            }

            orbMovingToHand = null;
            return;
        }

        if ((orbMovingToHand.transform.position - HandPivot.position).sqrMagnitude < ReachedHandDistance * ReachedHandDistance)
        {
            orbMovingToHand.GetComponent<BallMerge>().FinishedMoving();
            orbMovingToHand = null;
        }
    }

    void CheckForDiscardGesture()
    {
        // Only a primitive can be put back, whether it has arrived or not, and never while it is
        // merging.
        if (heldElements.Count == 0 || HoldingSpell)
        {
            return;
        }

        GameObject orb = heldElements[0] as GameObject;

        if (orb.GetComponent<BallMerge>().IsMerging())
        {
            return;
        }

        Vector3 angularVelocity = OVRInput.GetLocalControllerAngularVelocity(Controller);
        // Either a roll over 20 in either direction, or over 18 in the hand's own direction. For
        // the left hand, z = -19 counts, z = 19 does not, and z = 21 does.
        bool flick = Mathf.Abs(angularVelocity.z) > 20f
            || (IsLeftHand && angularVelocity.z < -18f)
            || (!IsLeftHand && angularVelocity.z > 18f);

        Vector3 accel = OVRInput.GetLocalControllerAcceleration(Controller);
        // Acceleration over 25 pointing downward within about 37 degrees of straight down (a dot
        // product of at least 0.8), with the hand no higher than the head.
        bool shake = -accel.y > 25f
            && Vector3.Dot(accel.normalized, Vector3.down) >= 0.8f
            && transform.position.y <= OVRHandData.centerEye.position.y;

        if (flick || shake)
        {
            Discard(orb);
        }
    }

    void Discard(GameObject orb)
    {
        heldElements.Clear();
        orbMovingToHand = null;

        orb.GetComponent<ShowOrbDescription>().Disable();
        orb.transform.Find("Holder").DOKill();
        orb.GetComponent<BallBounce>().StopBouncing();
        // The orb leaves the layer set at pick and goes back to its side's orb layer.
        orb.layer = LayerMask.NameToLayer(IsClient() ? "Red Orbs" : "Blue Orbs");
        orb.transform.DOMove(HeldOriginalPos, 0.5f).SetEase(Ease.OutQuad);
        SetRimColor(orb, Color.white);

        elementManager.ReturnedElement(orb);
        GetComponent<BallSnatch>().SetAbleToSnatchOther(true);

        SFXManager.PlayDiscard(gameObject);
        Rumble(RFXManager.OnFlickReturnBallClip);
    }

    // A swing whose speed is still rising, but not by a jerk (the "Throw Threshold" setting), away from the face.
    void CheckForThrowGesture()
    {
        if (heldElements.Count == 0)
        {
            return;
        }

        Vector3 localVelocity = OVRInput.GetLocalControllerVelocity(Controller);
        float speed = localVelocity.magnitude;
        // The tracking-space velocity turned into world space, used both for the direction test
        // and for the throw itself.
        Vector3 throwVelocity = OVRHandData.trackingSpace.localToWorldMatrix.MultiplyVector(localVelocity);
        Transform head = OVRHandData.centerEye;

        // The speed must rise from last frame, but by less than a factor of 1.15 × (1.4 − 0.5 ×
        // setting), exceed 2.5, and point away from the face. With the setting at 0 the factor is
        // 1.61, so from a last speed of 2.0 any speed between 2.5 and 3.22 throws. With the
        // setting at 1 the factor is 1.035.
        if (speed > lastSpeed
            && speed < lastSpeed * (ThrowThreshold * (1.4f - PlayerPrefs.GetFloat("Throw Threshold") * 0.5f))
            && speed > 2.5f
            && Vector3.Dot(-head.forward, throwVelocity) < 0.0f)
        {
            GameObject held = heldElements[0] as GameObject;

            if (HoldingSpell)
            {
                Throw(held, throwVelocity);
            }
            else if (!held.GetComponent<BallMerge>().IsMerging() && !currentAlert)
            {
                ShowAlert(ThrowErrorPrefab);
            }
        }

        lastSpeed = speed;
    }

    void Throw(GameObject spell, Vector3 throwVelocity)
    {
        heldElements.Clear();
        HoldingSpell = false;

        spell.GetComponent<ShowOrbDescription>().Disable();
        spell.transform.DOKill();
        spell.transform.SetParent(null);
        SphereCollider sphereCollider = spell.GetComponent<SphereCollider>();
        // Unparented so it flies in world space, and its collider radius doubles over 0.1 s.
        DOTween.To(() => sphereCollider.radius, x => sphereCollider.radius = x, sphereCollider.radius * 2f, 0.1f);

        BallBehaviour ball = spell.GetComponent<BallBehaviour>();
        ball.OwnerTag = IsClient() ? "Enemy" : "Player";
        ApplyModifiers(ball);
        ball.Throw(throwVelocity, LayerMask.NameToLayer(IsClient() ? "Red Orbs" : "Blue Orbs"), !IsLeftHand, false);

        GetComponent<BallSnatch>().SetAbleToSnatchOther(true);
    }

    // Each throw uses one charge of every modifier this player holds; a spent one leaves both hands and the display.
    void ApplyModifiers(BallBehaviour ball)
    {
        // Loops over a copy because spent modifiers are removed inside the loop. The ball gets a
        // clone, while this hand's own instance loses the charge. A modifier with 2 charges stays
        // after its first throw and is removed after its second.
        foreach (BaseModifier modifier in modifiers.ToArray())
        {
            ball.AddModifier(modifier.Clone());

            if (--modifier.charges > 0)
            {
                continue;
            }

            modifiers.Remove(modifier);
            OtherHand.modifiers.Remove(modifier);
            Display.HideModifier(modifier);
        }
    }

    void ShowAlert(GameObject alertPrefab)
    {
        if (alertPrefab == null)
        {
            Debug.Log("Alert prefab not set");
            return;
        }

        Transform playerHead = OVRHandData.centerEye;

        // Only one alert is shown at a time, so the previous one is closed first.
        if (currentAlert)
        {
            currentAlert.GetComponent<ThrowAlert>().CloseAlert();
        }

        currentAlert = Instantiate(alertPrefab);
        // Placed 0.2 above the spell position, with its forward axis turned towards the head.
        currentAlert.transform.position = SpellPosition.position + Vector3.up * 0.2f;
        currentAlert.transform.LookAt(playerHead);
    }
}
