/*
 * Drives a two-handed shield spell. While both index triggers are held, the shield is stretched
 * between the index fingertips, and its size sets a lifetime of 8 to 16 seconds. That lifetime is
 * shown as a percentage and a rotating tick on a separate status object. ActivateShield must be
 * called first: it finds the hand transforms, spawns the status object and starts the sizing loop
 * that Update then runs each frame. Releasing a trigger with a valid shape, or stretching to full
 * size, deploys the shield; it then counts down, loses time through TakeDamage, can be shoved by
 * passing a hand through it, and fades and destroys itself at zero. Releasing with an invalid
 * shape instead shrinks it away and shows an alert, and when a network manager exists and this
 * instance isn't the server, the shield uses the EnemyShield layer and the red color.
 */
using DG.Tweening;
using ExtensionMethods;
using UnityEngine;

public class ShieldEffect2 : MonoBehaviour
{
    /// <summary>
    /// The status prefab's children are read by index: 0 and 1 are icon meshes, 2 is a TextMesh
    /// with the percentage, and 3 is a tick root whose children 0 and 1 are front and back tick
    /// meshes.
    /// </summary>
    public GameObject ShieldStatusPrefab, ShieldAlertPrefab;
    /// <summary>
    /// Blue is used on the server or when there is no network manager; red is used on a non-server
    /// client.
    /// </summary>
    public Color BlueActivatedColor, RedActivatedColor;

    /// <summary>
    /// Set by ActivateShield; it supplies the hands and the push multipliers, and it is told when
    /// the shield is added, removed or fails.
    /// </summary>
    private GestureShield2 gestureDetector;

    /// <summary>
    /// Spawned per activation; it stays in world space until MoveToCenter parents it to the shield,
    /// after which destroying the shield takes it along too.
    /// </summary>
    private GameObject ShieldStatus;
    private AudioSource ShieldAudio;
    private Transform leftHandSpellTrans;
    private Transform rightHandSpellTrans;
    /// <summary>
    /// Previous and current world positions of each hand's SpellPosition; CheckForPush compares
    /// them across consecutive frames to detect a crossing of the shield plane.
    /// </summary>
    private Vector3 leftHandSpellPrevPos;
    private Vector3 leftHandSpellCurrPos;
    private Vector3 rightHandSpellPrevPos;
    private Vector3 rightHandSpellCurrPos;

    /// <summary>
    /// IsActivated means the hands are still sizing the shield; IsDeployed means it is placed and
    /// counting down. Both deploy paths clear IsActivated, so the two are not true together after a
    /// deploy.
    /// </summary>
    private bool IsDeployed = false;
    private bool IsActivated = false;

    /// <summary>
    /// Remaining lifetime in seconds. While sizing it is recomputed every frame, with 0 meaning the
    /// current shape is invalid; after deploy it counts down. It is divided by MaxPossibleTime for
    /// display, so a fresh shield shows 50 to 100.
    /// </summary>
    private float CurrentTime;
    private float MaxPossibleTime = 16f;
    private float MinPossibleTime = 8f;

