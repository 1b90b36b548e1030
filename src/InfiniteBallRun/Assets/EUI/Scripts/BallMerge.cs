/*
 * Runs the two-orb combine interaction: when two balls' triggers overlap, the one with the lower
 * instance ID takes charge and spawns the header and the left and right box markers. Each frame
 * the lead ball maps the distance between the balls to a 0–1 closeness value that drives haptics,
 * jitter, the percentage text and the marker placement. At 1 the merge starts: both balls are
 * pulled to the midpoint of their follow targets, and a 0.5 s timer ends in DoCombination.
 * DoCombination builds one combined spell per hand, records the type in the shared MergeCount, and
 * destroys both balls. Leaving the trigger before the merge starts fades the markers out in red.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;

/// <summary>
/// Both balls of a pair run this script, but only the lead ball (isInCharge) owns the UI objects
/// and drives Update; the other ball is only moved and jittered by it.
/// </summary>
public class BallMerge : MonoBehaviour {
    Transform thisBallHolder;
    Transform otherBallHolder;
    Transform otherBallObject;
    /// <summary>
    /// True from a ball-to-ball OnTriggerEnter until any OnTriggerExit other than "SpellPosition";
    /// Update does nothing while it is false.
    /// </summary>
    bool isCheckingForMerging;
    /// <summary>
    /// Set only on the ball of the pair with the smaller instance ID, so exactly one of the two
    /// runs the per-frame merge logic.
    /// </summary>
    bool isInCharge;
    bool isLeft;
    bool isMovingToHand;
    bool isDoingMerge;
    /// <summary>
    /// Set once the second step of CombinationTimer completes; from then on both balls snap to the
    /// midpoint each frame instead of easing toward it.
    /// </summary>
    bool stickToMidpoint;
    bool isCollidingWithAnotherBall;// When the ball first starts moving, it sometimes forgets the event happened
    /// <summary>
    /// Shared by every instance and indexed by the bitwise OR of the two merged types, so a
    /// combined value must stay within 0–6.
    /// </summary>
    static int[] MergeCount = new int[7];

    /// <summary>
    /// Allocated only when this ball takes charge in OnTriggerEnter; PopulateClip and
    /// DoControllerVibration need it to exist.
    /// </summary>
    byte[] vibrationClipSample;
    const int VibrationClipLength = 10;
    Collider lastCollidedBall;

    public GameObject CombinationHeader1;
    public GameObject CombinationHeader2;
    public GameObject CombinationLeftPrefab;
    public GameObject CombinationRightPrefab;
    GameObject CombinationHeaderObject;
    GameObject CombinationLeftObject;
    GameObject CombinationRightObject;
    /// <summary>
    /// Hand-side targets taken from BallBounce when the merge starts; their midpoint is where both
    /// balls converge during the merge.
    /// </summary>
    Transform LeftFollowObject;
    Transform RightFollowObject;
    GameObject CombinationEffect;

    TextMesh OutputTextMesh;

    public GameObject CombinationEffectVFX;

    R_HandMovementV2 rHandMovement;
    L_HandMovementV2 lHandMovement;
    CombinationChatter LeftCombinationChatterScript;
    CombinationChatter RightCombinationChatterScript;

    /// <summary>
    /// Acts as a 0.5 s delay before DoCombination; it holds no real motion.
    /// </summary>
    Sequence CombinationTimer;

    void Start() {
        // The partner's holder is later taken as GetChild(0), so that child must be this same
        // "Holder" for the jitter to move the right object.
        thisBallHolder = transform.Find("Holder");
        CombinationTimer = DOTween.Sequence();
    }

    /// <summary>
    /// Returns the live static array, not a copy; ResetMergeCounter replaces it, so callers holding
    /// the old reference keep stale counts.
    /// </summary>
    public static int[] GetMergeCount() { return MergeCount; }
    public static void ResetMergeCounter() { MergeCount = new int[7]; }

    /// <summary>
    /// Binds both hand scripts from the right hand and marks the ball as right-side and still
    /// travelling, so trigger contacts are deferred until FinishedMoving.
    /// </summary>
    public void Enable(R_HandMovementV2 RHandMovement) {
        enabled = true;
        rHandMovement = RHandMovement;
        lHandMovement = rHandMovement.LeftHandMovement;
        isLeft = false;
        isMovingToHand = true;
    }

    /// <summary>
    /// Mirror of the right-hand overload: both hand scripts are reached through the left hand, and
    /// the ball is marked as left-side.
    /// </summary>
    public void Enable(L_HandMovementV2 LHandMovement) {
        enabled = true;
        lHandMovement = LHandMovement;
        rHandMovement = lHandMovement.RightHandMovement;
        isLeft = true;
        isMovingToHand = true;
    }

    /// <summary>
    /// Contacts made while moving returned early, so a still-overlapping partner is replayed by
    /// calling OnTriggerEnter on both balls, letting each pick its lead role again.
    /// </summary>
    public void FinishedMoving() {
        isMovingToHand = false;

        if (isCollidingWithAnotherBall && lastCollidedBall) {
            OnTriggerEnter(lastCollidedBall);
            lastCollidedBall.GetComponent<BallMerge>().OnTriggerEnter(GetComponent<SphereCollider>());
        }
    }

    public bool IsMerging() { return isDoingMerge; }
    /// <summary>
    /// Called by the lead ball on its partner; it keeps the partner's OnTriggerExit from tearing
    /// the merge down.
    /// </summary>
    public void SetToMerge() { isDoingMerge = true; }
    public void SetIsLeft(bool flag) { isLeft = flag; }

    void Update() {

        if (isCheckingForMerging && isInCharge) {
            // Squared distance, clamped below by 0.004 and above by the squared sum of the scaled
            // collider radii. Example: radii 0.5 at scale 0.1 give max 0.01; a gap of 0.1 gives
            // percentage 0, a squared gap of 0.007 gives 0.5, and any gap under about 0.063 gives
            // 1.
            float val = (otherBallObject.position - transform.position).sqrMagnitude;
            float max = transform.GetComponent<SphereCollider>().radius * transform.localScale.x + otherBallObject.GetComponent<SphereCollider>().radius * otherBallObject.localScale.x;
            max *= max;
            const float min = 0.004f;
            val = Mathf.Max(val, min);
            val = Mathf.Min(val, max);

            float percentage = 1f - (val - min) / (max - min);
            // Vibration strength is 0–20 per sample (percentage × 10 × 2); for example, 0.5
            // becomes 10.
            PopulateClip((byte)(percentage * VibrationClipLength * 2));
            DoControllerVibration();

            DoHolderVibration(percentage);
            UpdateHeaderText(percentage);
            UpdateHeaderTransform(percentage);




            // Once merging, each frame eases both balls 10% toward the midpoint of the two follow
            // targets until stickToMidpoint makes them snap there.
            if (isDoingMerge) {
                Vector3 mid = (LeftFollowObject.position + RightFollowObject.position) * 0.5f;
                if (stickToMidpoint) {
                    transform.position = mid;
                    otherBallObject.position = mid;
                } else {
                    transform.position = Vector3.Lerp(transform.position, mid, 0.1f);
                    otherBallObject.position = Vector3.Lerp(otherBallObject.position, mid, 0.1f);
                }

                CombinationEffect.transform.position = mid;

            } else if (percentage >= 1f && !isDoingMerge) {
                isDoingMerge = true;
                LeftCombinationChatterScript.RestartChatter(1f);
                RightCombinationChatterScript.RestartChatter(1f);

                // Stop all other spell descriptions
                GetComponent<ShowOrbDescription>().Disable();
                otherBallObject.GetComponent<ShowOrbDescription>().Disable();
                // Prevent balls from dying while merging
                otherBallObject.GetComponent<BallMerge>().SetToMerge();

                {
                    Transform BoxTransform = CombinationLeftObject.transform.Find("Box");
                    BoxTransform.DOKill();
                    Sequence seq = DOTween.Sequence();
                    seq.Append(BoxTransform.DOLocalRotate(new Vector3(0f, 0f, -45f), 0.05f, RotateMode.LocalAxisAdd).SetRelative().SetDelay(0.05f));
                    seq.Append(BoxTransform.DOLocalRotate(new Vector3(0f, 0f, -90f), 0.05f, RotateMode.LocalAxisAdd).SetRelative().SetDelay(0.05f));
                    seq.Append(BoxTransform.DOLocalRotate(new Vector3(0f, 0f, -135f), 0.05f, RotateMode.LocalAxisAdd).SetRelative().SetDelay(0.05f));
                    seq.Append(BoxTransform.DOLocalRotate(new Vector3(0f, 0f, 90f), 0.15f, RotateMode.LocalAxisAdd).SetRelative().SetDelay(0.05f));
                }

                {
                    Transform BoxTransform = CombinationRightObject.transform.Find("Box");
                    BoxTransform.DOKill();
                    Sequence seq = DOTween.Sequence();
                    seq.Append(BoxTransform.DOLocalRotate(new Vector3(0f, 0f, 45f), 0.05f, RotateMode.LocalAxisAdd).SetRelative().SetDelay(0.05f));
                    seq.Append(BoxTransform.DOLocalRotate(new Vector3(0f, 0f, 90f), 0.05f, RotateMode.LocalAxisAdd).SetRelative().SetDelay(0.05f));
                    seq.Append(BoxTransform.DOLocalRotate(new Vector3(0f, 0f, 135f), 0.05f, RotateMode.LocalAxisAdd).SetRelative().SetDelay(0.05f));
                    seq.Append(BoxTransform.DOLocalRotate(new Vector3(0f, 0f, -90f), 0.15f, RotateMode.LocalAxisAdd).SetRelative().SetDelay(0.05f));
                }

                // The markers sit on the balls, because UpdateHeaderTransform ran earlier this
                // frame, so this is the balls' current midpoint.
                Vector3 mid = (CombinationLeftObject.transform.position + CombinationRightObject.transform.position) * 0.5f;

                CombinationTimer = DOTween.Sequence();
                // Zero-length relative moves leave the ball in place and serve only as delays: 0.3
                // s, then 0.2 s.
                CombinationTimer.Append(transform.DOLocalMove(Vector3.zero, 0f).SetRelative().SetDelay(0.3f));
                CombinationTimer.Append(transform.DOLocalMove(Vector3.zero, 0f).SetRelative().SetDelay(0.2f)
                    .OnComplete(() => {
                        stickToMidpoint = true;
                    }));
                CombinationTimer.OnComplete(DoCombination);

                rHandMovement.CombineStarted();
                // Left and right targets follow which side this ball came from, so the pair
                // converges between the correct hands.
                LeftFollowObject = isLeft ? GetComponent<BallBounce>().GetTarget() : otherBallObject.GetComponent<BallBounce>().GetTarget();
                RightFollowObject = isLeft ? otherBallObject.GetComponent<BallBounce>().GetTarget() : GetComponent<BallBounce>().GetTarget();
                GetComponent<BallBounce>().StopBouncing();
                otherBallObject.GetComponent<BallBounce>().StopBouncing();

                CombinationEffect = Instantiate(CombinationEffectVFX);
                CombinationEffect.transform.position = mid;
                CombinationEffect.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);

                SFXManager.PlayCombinationEffect(gameObject);
            }
        }
    }

    /// <summary>
    /// Example: percentage 0.456 shows "45%" (truncated) with alpha 0.1 + 0.456 × 0.9 ≈ 0.51. Once
    /// merging it stays at 100% in green whatever the distance.
    /// </summary>
    void UpdateHeaderText(float percentage) {
        TextMesh text = CombinationHeaderObject.transform.Find("Percentage").GetComponent<TextMesh>();
        if (percentage >= 1f || isDoingMerge) {
            text.color = new Color(0.73f, 0.812f, 0.44f);
            text.text = 100.ToString() + "%"; // 100% in different color
        } else {
            text.text = ((int)(percentage * 100f)).ToString() + "%";
            text.color = Color.white.CopyAndSetAlpha(0.1f + percentage * 0.9f);
        }

    }

    /// <summary>
    /// Runs from CombinationTimer's completion, after stickToMidpoint has held both balls together.
    /// </summary>
    void DoCombination() {
        Vector3 sharedPos = (transform.position + otherBallObject.transform.position) * 0.5f; // midpoint of both balls
        // With no network manager or on the server, the orbs count as the player's; on a client
        // they count as the enemy's.
        if (MyNetworkManager.GetInstance() == null) {
            lHandMovement.ElementManager.PlayerOrbConsumed(gameObject);
            lHandMovement.ElementManager.PlayerOrbConsumed(otherBallObject.gameObject);
        } else if (MyNetworkManager.GetInstance().IsServer()) {
            lHandMovement.ElementManager.PlayerOrbConsumed(gameObject);
            lHandMovement.ElementManager.PlayerOrbConsumed(otherBallObject.gameObject);
        } else {
            lHandMovement.ElementManager.EnemyOrbConsumed(gameObject);
            lHandMovement.ElementManager.EnemyOrbConsumed(otherBallObject.gameObject);
        }

        SpellInfo thisInfo = gameObject.GetComponent<BallBehaviour>().info;
        SpellInfo otherInfo = otherBallObject.gameObject.GetComponent<BallBehaviour>().info;

        // Combine is called twice with the same inputs, so each hand gets its own spell object.
        GameObject leftHandSpell = BallManager.GetInstance().Combine(thisInfo, otherInfo);
        GameObject rightHandSpell = BallManager.GetInstance().Combine(thisInfo, otherInfo);

        leftHandSpell.transform.position = sharedPos;
        rightHandSpell.transform.position = sharedPos;

        // The OR of the two types indexes both MergeCount and, minus one, the combine sound; a
        // result of 0 would index the sound enum at −1.
        int valueCombined = (int)thisInfo.type | (int)otherInfo.type;
        MergeCount[valueCombined]++;

        if (StatsManager.instance) {
            StatsManager.instance.Add("Stats5", 1);
        }

        //combination effect
        SFXManager.PlayCombineEffect(leftHandSpell, (SFXManager.CombineEffect)(valueCombined - 1));
        RFXManager.Rumble(RFXManager.OnCombineClip);

        lHandMovement.CombineSuccessful(leftHandSpell);
        rHandMovement.CombineSuccessful(rightHandSpell);

        LeftCombinationChatterScript.DetachFromParent();
        RightCombinationChatterScript.DetachFromParent();

        TextMesh textMesh = CombinationHeaderObject.transform.Find("Percentage").GetComponent<TextMesh>();
        textMesh.text = "Combination Complete";
        textMesh.transform.DOMoveY(0.02f, 0.1f).SetRelative().SetEase(Ease.OutBounce);

        float textFadeTime = 0.2f;
        float textFadeDelay = 0.5f;

        // Output name of combo
        OutputTextMesh.text = ShowCombinationTip.GetBallName(valueCombined);
        OutputTextMesh.gameObject.SetActive(true);
        OutputTextMesh.transform.parent = null; // this is to stop the parent from fading at the same time
        DOTween.ToAlpha(() => OutputTextMesh.color, x => OutputTextMesh.color = x, 0f, textFadeTime)
            .SetDelay(textFadeDelay * 2f).OnComplete(() => {
                Destroy(OutputTextMesh.gameObject);
            });

        DOTween.ToAlpha(() => textMesh.color, x => textMesh.color = x, 0f, textFadeTime)
            .SetDelay(textFadeDelay);
        // Header text and header both start at 0.5 s and run 0.2 s; the header is destroyed when
        // its rise completes.
        CombinationHeaderObject.transform.DOMoveY(0.2f, textFadeTime)
            .SetRelative().SetDelay(textFadeDelay).OnComplete(() => {
                Destroy(CombinationHeaderObject);
            });

        // The left box fades for 0.11 s, slightly longer than the other three 0.1 s fades, and its
        // completion destroys both marker objects.
        Material material = CombinationLeftObject.transform.Find("Box").GetComponent<MeshRenderer>().material;
        material.DOKill();
        material.color = new Color(0.8f, 1f, 0.8f, material.color.a);
        material.DOFade(0f, 0.11f).OnComplete(() => {
            Destroy(CombinationLeftObject);
            Destroy(CombinationRightObject);
        });

        Material materialLineleft = CombinationLeftObject.transform.Find("Stick").GetComponent<MeshRenderer>().material;
        materialLineleft.DOKill();
        materialLineleft.color = new Color(0.8f, 1f, 0.8f, materialLineleft.color.a);
        materialLineleft.DOFade(0f, 0.1f);

        Material materialright = CombinationRightObject.transform.Find("Box").GetComponent<MeshRenderer>().material;
        materialright.DOKill();
        materialright.color = new Color(0.8f, 1f, 0.8f, materialright.color.a);
        materialright.DOFade(0f, 0.1f);

        Material materialLineright = CombinationRightObject.transform.Find("Stick").GetComponent<MeshRenderer>().material;
        materialLineright.DOKill();
        materialLineright.color = new Color(0.8f, 1f, 0.8f, materialLineright.color.a);
        materialLineright.DOFade(0f, 0.1f);

        // Renamed just before Destroy; the Destroy calls on the two balls take effect after this
        // frame.
        name = "LeftBefore";
        otherBallObject.name = "RightBefore";
        Destroy(gameObject);
        Destroy(otherBallObject.gameObject);
    }

    /// <summary>
    /// Places the UI for the current frame and must run after the UI objects exist; OnTriggerEnter
    /// calls it once with 0 so the markers start in position.
    /// </summary>
    void UpdateHeaderTransform(float percentage) {
        Transform leftTransform = CombinationLeftObject.transform.Find("LineEnd");
        Transform rightTransform = CombinationRightObject.transform.Find("Line");

        var lineRenderer = CombinationRightObject.transform.Find("Line").GetComponent<LineRenderer>();
        lineRenderer.SetPosition(0, rightTransform.position);
        lineRenderer.SetPosition(1, leftTransform.position);
        // The connecting line's alpha equals closeness, invisible at 0 and opaque at 1.
        lineRenderer.startColor = Color.white.CopyAndSetAlpha(percentage);
        lineRenderer.endColor = Color.white.CopyAndSetAlpha(percentage);

        CombinationHeaderObject.transform.position = (transform.position + otherBallObject.transform.position) * 0.5f;
        CombinationHeaderObject.transform.LookAt(OVRHandData.centerEye.transform.position);

        // The rotation below replaces the LookAt result: the header faces away from the eye,
        // turning only about the vertical axis, 0.25 above the balls' midpoint.
        Vector3 pos = CombinationHeaderObject.transform.position;
        pos.y += 0.25f;
        Vector3 dirVec = CombinationHeaderObject.transform.position - OVRHandData.centerEye.transform.position;
        dirVec.y = 0;
        dirVec.Normalize();
        CombinationHeaderObject.transform.rotation = Quaternion.LookRotation(dirVec);
        CombinationHeaderObject.transform.position = pos;

        // Markers are assigned by side, so the left marker is always on the left-hand ball.
        if (isLeft) {
            CombinationLeftObject.transform.position = transform.position;
            CombinationRightObject.transform.position = otherBallObject.transform.position;
        } else {
            CombinationLeftObject.transform.position = otherBallObject.transform.position;
            CombinationRightObject.transform.position = transform.position;
        }

        // Flattening y gives a yaw-only rotation; LookRotation does not require the unnormalized
        // vector to be normalized.
        dirVec = CombinationLeftObject.transform.position - OVRHandData.centerEye.transform.position;
        dirVec.y = 0;
        CombinationLeftObject.transform.rotation = Quaternion.LookRotation(dirVec);
        dirVec = CombinationRightObject.transform.position - OVRHandData.centerEye.transform.position;
        dirVec.y = 0;
        CombinationRightObject.transform.rotation = Quaternion.LookRotation(dirVec);
    }

    /// <summary>
    /// Every sample gets the same strength, giving a flat buzz; vibrationClipSample must already be
    /// allocated.
    /// </summary>
    void PopulateClip(byte value) {
        for (int i = 0; i < vibrationClipSample.Length; ++i) {
            vibrationClipSample[i] = value;
        }
    }

    void DoControllerVibration() {
        // On the network, the server skips red orbs and a client skips blue ones, so only the
        // local player's orbs shake the controllers.
        if (MyNetworkManager.GetInstance() && MyNetworkManager.GetInstance().IsServer() && gameObject.GetComponent<BallBehaviour>().IsRedOrb) {
            return;
        } else if (MyNetworkManager.GetInstance() && !MyNetworkManager.GetInstance().IsServer() && gameObject.GetComponent<BallBehaviour>().IsBlueOrb) {
            return;
        }

        OVRHapticsClip clip = new OVRHapticsClip(vibrationClipSample, vibrationClipSample.Length);
        OVRHaptics.LeftChannel.Mix(clip);
        OVRHaptics.RightChannel.Mix(clip);
    }

    void DoHolderVibration(float percentage) {
        // Unity's global Random state is saved and restored so the jitter does not shift any other
        // random sequence drawn elsewhere in the frame.
        Random.State original = Random.state;
        // At full closeness both holders shake anywhere inside a sphere of radius 0.03. Below that
        // they sit exactly on a sphere of radius percentage × 0.015, for example 0.0075 at 0.5.
        if (percentage >= 1f) {
            thisBallHolder.localPosition = Random.insideUnitSphere * percentage * 0.03f;
            otherBallHolder.localPosition = Random.insideUnitSphere * percentage * 0.03f;
        } else {
            percentage *= 0.015f;
            thisBallHolder.localPosition = Random.onUnitSphere * percentage;
            otherBallHolder.localPosition = Random.onUnitSphere * percentage;
        }
        Random.state = original;
    }

    void OnTriggerEnter(Collider other) {
        // Same ownership filter as the haptics: contacts on orbs not owned locally are ignored.
        if (MyNetworkManager.GetInstance() && MyNetworkManager.GetInstance().IsServer() && gameObject.GetComponent<BallBehaviour>().IsRedOrb) {
            return;
        } else if (MyNetworkManager.GetInstance() && !MyNetworkManager.GetInstance().IsServer() && gameObject.GetComponent<BallBehaviour>().IsBlueOrb) {
            return;
        }

        // get if collided with another ball
        if (other.GetComponent<BallMerge>()) {
            // The contact is remembered even when the early returns below fire, so FinishedMoving
            // can replay it.
            isCollidingWithAnotherBall = true;
            lastCollidedBall = other;

            if (isMovingToHand) return;
            if (other.GetComponent<BallMerge>().isMovingToHand) return;
        }

        // The partner is a hand's spell slot, not a ball: a merge error is shown only when the
        // other hand already holds a spell.
        if (other.name == "SpellPosition") {
            // Throw merge error
            L_HandMovementV2 leftHandMovement = other.transform.parent.parent.GetComponent<L_HandMovementV2>();

            if (!rHandMovement) return;
            if (!lHandMovement) return;

            // A left ball touching a slot with no left-hand script while the right hand holds a
            // spell, or a right ball touching the left hand's slot while it holds one.
            if ((isLeft && leftHandMovement == null && rHandMovement.HoldingSpell) || (!isLeft && leftHandMovement && leftHandMovement.HoldingSpell)) {
                if (lHandMovement.MergeErrorPrefab == null) {
                    Debug.Log("MergeErrorPrefab not set");
                    return;
                }


                DebugScreen.Log("Merge fail error");
                DebugScreen.Log(other.name);

                // https://en.wikipedia.org/wiki/Cross_product
                // https://en.wikipedia.org/wiki/Cross_product#Geometric_meaning
                Transform playerHead = OVRHandData.centerEye;
                GameObject mergeFailError = Instantiate(lHandMovement.MergeErrorPrefab);
                Vector3 leftHand = lHandMovement.GetSpellPositionObject().position;
                Vector3 rightHand = rHandMovement.GetSpellPositionObject().position;

                Vector3 between = (leftHand + rightHand) * 0.5f;
                Vector3 unitHands = (rightHand - leftHand).normalized;
                Vector3 unitVector = (between - playerHead.position).normalized;

                // The cross product of the view direction and the hand axis is perpendicular to
                // both. Looking along +z with hands on +x it gives +y, so the alert floats 0.2
                // above the midpoint between the hands.
                Vector3 direction = Vector3.Cross(unitVector, unitHands).normalized;

                mergeFailError.transform.position = between + direction * 0.2f;
                mergeFailError.transform.LookAt(playerHead);

                // Only one alert is kept: the previous one is closed before the new one is
                // registered.
                if (lHandMovement.GetCurrentMergingError()) {
                    lHandMovement.GetCurrentMergingError().GetComponent<ThrowAlert>().CloseAlert();
                }
                lHandMovement.SetCurrentMergingError(mergeFailError);
            }

            return;
        }
        if (other.GetComponent<BallMerge>() == null) {
            Debug.Log("Error with game object:" + other.name);
            return;
        }
        // Both balls reach this point and each records the other; the instance-ID comparison then
        // gives the lead to exactly one of them.
        otherBallObject = other.transform;
        otherBallHolder = otherBallObject.GetChild(0);
        isDoingMerge = false;
        isCheckingForMerging = true;
        isInCharge = gameObject.GetInstanceID() < other.gameObject.GetInstanceID() ? true : false;
        if (isInCharge) {
            // The first contact buzzes at a fixed strength of 200 per sample, far above the 0–20
            // range used while closing in.
            vibrationClipSample = new byte[VibrationClipLength];
            PopulateClip(200);
            DoControllerVibration();

            CombinationHeaderObject = Instantiate(CombinationHeader1);
            CombinationLeftObject = Instantiate(CombinationLeftPrefab);
            CombinationRightObject = Instantiate(CombinationRightPrefab);

            OutputTextMesh = CombinationHeaderObject.transform.Find("Output").GetComponent<TextMesh>();
            OutputTextMesh.gameObject.SetActive(false);

            LeftCombinationChatterScript = CombinationLeftObject.transform.Find("Chatter").GetComponent<CombinationChatter>();
            LeftCombinationChatterScript.Init();

            RightCombinationChatterScript = CombinationRightObject.transform.Find("Chatter").GetComponent<CombinationChatter>();
            RightCombinationChatterScript.Init();

            // All four marker parts start transparent and fade in over 0.2 s; DoCombination and
            // OnTriggerExit kill these fades before starting their own.
            Material material = CombinationLeftObject.transform.Find("Box").GetComponent<MeshRenderer>().material;
            material.color = Color.white.CopyAndSetAlpha(0f);
            material.DOFade(1f, 0.2f);

            Material materialLineleft = CombinationLeftObject.transform.Find("Stick").GetComponent<MeshRenderer>().material;
            materialLineleft.color = Color.white.CopyAndSetAlpha(0f);
            materialLineleft.DOFade(1f, 0.2f);

            Material materialright = CombinationRightObject.transform.Find("Box").GetComponent<MeshRenderer>().material;
            materialright.color = Color.white.CopyAndSetAlpha(0f);
            materialright.DOFade(1f, 0.2f);

            Material materialLineright = CombinationRightObject.transform.Find("Stick").GetComponent<MeshRenderer>().material;
            materialLineright.color = Color.white.CopyAndSetAlpha(0f);
            materialLineright.DOFade(1f, 0.2f);

            // Positions the new markers at once so they do not appear for a frame at their prefab
            // positions; the right hand then signals range entry.
            UpdateHeaderTransform(0f);
            rHandMovement.CombineInRange();
        }
    }

    void OnTriggerExit(Collider other) {
        if (other.name == "SpellPosition") return;

        if (other.GetComponent<BallMerge>()) {
            isCollidingWithAnotherBall = false;
            lastCollidedBall = null;
        }

        // The teardown is skipped once the merge has started, so separating after the lead reaches
        // 1 cannot cancel the combine.
        if (isInCharge && !isDoingMerge) {
            PopulateClip(200);
            DoControllerVibration();

            rHandMovement.CombineOutOfRange();
            Destroy(CombinationHeaderObject);

            {
                Material material = CombinationLeftObject.transform.Find("Box").GetComponent<MeshRenderer>().material;
                material.DOKill();
                material.color = new Color(1f, 0.5f, 0.5f, material.color.a);
                // The marker objects are captured in locals so the fade's callback destroys these
                // objects even if a new contact replaces the fields first.
                GameObject reference1 = CombinationLeftObject;
                GameObject reference2 = CombinationRightObject;
                material.DOFade(0f, 0.16f).OnComplete(() => {
                    Destroy(reference1);
                    Destroy(reference2);
                });
            }

            Material materialLineleft = CombinationLeftObject.transform.Find("Stick").GetComponent<MeshRenderer>().material;
            materialLineleft.DOKill();
            materialLineleft.color = new Color(1f, 0.5f, 0.5f, materialLineleft.color.a);
            materialLineleft.DOFade(0f, 0.15f);

            Material materialright = CombinationRightObject.transform.Find("Box").GetComponent<MeshRenderer>().material;
            materialright.DOKill();
            materialright.color = new Color(1f, 0.5f, 0.5f, materialright.color.a);
            materialright.DOFade(0f, 0.15f);

            Material materialLineright = CombinationRightObject.transform.Find("Stick").GetComponent<MeshRenderer>().material;
            materialLineright.DOKill();
            materialLineright.color = new Color(1f, 0.5f, 0.5f, materialLineright.color.a);
            materialLineright.DOFade(0f, 0.15f);
        }

        // Any exit apart from a spell slot ends the pairing, even when the exiting collider is not
        // a ball.
        isCheckingForMerging = false;
        isInCharge = false;
    }
}
