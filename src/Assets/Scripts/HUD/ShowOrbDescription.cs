/*
 * Shows a description panel beside a ball held in a hand while that hand's palm is turned toward
 * the eye. Enable, in its right- or left-hand form, instantiates the matching prefab as a hidden
 * child, finds its named parts and fills in the target texts for the ball's spell type. Update
 * then measures each frame the angle between a palm axis and the eye-to-palm direction. Below
 * MinAngle it opens the panel: stick, separator and backgrounds scale out, header and description
 * type on, and the extra text types on after a delay. Otherwise it closes the panel in reverse.
 * Disable stops updates and shrinks the panel away before destroying it.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;


public class ShowOrbDescription : MonoBehaviour {
    /// <summary>
    /// Angle in degrees below which the panel opens.
    /// </summary>
    public float MinAngle = 60f;
    /// <summary>
    /// Scale tweens take twice this long (0.15 s by default); header and description typing takes
    /// exactly this long.
    /// </summary>
    public float AppearTime = 0.075f;
    public GameObject CombinationLeftPrefab;
    public GameObject CombinationRightPrefab;


    /// <summary>
    /// The instantiated panel. Update does nothing while this is unset.
    /// </summary>
    GameObject DescriptFeedback;
    Transform StickTransform;
    Transform HeaderTransform;
    Transform DescriptTransform;
    Transform ExtraTransform;
    Transform SeparatorLine;
    TextMesh HeaderText;
    TextMesh DescriptText;
    TextMesh ExtraText;
    /// <summary>
    /// Full strings that the typing effect reveals a prefix of.
    /// </summary>
    string TargetHeaderText;
    string TargetDescriptText;
    string TargetExtraText;

    /// <summary>
    /// Counts up to AppearTime while header and description are typed on or erased.
    /// </summary>
    float TweenTextTimer;
    /// <summary>
    /// Counts up to 0.8 s while the extra text is revealed.
    /// </summary>
    float ExtraTextTimer;
    bool isTweeningExtra;
    bool tweeningExtraIn;
    /// <summary>
    /// True from the start of an opening until the stick tween completes; header typing only runs
    /// while it is set.
    /// </summary>
    bool isOpening;
    /// <summary>
    /// Length of the extra text that is visible when closing starts, so erasing begins from what
    /// the user actually saw.
    /// </summary>
    float ExtraTextOriginalLength;

    R_HandMovementV2 rHandMovement;
    L_HandMovementV2 lHandMovement;

    /// <summary>
    /// Selects the palm, the palm axis, the prefab and the padded text variants.
    /// </summary>
    bool isLeft;
    bool isClosingDescript;
    bool doneAppearing;
    /// <summary>
    /// Set once the extra text is fully revealed. Only Enable resets it, so it stays true across
    /// later close and reopen cycles.
    /// </summary>
    bool hasShownFully;

    Transform BackBGTransform;
    Transform FrontBGTransform;
    float BackBGExpandedSizeX;
	float FrontBGExpandedSizeX;

    /// <summary>
    /// X scale the separator grows to when open; SetBasicBallInfo picks it per spell type.
    /// </summary>
    float SeparatorLineScaleX = 333.3f;

    public bool HasShownFully {
        get {
            return hasShownFully;
        }
    }

    // Use this for initialization
    void Start() {

    }
    /// <summary>
    /// Resets the state flags and takes the left hand from the right hand's reference. It then
    /// creates the right-side panel at the ball's origin, hidden until the palm check in Update
    /// opens it.
    /// </summary>
    public void Enable(R_HandMovementV2 RHandMovement) {
        isLeft = false;
        isClosingDescript = false;
        enabled = true;
        hasShownFully = false;
        isTweeningExtra = false;
        isOpening = false;

        rHandMovement = RHandMovement;
        lHandMovement = rHandMovement.LeftHandMovement;

        DescriptFeedback = Instantiate(CombinationRightPrefab, gameObject.transform);
        DescriptFeedback.transform.localPosition = Vector3.zero;
        DescriptFeedback.SetActive(false);

        // isLeft is already set above, which matters because SetBasicBallInfo picks text variants
        // by it.
        SetBasicBallInfo(gameObject, DescriptFeedback);

        StickTransform = DescriptFeedback.transform.FindRecurse("StickHolder");
        SeparatorLine = DescriptFeedback.transform.FindRecurse("Separator");
        // X starts at zero so the separator grows in when the panel opens.
        SeparatorLine.transform.localScale = new Vector3(0f, 333.333f, 333.333f);
    }

    /// <summary>
    /// Mirror of the right-hand Enable, using the left prefab and taking the right hand from the
    /// left hand's reference.
    /// </summary>
    public void Enable(L_HandMovementV2 LHandMovement) {
        isLeft = true;
        isClosingDescript = false;
        enabled = true;
        hasShownFully = false;
        isTweeningExtra = false;
        isOpening = false;

        lHandMovement = LHandMovement;
        rHandMovement = lHandMovement.RightHandMovement;

        DescriptFeedback = Instantiate(CombinationLeftPrefab, gameObject.transform);
        DescriptFeedback.transform.localPosition = Vector3.zero;
        DescriptFeedback.SetActive(false);

        SetBasicBallInfo(gameObject, DescriptFeedback);

        StickTransform = DescriptFeedback.transform.FindRecurse("StickHolder");
        SeparatorLine = DescriptFeedback.transform.FindRecurse("Separator");
        SeparatorLine.transform.localScale = new Vector3(0f, 333.333f, 333.333f);
    }

    /// <summary>
    /// Setting enabled to false stops Update. The closure captures a local copy, so it destroys
    /// this panel even if a later Enable replaces DescriptFeedback. The Y scale shrinks to zero
    /// over AppearTime before the destroy.
    /// </summary>
    public void Disable() {
        enabled = false;
        GameObject reference = DescriptFeedback;
        reference.transform.DOKill();
        reference.transform.DOScaleY(0, AppearTime).SetEase(Ease.InOutSine).OnComplete(() => {
            Destroy(reference);
        });
    }

    // Update is called once per frame
    void Update() {
        if (!DescriptFeedback) {
            return;
        }

        float angle;
        if (isLeft) {
            // Left and right hands test opposite palm axes, so each hand is checked by its
            // mirrored side. An angle near 0 means that axis points along the line from the eye to
            // the palm.
            Vector3 vectorEyeToPalm = (OVRHandData.GetLeftHand().Palm.transform.position - OVRHandData.centerEye.transform.position).normalized;
            angle = Vector3.Angle(-lHandMovement.leftPalm.right, vectorEyeToPalm);

        } else {
            Vector3 vectorEyeToPalm = (OVRHandData.GetRightHand().Palm.transform.position - OVRHandData.centerEye.transform.position).normalized;
            angle = Vector3.Angle(rHandMovement.rightPalm.right, vectorEyeToPalm);
        }

        // deals with display or not first
        if (angle < MinAngle) {
            // The full reset runs only when the panel goes from hidden to shown. Frames that stay
            // under MinAngle skip it.
            if (!DescriptFeedback.activeSelf) {
                doneAppearing = false;
                isOpening = true;

                // Inverse of the parent's world X scale, so the panel keeps the same world size
                // whatever the ball's scale: a lossy scale of 0.25 gives a local scale of 4.
                float scale = 1f / transform.lossyScale.x;
                DescriptFeedback.transform.DOKill();
                DescriptFeedback.transform.localScale = new Vector3(scale, scale, scale);

                StickTransform.DOKill();
                StickTransform.localScale = new Vector3(0, 1, 1);
                // The stick grows over 2 × AppearTime. Its completion is what ends the opening
                // phase and lets the per-frame rescale below take over.
                StickTransform.DOScaleX(1, AppearTime * 2).SetEase(Ease.InOutSine).OnComplete(() => {
                    doneAppearing = true;
                    isOpening = false;
                });

                // Clearing the texts makes the typing start from an empty string.
                HeaderText.text = string.Empty;
                DescriptText.text = string.Empty;
                ExtraText.text = string.Empty;

                TweenTextTimer = 0;
                ExtraTextTimer = 0;
                isClosingDescript = false;

                // Cancels a pending delayed start of the extra-text reveal from a previous
                // opening.
                ExtraTransform.DOKill();

                SeparatorLine.DOKill();
                SeparatorLine.DOScaleX(SeparatorLineScaleX, AppearTime * 2).SetEase(Ease.InOutSine);

                BackBGTransform.DOKill();
                BackBGTransform.DOScaleX(BackBGExpandedSizeX, AppearTime * 2).SetEase(Ease.InOutSine);

                FrontBGTransform.DOKill();
                FrontBGTransform.DOScaleX(FrontBGExpandedSizeX, AppearTime * 2).SetEase(Ease.InOutSine);
            }

            // If the palm turns back while a close is still running, the panel is still active, so
            // no reopen happens yet. The close tween finishes and hides it, and the next frame
            // reopens it from scratch.
            DescriptFeedback.SetActive(true);
        } else {
            // isClosingDescript makes the close sequence start only once per closing.
            if (DescriptFeedback.activeSelf && !isClosingDescript) {
                doneAppearing = false;
                isClosingDescript = true;

                StickTransform.DOKill();
                // Only at the end of the stick tween is the panel hidden and the closing flag
                // cleared, which allows a fresh opening.
                StickTransform.DOScaleX(0f, AppearTime * 2).SetEase(Ease.InOutSine).OnComplete(() => {
                    DescriptFeedback.SetActive(false);
                    isClosingDescript = false;
                });

                TweenTextTimer = 0;
                ExtraTextTimer = 0;
                // Records how much extra text is visible at this moment. If 30 of 100 characters
                // were showing, erasing starts from 30.
                ExtraTextOriginalLength = ExtraText.text.Length;

                ExtraTransform.DOKill();

                SeparatorLine.DOKill();
                SeparatorLine.DOScaleX(0f, AppearTime * 2).SetEase(Ease.InOutSine);

                BackBGTransform.DOKill();
                BackBGTransform.DOScaleX(0, AppearTime * 2).SetEase(Ease.InOutSine);

                FrontBGTransform.DOKill();
                FrontBGTransform.DOScaleX(0, AppearTime * 2).SetEase(Ease.InOutSine);
            }
        }

        // set child to face user first
        DescriptFeedback.transform.rotation = Quaternion.LookRotation(DescriptFeedback.transform.position - OVRHandData.centerEye.transform.position);
        // LookRotation of the position minus the eye points forward away from the viewer. This
        // faces the panel, and separately the header, toward the eye.
        HeaderText.transform.rotation = Quaternion.LookRotation(HeaderText.transform.position - OVRHandData.centerEye.transform.position);
        // After the stick finishes, the scale is recomputed each frame to follow changes in the
        // parent's scale.
        if (doneAppearing) {
            float scale = 1f / transform.lossyScale.x;
            DescriptFeedback.transform.localScale = new Vector3(scale, scale, scale);
        }

        // tween text
        if (isClosingDescript) {
            // Erases over AppearTime by showing a shrinking prefix. With AppearTime 0.075 and the
            // timer at 0.03, tmp is 1 − 0.4 = 0.6, so a 20-character header shows 12 characters.
            if (TweenTextTimer < AppearTime) {
                TweenTextTimer += Time.deltaTime;
                float tmp = TweenTextTimer / AppearTime;
                tmp = 1f - (tmp >= 1f ? 1f : tmp);

                HeaderText.text = TargetHeaderText.Substring(0, (int)(tmp * TargetHeaderText.Length));
                DescriptText.text = TargetDescriptText.Substring(0, (int)(tmp * TargetDescriptText.Length));
                // The extra text is erased relative to ExtraTextOriginalLength rather than its
                // full length, so a partly revealed text shrinks from where it stood.
                ExtraText.text = TargetExtraText.Substring(0, (int)(tmp * ExtraTextOriginalLength));
            }
        } else {
            // Typing runs only during an opening. The timer reaches AppearTime before the stick
            // tween ends, so the full text is shown first.
            if (isOpening == true && TweenTextTimer < AppearTime) {
                TweenTextTimer += Time.deltaTime;
                float tmp = TweenTextTimer / AppearTime;
                tmp = tmp >= 1f ? 1f : tmp;

                HeaderText.text = TargetHeaderText.Substring(0, (int)(tmp * TargetHeaderText.Length));
                DescriptText.text = TargetDescriptText.Substring(0, (int)(tmp * TargetDescriptText.Length));

                // The timer has passed AppearTime on this frame, so this branch is entered once
                // per opening.
                if (tmp >= 1f) {
                    ExtraTransform.DOKill();
                    // A zero-distance, zero-length relative move serves only as a 0.2 s timer that
                    // starts the extra-text reveal. The DOKill calls on ExtraTransform cancel it
                    // if the panel closes or reopens first.
                    ExtraTransform.DOLocalMoveX(0f, 0f).SetRelative(true).SetDelay(0.2f).OnComplete(() => {
                        isTweeningExtra = true;
                        tweeningExtraIn = true;
                        ExtraTextTimer = 0f;
                    });
                }
            }

            // tween text for extra struct
            if (isTweeningExtra) {
                // Reveals over 0.8 s. At 0.4 s, half of TargetExtraText is shown.
                ExtraTextTimer += Time.deltaTime;
                float tmp = ExtraTextTimer / 0.8f;
                tmp = tmp >= 1f ? 1f : tmp;
                tmp = tweeningExtraIn ? tmp : 1 - tmp;

                ExtraText.text = TargetExtraText.Substring(0, (int)(tmp * TargetExtraText.Length));
                // Completion clears the reveal flag and marks the panel as fully shown.
                if (tmp >= 1f) {
                    isTweeningExtra = false;
                    hasShownFully = true;
                }
            }
        }
    }

    /// <summary>
    /// Finds the panel parts by name and resets the widths and separator scale to defaults. It then
    /// sets the texts, background height and expanded widths for the ball's spell type. The three
    /// primitive types use left or right strings padded differently. The combined types use one
    /// string and put the ball's damage in the header as a percentage. A type not listed keeps the
    /// defaults and leaves the target texts unchanged.
    /// </summary>
    void SetBasicBallInfo(GameObject ballObject, GameObject descriptorObject) {
        HeaderTransform = descriptorObject.transform.FindRecurse("Label");
        HeaderText = HeaderTransform.GetComponent<TextMesh>();
        DescriptTransform = descriptorObject.transform.FindRecurse("Descript");
        DescriptText = DescriptTransform.GetComponent<TextMesh>();
        ExtraTransform = descriptorObject.transform.FindRecurse("Extra");
        ExtraText = ExtraTransform.GetComponent<TextMesh>();
        BackBGTransform = descriptorObject.transform.FindRecurse("BackBG");
        FrontBGTransform = descriptorObject.transform.FindRecurse("FrontBG");


        BackBGExpandedSizeX = 100;
		FrontBGExpandedSizeX = 100;

        SeparatorLineScaleX = 333.333f;

        // The ball must carry a BallBehaviour.
        SpellInfo ballInfo = ballObject.GetComponent<BallBehaviour>().info;
        switch (ballInfo.type) {
            case SpellInfo.SpellType.FIRE:
                TargetHeaderText = "Fire Primitive";
                TargetDescriptText = "Mergable - Non-throwable";
                if (!isLeft) {
                    TargetExtraText = "Combine w. Fire        : Fire Ball\n" +
                                      "Combine w. Ice          : Steam Cloud\n" +
                                      "Combine w. Lightning: Concentrated Plasma";
                } else {
                    TargetExtraText = "Combine w. Fire:                       Fire Ball\n" +
                                      "Combine w. Ice:               Steam Cloud\n" +
                                      "Combine w. Lightning: Concentrated Plasma";
                }
                // Only the back background's height is set here; both backgrounds get their width
                // from the tweens in Update.
                BackBGTransform.localScale = BackBGTransform.localScale.ChangeY(45);
                BackBGExpandedSizeX = 120;
                FrontBGExpandedSizeX = 120;
                SeparatorLineScaleX = 570f;
                break;
            case SpellInfo.SpellType.ICE:
                TargetHeaderText = "Ice Primitive";
                TargetDescriptText = "Mergable - Non-throwable";
                if (!isLeft) {
                    TargetExtraText = "Combine w. Fire        : Steam Cloud\n" +
                                      "Combine w. Ice          : Ice Glacier\n" +
                                      "Combine w. Lightning: Sanctuary";
                } else {
                    TargetExtraText = "Combine w. Fire: Steam Cloud\n" +
                                      "Combine w. Ice:    Ice Glacier\n" +
                                      "Combine w. Lightning:     Sanctuary";
                }
                BackBGTransform.localScale = BackBGTransform.localScale.ChangeY(45);
                BackBGExpandedSizeX = 95;
                FrontBGExpandedSizeX = 95;
                SeparatorLineScaleX = 450f;
                break;
            case SpellInfo.SpellType.LIGHTNING:
                TargetHeaderText = "Lightning Primitive";
                TargetDescriptText = "Mergable - Non-throwable";
                if (!isLeft) {
                    TargetExtraText = "Combine w. Fire        : Concentrated Plasma\n" +
                                      "Combine w. Ice          : Sanctuary\n" +
                                      "Combine w. Lightning: Overload";
                } else {
                    TargetExtraText = "Combine w. Fire : Concentrated Plasma\n" +
                                      "Combine w. Ice:                    Sanctuary\n" +
                                      "Combine w.Lightning:                     Overload";
                }
                BackBGTransform.localScale = BackBGTransform.localScale.ChangeY(45);
                BackBGExpandedSizeX = 115;
                FrontBGExpandedSizeX = 115;
                SeparatorLineScaleX = 550f;
                break;
            case SpellInfo.SpellType.EXPLOSIVE_BALL:
                TargetHeaderText = "Steam Cloud - " + ballInfo.damage.ToString() + "%";
                TargetDescriptText = "Creates a cloud to obstruct view";
                TargetExtraText = "Duration: 5 secs\n" +
                                  "Double Effect: 15 secs\n" +
                                  "Proposal: Aim projectile to land at foe's feet\n" +
                                  "Likeability: 16%\n" +
                                  "Visibility in hand: Bad";
                BackBGTransform.localScale = BackBGTransform.localScale.ChangeY(57);
                BackBGExpandedSizeX = 115;
                FrontBGExpandedSizeX = 115;
                SeparatorLineScaleX = 550f;
                break;
            case SpellInfo.SpellType.FIRE_BALL:
                TargetHeaderText = "Fire Ball - " + ballInfo.damage.ToString() + "%";
                TargetDescriptText = "Deals direct damage on contact";
                TargetExtraText = "Side Effect: Create fire pool if contact with floor\n" +
                                  "Fire pool damage: 3% per second\n" +
                                  "Damage Quality: Good\n" +
                                  "Double Effect: None";
                BackBGTransform.localScale = BackBGTransform.localScale.ChangeY(51);
                BackBGExpandedSizeX = 123;
                FrontBGExpandedSizeX = 123;
                SeparatorLineScaleX = 590f;
                break;
            case SpellInfo.SpellType.FROSTBITE:
                TargetHeaderText = "Ice Glacier - " + ballInfo.damage.ToString() + "%";
                TargetDescriptText = "Forms a ice glacier upon surface collision";
                TargetExtraText = "Ice Wall Durability: 1 hit\n" +
                                  "Effect on impact: Freeze surroundings\n" +
                                  "Direct Damage Usefulness: 0\n" +
                                  "Blocking Usefulness: 1";
                BackBGTransform.localScale = BackBGTransform.localScale.ChangeY(51);
                BackBGExpandedSizeX = 105;
                FrontBGExpandedSizeX = 105;
                SeparatorLineScaleX = 500f;
                break;
            case SpellInfo.SpellType.OVERLOAD:
                TargetHeaderText = "Overload - " + ballInfo.damage.ToString() + "%";
                TargetDescriptText = "Forms an electric spiral that curves nearby projectiles";
                TargetExtraText = "Duration: 10 secs\n" +
                                  "Double Effect: Explosive Direct Damage\n" +
                                  "Curve Angle: Manageable\n" +
                                  "Pillar Height: Enough";
                BackBGTransform.localScale = BackBGTransform.localScale.ChangeY(51);
                BackBGExpandedSizeX = 125;
                FrontBGExpandedSizeX = 125;
                SeparatorLineScaleX = 595f;
                break;
            case SpellInfo.SpellType.PLASMA_BALL:
                TargetHeaderText = "Concentrated Plasma - " + ballInfo.damage.ToString() + "%";
                TargetDescriptText = "Bouncing shot that detonates in 8 seconds";
                TargetExtraText = "To Note: Can be pushed away by projectiles and shields\n" +
                                  "Controllability: Hard\n" +
                                  "Element of Surprise: Yes\n" +
                                  "Reaction Time Needed: Fast";
                BackBGTransform.localScale = BackBGTransform.localScale.ChangeY(51);
                BackBGExpandedSizeX = 145;
                FrontBGExpandedSizeX = 145;
                SeparatorLineScaleX = 695f;
                break;
            case SpellInfo.SpellType.SPARK_FLASH:
                TargetHeaderText = "Sanctuary - " + ballInfo.damage.ToString() + "%";
                TargetDescriptText = "Restore hit points to targeted cores";
                TargetExtraText = "Total health attainable: 10\n" +
                                  "Ring Radius: Not enough\n" +
                                  "Should be thrown at enemy: No\n" +
                                  "Throw at self: Yes";
                BackBGTransform.localScale = BackBGTransform.localScale.ChangeY(51);
                BackBGExpandedSizeX = 85;
                FrontBGExpandedSizeX = 85;
                SeparatorLineScaleX = 405f;
                break;

        }
    }
}