    private bool UseGrabGesture;
    private bool hasBeenPushed = false;
    /// <summary>
    /// Hits taken while deployed; each hit lowers the dissolve targets of the damage material.
    /// </summary>
    private int hitCount;
    private bool FinishedMoving;
    /// <summary>
    /// The running push tween; a new push kills it so movements don't stack.
    /// </summary>
    private Sequence moveSeq;

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Seeds previous and current hand positions with the same value so the first CheckForPush sees
    /// no crossing, then lays the shield out once before the first Update.
    /// </summary>
    public void ActivateShield(GestureShield2 gesture, bool useGrabGesture)
    {
        if (MyNetworkManager.GetInstance() && !MyNetworkManager.GetInstance().IsServer())
            gameObject.layer = LayerMask.NameToLayer("EnemyShield");

        gestureDetector = gesture;
        leftHandSpellTrans = gestureDetector.LeftHand.transform.FindRecurse("SpellPosition");
        rightHandSpellTrans = gestureDetector.RightHand.transform.FindRecurse("SpellPosition");

        gameObject.SetActive(true);
        IsActivated = true;

        leftHandSpellPrevPos = leftHandSpellCurrPos = leftHandSpellTrans.position;
        rightHandSpellPrevPos = rightHandSpellCurrPos = rightHandSpellTrans.position;

        ShieldStatus = Instantiate(ShieldStatusPrefab);
        UseGrabGesture = useGrabGesture;

        // Must come after the Instantiate, since the layout writes to ShieldStatus.
        UpdateTransformation();

        // The child's audio starts silent and fades up to 0.8 over 0.2 seconds after a 0.2 second
        // delay, following the open sound.
        ShieldAudio = transform.Find("Mini").GetComponent<AudioSource>();
        SFXManager.PlayShieldOpen(gameObject);
        ShieldAudio.enabled = true;
        ShieldAudio.volume = 0f;
        ShieldAudio.DOFade(0.8f, 0.2f).SetDelay(0.2f);
    }

    /// <summary>
    /// Places, orients and scales the shield from the two index fingertips, then turns its size
    /// into CurrentTime and deploys it automatically at full size.
    /// </summary>
    private void UpdateTransformation()
    {
        var leftTip = OVRHandData.GetLeftHand().IndexTip;
        var leftHandPos = leftTip.position;
        var rightTip = OVRHandData.GetRightHand().IndexTip;
        var rightHandPos = rightTip.position;

        // vHandsLine runs from the right fingertip to the left one, and the shield is centred on
        // its midpoint.
        Vector3 vHandsLine = leftHandPos - rightHandPos;
        Vector3 vMidPt = (leftHandPos + rightHandPos) * 0.5f;

        transform.position = vMidPt;

        var centerEyeObj = OVRHandData.centerEye.gameObject;
        Vector3 vDesiredForward = vHandsLine.normalized;
        Vector3 upGaze = OVRHandData.centerEye.up;
        // Crossing the hand line with the gaze's up axis gives a normal perpendicular to both.
        // After LookRotation the hand line lies in the shield's right/up plane, so the fingertips
        // sit at opposite corners.
        Vector3 vDesiredRight = -Vector3.Cross(vDesiredForward, upGaze);
        transform.rotation = Quaternion.LookRotation(vDesiredRight, upGaze);

        // Width and height are the hand line's components along the shield's axes; e.g. components
        // 0.4 and 0.3 give a scale of (0.42, 0.315, 0.4) with the 5% margin.
        float shieldWidth = Vector3.Project(vHandsLine, transform.right).magnitude;
        float shieldHeight = Vector3.Project(vHandsLine, transform.up).magnitude;

        transform.localScale = new Vector3(shieldWidth * 1.05f, shieldHeight * 1.05f, 0.4f);

        ShieldStatus.transform.rotation = transform.rotation;
        // The status sits at the left fingertip, nudged 10% of the width along right and 10% of
        // the height toward the other fingertip's height, so it rests just inside that corner; its
        // scale is the larger side capped at 0.4.
        ShieldStatus.transform.position = leftTip.transform.position;
        ShieldStatus.transform.position += ShieldStatus.transform.right * shieldWidth * 0.1f;
        ShieldStatus.transform.position -= ShieldStatus.transform.up * shieldHeight * 0.1f * (Vector3.Dot(vHandsLine, transform.up) > 0 ? 1 : -1);

        float statusScale = Mathf.Min(Mathf.Max(shieldWidth, shieldHeight), 0.4f);
        ShieldStatus.transform.localScale = new Vector3(statusScale, statusScale, 0.01f);

        float prevTime = CurrentTime;
        float shortSphereLen = 0.8f;
        float longSphereLen = 0.2f;

        {
            float maxPossibleLen = Mathf.Max(shieldWidth, shieldHeight);
            float minPossibleLen = Mathf.Min(shieldWidth, shieldHeight);
            // A shape is valid when its larger side is above 0.2 and under twice the smaller side.
            // The larger side is clamped to 0.8 and mapped linearly, so 0.2 gives 16 seconds and
            // 0.8 gives 8. For example, sides 0.4 and 0.3 give ratio 1 − 0.2/0.6 ≈ 0.667 and
            // CurrentTime ≈ 13.33.
            if (maxPossibleLen > longSphereLen && maxPossibleLen < minPossibleLen * 2)
            {
                maxPossibleLen = Mathf.Min(shortSphereLen, maxPossibleLen);

                float ratio = 1.0f - (maxPossibleLen - longSphereLen) / (shortSphereLen - longSphereLen);
                CurrentTime = ratio * (MaxPossibleTime - MinPossibleTime) + MinPossibleTime;

                ShieldStatus.transform.GetChild(2).GetComponent<TextMesh>().color = Color.white;
                var tickRoot = ShieldStatus.transform.GetChild(3);
                var frontTick = tickRoot.GetChild(0).GetComponent<MeshRenderer>().material;
                frontTick.color = frontTick.color.CopyAlphaAndReplace(Color.white);
                var backTick = tickRoot.GetChild(1).GetComponent<MeshRenderer>().material;
                backTick.color = backTick.color.CopyAlphaAndReplace(Color.white);

                // Ratio reaches 0 only when the larger side hits 0.8, and prevTime > 8 requires
                // the previous frame to have been smaller. The shield therefore deploys on the
                // frame it is stretched to full size, mirroring the trigger-release deploy in
                // Update.
                if (ratio <= 0 && prevTime > MinPossibleTime)
                {
                    RFXManager.Rumble(RFXManager.OnShieldLargeClip);
                    IsDeployed = true;
                    MoveToCenter();
                    gestureDetector.AddShieldEffect(gameObject);

                    var colorToUse = BlueActivatedColor.CopyAndSetAlpha(0.7f);
                    if (MyNetworkManager.GetInstance() && !MyNetworkManager.GetInstance().IsServer())
                        colorToUse = RedActivatedColor.CopyAndSetAlpha(0.7f);

                    foreach(var mr in transform.GetChild(3).GetComponentsInChildren<MeshRenderer>())
                    {
                        // The colored meshes ease toward the active color over the whole lifetime,
                        // which is 8 seconds on this path.
                        mr.material.DOColor(colorToUse, CurrentTime);
                    }

                    var miniMat = transform.GetChild(0).GetComponent<MeshRenderer>().material;
                    // A quick flash to 0.9 alpha, then the material settles at 0.3.
                    miniMat.DOColor(colorToUse.CopyAndSetAlpha(0.9f), 0.1f).OnComplete(() =>
                    {
                        miniMat.DOColor(colorToUse.CopyAndSetAlpha(0.3f), 0.3f);
                    });

                    // A relative nudge of 0.1 along the shield's forward axis.
                    transform.DOMove(transform.forward * 0.1f, 0.1f).SetRelative();

                    SFXManager.PlayShieldActivated(gameObject);
                    IsActivated = false;
                    gestureDetector.IsDeploying = false;

                    ShieldAudio.DOKill();
                    ShieldAudio.DOFade(0f, 0.2f);
                }
                else if (prevTime == 0)
                {
                    RFXManager.Rumble(RFXManager.OnShieldLargeClip);
                }

                // The collider is enabled only while the shape is valid.
                GetComponent<BoxCollider>().enabled = true;
            }
            else
            {
                CurrentTime = 0;
                GetComponent<BoxCollider>().enabled = false;

                // Rumbles once, on the frame a valid shape turns invalid.
                if (prevTime > 0)
                {
                    RFXManager.Rumble(RFXManager.OnShieldMiniClip);
                }

                ShieldStatus.transform.GetChild(2).GetComponent<TextMesh>().color = Color.red;
                var tickRoot = ShieldStatus.transform.GetChild(3);
                var frontTick = tickRoot.GetChild(0).GetComponent<MeshRenderer>().material;
                frontTick.color = frontTick.color.CopyAlphaAndReplace(Color.red);
                var backTick = tickRoot.GetChild(1).GetComponent<MeshRenderer>().material;
                backTick.color = backTick.color.CopyAlphaAndReplace(Color.red);
            }
        }

        {
            // For example, 12 seconds gives 0.75, the text "75" (truncated) and a tick angle of
            // 90.
            float curRatio = CurrentTime / MaxPossibleTime;
            ShieldStatus.transform.GetChild(2).GetComponent<TextMesh>().text = ((int)(curRatio * 100)).ToString();
            UpdateTick(curRatio);
        }
    }

    /// <summary>
    /// Rotates the tick root about z by (1 − percentage) × 360 degrees, so 16 seconds gives 0 and 4
    /// seconds (25%) gives 270.
    /// </summary>
    private void UpdateTick(float percentage)
    {
        ShieldStatus.transform.GetChild(3).transform.localEulerAngles = new Vector3(0, 0, (1 - percentage) * 360);
    }

    /// <summary>
    /// Parents the status to the shield and slides it to local (0, 0.375, 0) over 0.3 seconds, then
    /// sets FinishedMoving when the slide completes.
    /// </summary>
    private void MoveToCenter()
    {
        {
            FinishedMoving = false;
            var vHandCenter = transform.position;

            float shieldScale = transform.localScale.y;
            Vector3 vCenter = transform.position + 0.4f * shieldScale * transform.up;
            ShieldStatus.transform.parent = transform;
            ShieldStatus.transform.DOLocalMove(new Vector3(0, 0.375f, 0), 0.3f)
                .OnComplete(() =>
                {
                    FinishedMoving = true;
                });
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (IsDeployed)
        {
            {
                CurrentTime -= Time.deltaTime;
            }
            // Expiry: each colored part flashes the active color for 0.1 s and fades to
            // transparent over 0.2 s. Meanwhile the child 0 material fades over 0.9 s, and its
            // completion destroys the shield together with the status parented to it.
            if (CurrentTime <= 0)
            {
                CurrentTime = 0;
                IsDeployed = false;

                var colorToUse = BlueActivatedColor;
                if (MyNetworkManager.GetInstance() && !MyNetworkManager.GetInstance().IsServer())
                    colorToUse = RedActivatedColor;

                var allColorMeshRenderer = transform.GetChild(3).GetComponentsInChildren<MeshRenderer>();
                for (int i = 0; i < allColorMeshRenderer.Length; ++i)
                {
                    var mr = allColorMeshRenderer[i];
                    // Stops the lifetime-long color tween started at deploy before the flash.
                    mr.material.DOKill();
                    // mr is declared inside the loop body, so each callback fades its own
                    // renderer.
                    mr.material.DOColor(colorToUse, 0.1f).OnComplete(() =>
                    {
                        mr.material.DOColor(colorToUse.CopyAndSetAlpha(0), 0.2f);
                    });
                }

                var miniMat = transform.GetChild(0).GetComponent<MeshRenderer>().material;
                miniMat.DOColor(miniMat.color.CopyAndSetAlpha(0), 0.9f).OnComplete(() =>
                {
                    Destroy(gameObject);
                });

                ShieldStatus.transform.DOShakePosition(0.15f, 0.02f, 10, 90, false, true);

                var tickRoot = ShieldStatus.transform.GetChild(3);
                var frontChild = tickRoot.GetChild(0).GetComponent<MeshRenderer>().material;
                frontChild.DOColor(colorToUse, 0.1f).OnComplete(() =>
                {
                    frontChild.DOColor(colorToUse.CopyAndSetAlpha(0), 0.2f);
                });
                var backChild = tickRoot.GetChild(1).GetComponent<MeshRenderer>().material;
                backChild.DOColor(colorToUse, 0.1f).OnComplete(() =>
                {
                    backChild.DOColor(colorToUse.CopyAndSetAlpha(0), 0.2f);
                });

                var frontIcon = ShieldStatus.transform.GetChild(0).GetComponent<MeshRenderer>().material;
                frontIcon.DOColor(colorToUse, 0.1f).OnComplete(() =>
                {
                    frontIcon.DOColor(colorToUse.CopyAndSetAlpha(0), 0.2f);
                });

                var backIcon = ShieldStatus.transform.GetChild(1).GetComponent<MeshRenderer>().material;
                backIcon.DOColor(colorToUse, 0.1f).OnComplete(() =>
                {
                    backIcon.DOColor(colorToUse.CopyAndSetAlpha(0), 0.2f);
                });

                var tm = ShieldStatus.transform.GetChild(2).GetComponent<TextMesh>();
                DOTween.To(()=> tm.color, x => tm.color = x, colorToUse, 0.1f).OnComplete(()=> {
                    DOTween.To(() => tm.color, x => tm.color = x, colorToUse.CopyAndSetAlpha(0), 0.1f);
                });

                // The detector is told at once and the collider turns off, so the shield stops
                // counting for the detector and stops blocking during the fade.
                gestureDetector.RemoveShieldEffect(gameObject);
                GetComponent<BoxCollider>().enabled = false;

                SFXManager.PlayShieldActivated(gameObject);
            }
            else
            {
                float curRatio = CurrentTime / MaxPossibleTime;
                ShieldStatus.transform.GetChild(2).GetComponent<TextMesh>().text = ((int)(curRatio * 100)).ToString();
                UpdateTick(curRatio);
            }

            // Also runs on the expiry frame.
            CheckForPush();
        }
        else if (IsActivated)
        {
            // Either trigger at or below 0.8 ends sizing; both must stay above it to keep
            // stretching.
            if (OVRInput.Get(OVRInput.RawAxis1D.LIndexTrigger) <= 0.8
                || OVRInput.Get(OVRInput.RawAxis1D.RIndexTrigger) <= 0.8)
            {
                IsActivated = false;
                gestureDetector.IsDeploying = false;

                // CurrentTime holds the last frame's layout result, or 0 after
                // PrematureDestroyShield, so 0 means the shape was invalid at release.
                if (CurrentTime == 0)
                {
                    // Failure path: the status was never parented here, so it is destroyed
                    // explicitly alongside the shield.
                    IsDeployed = false;
                    ShieldStatus.transform.DOScale(0.0f, 0.2f);
                    transform.DOScale(0.0f, 0.2f);
                    transform.DOShakePosition(0.2f, 0.01f, 10, 90f, false, true)
                              .OnComplete(()=> {
                                  Destroy(ShieldStatus);
                                  Destroy(gameObject);
                              });
                    SFXManager.PlayError(gameObject);


                    var camTransform = OVRHandData.centerEye;
                    var shieldAlert = Instantiate(ShieldAlertPrefab);
                    shieldAlert.transform.position = transform.position;
                    shieldAlert.transform.LookAt(camTransform);
                    // LookAt points the alert's forward at the camera, so stepping −0.15 along it
                    // places the alert 0.15 units beyond the shield as seen by the viewer.
                    shieldAlert.transform.position = shieldAlert.transform.forward * -0.15f + shieldAlert.transform.position;
                    gestureDetector.ErrorTriggered();
                }
                else
                {
                    // Deploys with the lifetime from the last layout, so the colors ease in over 8
                    // to 16 seconds.
                    IsDeployed = true;
                    MoveToCenter();
                    gestureDetector.AddShieldEffect(gameObject);

                    var colorToUse = BlueActivatedColor.CopyAndSetAlpha(0.7f);
                    if (MyNetworkManager.GetInstance() && !MyNetworkManager.GetInstance().IsServer())
                        colorToUse = RedActivatedColor.CopyAndSetAlpha(0.7f);

                    foreach (var mr in transform.GetChild(3).GetComponentsInChildren<MeshRenderer>())
                    {
                        mr.material.DOColor(colorToUse, CurrentTime);
                    }

                    var miniMat = transform.GetChild(0).GetComponent<MeshRenderer>().material;
                    miniMat.DOColor(colorToUse.CopyAndSetAlpha(0.9f), 0.1f).OnComplete(() =>
                    {
                        miniMat.DOColor(colorToUse.CopyAndSetAlpha(0.3f), 0.3f);
                    });
                    transform.DOMove(transform.forward * 0.1f, 0.1f).SetRelative();
                    SFXManager.PlayShieldActivated(gameObject);
                }
                // Runs for both the failure and the deploy outcome.
                ShieldAudio.DOKill();
                ShieldAudio.DOFade(0f, 0.2f);
                RFXManager.Rumble(RFXManager.OnShieldLargeClip);
            }
            else
            {
                // Still sizing, so the shield is laid out again every frame.
                UpdateTransformation();
            }
        }
    }

    /// <summary>
    /// Only while deployed does a hit play the flash, dissolve and shake effects and drain 1.2
    /// seconds of lifetime; the damaged sound plays in every state.
    /// </summary>
    public void TakeDamage()
    {
        if (IsDeployed)
        {
            var colorToUse = BlueActivatedColor;
            if (MyNetworkManager.GetInstance() && !MyNetworkManager.GetInstance().IsServer())
                colorToUse = RedActivatedColor;

            var miniMat = transform.GetChild(0).GetComponent<MeshRenderer>().material;

            miniMat.DOKill();
            // DOKill first, so a repeated hit restarts the gray flash and the 0.2 dissolve pulse
            // instead of piling up tweens.
            miniMat.DOColor(new Color(0.75f, 0.75f, 0.75f, 0.2f), 0.1f).OnComplete(() =>
            {
                miniMat.DOColor(colorToUse.CopyAndSetAlpha(0.3f), 0.5f);
            });
            miniMat.DOFloat(0.2f, "_DissolveAmount", 0.1f).OnComplete(()=> {
                miniMat.DOFloat(0f, "_DissolveAmount", 0.5f);
            });

            float duration = 0.6f;
            float strength = 0.01f;

            // Each shake starts from a zeroed local position, so a hit landing mid-shake doesn't
            // begin from an offset.
            transform.GetChild(0).localPosition = Vector3.zero;
            transform.GetChild(0).DOShakePosition(duration, strength, 10, 90);

            transform.GetChild(3).localPosition = Vector3.zero;
            transform.GetChild(3).DOShakePosition(duration, strength, 10, 90);

            ++hitCount;
            #region icon animations

            var damageMat = transform.GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material;
            damageMat.DOKill();
            // The dissolve dips to 0.45 − 0.05·hitCount, then eases to 1 − 0.1·hitCount: the first
            // hit goes 0.40 then 0.90, the third 0.30 then 0.70. The callback reads hitCount when
            // it fires.
            damageMat.DOFloat(0.45f - hitCount * 0.05f, "_DissolveAmount", 0.2f).OnComplete(() =>
            {
                damageMat.DOFloat(1 - hitCount * 0.1f, "_DissolveAmount", 1f);
            });

            //UI part
            ShieldStatus.transform.GetChild(3).DOKill();
            ShieldStatus.transform.GetChild(3).localPosition = Vector3.zero;
            ShieldStatus.transform.GetChild(3).DOShakePosition(duration, 0.005f, 10, 90);

            // After a push the tick root is reset to 2.5, the scale CheckForPush tweens it to,
            // otherwise to 1, before the relative punch.
            var scaleAmount = hasBeenPushed ? 2.5f : 1f;
            ShieldStatus.transform.GetChild(3).localScale = new Vector3(scaleAmount, scaleAmount, scaleAmount);
            ShieldStatus.transform.GetChild(3).DOPunchScale(new Vector3(2f, 2f, 2f), duration, 1, 0.2f).SetRelative();

            var frontIcon = ShieldStatus.transform.GetChild(0).GetComponent<MeshRenderer>().material;
            frontIcon.DOKill();
            frontIcon.DOColor(Color.white.CopyAndSetAlpha(0.3f), 0.2f).OnComplete(() =>
            {
                frontIcon.DOColor(Color.white.CopyAndSetAlpha(1f), 0.2f);
            });

            var backIcon = ShieldStatus.transform.GetChild(1).GetComponent<MeshRenderer>().material;
            backIcon.DOKill();
            backIcon.DOColor(Color.white.CopyAndSetAlpha(0.3f), 0.2f).OnComplete(() =>
            {
                backIcon.DOColor(Color.white.CopyAndSetAlpha(1f), 0.2f);
            });
            #endregion

            float taken = 0;
            // taken tweens from 0 to 1.2 over 0.2 seconds, and each step subtracts only its
            // increment, so a total of 1.2 seconds drains from CurrentTime over that time.
            DOTween.To(() => taken, x => { CurrentTime -= x - taken; taken = x; }, 1.2f, 0.2f);
        }
        else if (IsActivated)
        {

        }

        SFXManager.PlayShieldDamaged(gameObject);
    }

    private void OnTriggerEnter(Collider other)
    {
    }

    /// <summary>
    /// Each hand's SpellPosition is sampled once per frame. A push is a change of side relative to
    /// the shield plane while the hand is within 42% of the shield's local scale from its center
    /// along both right and up.
    /// </summary>
    private void CheckForPush()
    {
        bool hasPushed = false;
        float speed = 0f;
        Vector3 dir = Vector3.zero;

        rightHandSpellPrevPos = rightHandSpellCurrPos;
        rightHandSpellCurrPos = rightHandSpellTrans.position;

        Vector3 vRightSpellHand = rightHandSpellCurrPos - transform.position;
        bool isRightOutside = Vector3.Dot(vRightSpellHand, transform.forward) > 0;
        bool isRightOutsidePrev = Vector3.Dot(rightHandSpellPrevPos - transform.position, transform.forward) > 0;
        if (isRightOutside != isRightOutsidePrev)
        {
            if (Vector3.Project(vRightSpellHand, transform.right).magnitude < transform.localScale.x * 0.42f)
            {
                if (Vector3.Project(vRightSpellHand, transform.up).magnitude < transform.localScale.y * 0.42f)
                {
                    // Speed and direction come from the right controller's velocity, rotated from
                    // tracking space into world space.
                    speed = OVRInput.GetLocalControllerVelocity(OVRInput.Controller.RTouch).magnitude;
                    dir = OVRHandData.trackingSpace.localToWorldMatrix.MultiplyVector(OVRInput.GetLocalControllerVelocity(OVRInput.Controller.RTouch)).normalized;
                    hasPushed = true;
                }
            }
        }

        leftHandSpellPrevPos = leftHandSpellCurrPos;
        leftHandSpellCurrPos = leftHandSpellTrans.position;

        Vector3 vLeftSpellHand = leftHandSpellCurrPos - transform.position;
        bool isLeftOutside = Vector3.Dot(vLeftSpellHand, transform.forward) > 0;
        bool isLeftOutsidePrev = Vector3.Dot(leftHandSpellPrevPos - transform.position, transform.forward) > 0;
        // The left hand is tested second, so if both hands cross in one frame, its speed and
        // direction win.
        if (isLeftOutside != isLeftOutsidePrev)
        {
            float leftProjLen = Vector3.Project(vLeftSpellHand, transform.right).magnitude;
            float leftUpLen = Vector3.Project(vLeftSpellHand, transform.up).magnitude;
            if (Vector3.Project(vLeftSpellHand, transform.right).magnitude < transform.localScale.x * 0.42f)
            {
                if (Vector3.Project(vLeftSpellHand, transform.up).magnitude < transform.localScale.y * 0.42f)
                {
                    speed = OVRInput.GetLocalControllerVelocity(OVRInput.Controller.LTouch).magnitude;
                    dir = OVRHandData.trackingSpace.localToWorldMatrix.MultiplyVector(
                        OVRInput.GetLocalControllerVelocity(OVRInput.Controller.LTouch)).normalized;
                    hasPushed = true;
                }
            }
        }

        if (hasPushed)
        {
            // Kill(false) stops the previous push where it is, and DOKill stops the status
            // object's own tweens, so the new push starts from the current pose.
            if (moveSeq != null)
                moveSeq.Kill(false);
            ShieldStatus.transform.DOKill();

            moveSeq = DOTween.Sequence();

            float time = 0.5f;
            // Distance and growth scale with hand speed through the detector's multipliers; e.g.
            // speed 2 with a ScaleMultipler of 0.25 enlarges width and height by 1.5 while keeping
            // depth.
            float moveDist = gestureDetector.DistMultiplier * speed;
            float scaleMultiplier = 1f + gestureDetector.ScaleMultipler * speed;

            Vector3 vMovedPos = transform.position + dir * moveDist;
            Vector3 vScale = new Vector3(transform.localScale.x * scaleMultiplier, transform.localScale.y * scaleMultiplier, transform.localScale.z);

            moveSeq.Append(transform.DOMove(vMovedPos, time).SetEase(Ease.OutSine));
            // Inserting at 0 runs the scale alongside the move over the same 0.5 s.
            moveSeq.Insert(0, transform.DOScale(vScale, time).SetEase(Ease.OutSine));

            var tickRoot = ShieldStatus.transform.GetChild(3);
            // After a push the tick grows to 2.5 and turns opaque, the text shrinks to nothing and
            // the icons go to 0.39; hasBeenPushed keeps later hits at the 2.5 tick scale.
            tickRoot.DOScale(2.5f, time * 0.5f);
            var frontTick = tickRoot.GetChild(0).GetComponent<MeshRenderer>().material;
            frontTick.DOColor(frontTick.color.CopyAndSetAlpha(1f), time);
            var backTick = tickRoot.GetChild(1).GetComponent<MeshRenderer>().material;
            backTick.DOColor(backTick.color.CopyAndSetAlpha(1f), time);
            ShieldStatus.transform.GetChild(2).DOScale(0f, time);

            ShieldStatus.transform.GetChild(0).DOScale(0.39f, time);
            ShieldStatus.transform.GetChild(1).DOScale(0.39f, time);
            hasBeenPushed = true;
            SFXManager.PlayShieldMove(gameObject);

            // Trails, including inactive ones, are shown only while the push sequence runs; the
            // completion fetches them again to hide them.
            var trailList = transform.GetComponentsInChildren<TrailRenderer>(true);
            foreach (TrailRenderer trail in trailList)
            {
                trail.gameObject.SetActive(true);
            }

            moveSeq
                .OnComplete(() =>
                {
                    trailList = transform.GetComponentsInChildren<TrailRenderer>(true);
                    foreach (TrailRenderer trail in trailList)
                    {
                        trail.gameObject.SetActive(false);
                    }
                });
        }
    }

    /// <summary>
    /// Zero lifetime makes the next deployed Update run the expiry path, while the tick root
    /// rotates back to zero over 0.2 seconds.
    /// </summary>
    public void PrematureDestroyShield()
    {
        CurrentTime = 0;
        ShieldStatus.transform.GetChild(3).transform.DOLocalRotate(Vector3.zero, 0.2f);
    }
}
