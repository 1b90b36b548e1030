/*
 * Runs a step-by-step VR tutorial as a state machine. Once per frame, Update calls the method that
 * the dictionary maps to the current step. Each step method polls the two hands (held elements,
 * hovered objects, held spells) or the two targets' hit flags, and when its condition is met it
 * starts DOTween animations and sets the next step. Several steps park in IDLE_STATE and resume
 * through Invoke calls made by method name, so renaming those methods also means changing the
 * strings. The flow goes from the wall intro through picking, examining, passing between hands,
 * flicking each way and merging, then three rounds of hitting both targets before the arena scene
 * loads.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using UnityEngine.SceneManagement;
using ExtensionMethods;

/// <summary>
/// Start searches this object's own children for the hand anchors, so the component must sit above
/// LeftHandAnchor and RightHandAnchor in the hierarchy.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in the inspector. Initialize uses it to spawn the tutorial set, IntroPart1 to
    /// create the fire orb, and the flick checks to move the remaining orbs in.
    /// </summary>
    public ElementSpawner elementSpawner;

    /// <summary>
    /// Instantiated by CreateLeftFlick, CreateRightFlick and CheckFlick. Each must carry the
    /// matching LeftFlickExample or RightFlickExample component.
    /// </summary>
    public GameObject FlickExampleRightPrefab;
    public GameObject FlickExampleLeftPrefab;

    /// <summary>
    /// Hidden in Start and revealed by IntroMerge. Both need an InfinityTarget whose IsHit flag
    /// gates the three throwing steps.
    /// </summary>
    public GameObject TargetLeft;
    public GameObject TargetRight;
    /// <summary>
    /// Needs a TextMesh and at least three children. IntroThrow, IntroLob and IntroFris toggle
    /// children 0, 1 and 2 to show which throw is current.
    /// </summary>
    public GameObject ThrowObject;

    private L_HandMovementV2 LeftHand;
    private R_HandMovementV2 RightHand;

    ShowTextOn1Side LeftShowScript;
    ShowTextOn1Side RightShowScript;

    private TextMesh LeftTutorialOutText;
    private TextMesh LeftTutorialInText;
    private TextMesh RightTutorialOutText;
    private TextMesh RightTutorialInText;

    private float DummyTweenVariable = 0.0f;

    private Transform CenterWall, CenterWallText;

    /// <summary>
    /// Starts at INITIALIZE, so the first Update runs Initialize.
    /// </summary>
    private TutorialSteps CurrentTutorialMode = TutorialSteps.INITIALIZE;

    /// <summary>
    /// Must hold an entry for every TutorialSteps value, because Update indexes it directly and a
    /// missing key would throw on every frame.
    /// </summary>
    private Dictionary<TutorialSteps, FunctionType> FunctionList;
    private delegate void FunctionType();

    AttentionText Inst1, Inst2, Inst3, InstExamine;

    /// <summary>
    /// Index into the four hover texts. It is reset to 0 when a text sequence starts, and the
    /// repeating invoke stops once it passes 3.
    /// </summary>
    int PracticePicking_HoverCount;
    /// <summary>
    /// True when the orb was in the left hand at the start of the pass prompt. CheckChangeHand
    /// waits for that hand to become empty.
    /// </summary>
    bool ChangeHand_StartFromLeft;
    /// <summary>
    /// Set when the pass completes. The first flick example spawns here 0.8 s later.
    /// </summary>
    Vector3 ChangeHand_LastPos;
    /// <summary>
    /// Both are nulled when the pass completes. Which one exists later tells CheckFlick which flick
    /// has just been done.
    /// </summary>
    GameObject leftFlickExample, rightFlickExample;

    /// <summary>
    /// Text detached from the first flick example. The left and right flick checks reuse it and
    /// destroy it after the second flick.
    /// </summary>
    TextMesh flickingTextMesh;

    TextMesh InstMerge;

    /// <summary>
    /// Whether the hand being watched held an element on the previous frame. A flick is detected on
    /// the frame both hands are empty right after that hand held something.
    /// </summary>
    bool CheckFlick_Last;

    void Start()
    {
        // If a named object is missing, GameObject.Find returns null and these lines throw, which
        // stops Start.
        LeftHand = transform.FindRecurse("LeftHandAnchor").GetComponent<L_HandMovementV2>();
        RightHand = transform.FindRecurse("RightHandAnchor").GetComponent<R_HandMovementV2>();

        CenterWall = GameObject.Find("CenterWall").transform;
        CenterWallText = GameObject.Find("CenterText").transform;

        FunctionList = new Dictionary<TutorialSteps, FunctionType>
        {
            { TutorialSteps.INITIALIZE, Initialize },
            { TutorialSteps.INTRO_PART1, IntroPart1 },
            { TutorialSteps.PRACTICE_PICKING, PracticePicking },
            { TutorialSteps.DO_EXAMINE, CheckExamine },
            { TutorialSteps.CHANGE_HAND, CheckChangeHand },
            { TutorialSteps.FLICK_CHECK, CheckFlick },
            { TutorialSteps.CHECK_LEFT_FLICK, CheckLeftFlick },
            { TutorialSteps.CHECK_RIGHT_FLICK, CheckRightFlick },
            { TutorialSteps.IDLE_STATE, IdleState },
            { TutorialSteps.INTRO_MERGE, IntroMerge },
            { TutorialSteps.INTRO_THROW, IntroThrow },
            { TutorialSteps.INTRO_LOB, IntroLob },
            { TutorialSteps.INTRO_FRIS, IntroFris },

        };

        Inst1 = GameObject.Find("Inst1").GetComponent<AttentionText>();
        Inst2 = GameObject.Find("Inst2").GetComponent<AttentionText>();
        Inst3 = GameObject.Find("Inst3").GetComponent<AttentionText>();
        InstExamine = GameObject.Find("InstExamine").GetComponent<AttentionText>();
        InstMerge = GameObject.Find("InstMerge").GetComponent<TextMesh>();
        // Made fully transparent so the merge hint stays invisible until a flick check fades it
        // in.
        InstMerge.color = InstMerge.color.CopyAndSetAlpha(0.0f);

        // Hidden until the player holds a spell in IntroMerge.
        TargetLeft.SetActive(false);
        TargetRight.SetActive(false);
        ThrowObject.SetActive(false);
    }

    void Update()
    {
        // The current step runs before the key checks, so a jump made by a key press takes effect
        // on the next frame.
        FunctionList[CurrentTutorialMode]();
        if(Input.GetKeyDown(KeyCode.Plus))
        {
            // Jumps straight to the picking practice, skipping the wall intro and the fire orb
            // prompt.
            CurrentTutorialMode = TutorialSteps.PRACTICE_PICKING;
        }


        if (Input.GetKeyDown(KeyCode.F1))
        {
            // Scenes are loaded by name, so these names must match scenes included in the build.
            SceneManager.LoadScene("Network 2");
        }

        if (Input.GetKeyDown(KeyCode.F2))
        {
            SceneManager.LoadScene("The Arena");
        }


    }

    /// <summary>
    /// Runs for a single frame. Besides spawning, it turns off picking, snatching and discarding on
    /// both hands, so nothing can be grabbed until PracticePicking enables picking on the first
    /// hover.
    /// </summary>
    private void Initialize()
    {
        elementSpawner.InitTutorialSpawn();
        CurrentTutorialMode = TutorialSteps.INTRO_PART1;

        // The center text starts invisible and is faded in by IntroPart1.
        CenterWallText.GetComponent<TextMesh>().color = CenterWallText.GetComponent<TextMesh>().color.CopyAndSetAlpha(0.0f);

        LeftHand.SetBallPicking(false);
        LeftHand.SetBallSnatching(false);
        LeftHand.SetBallDiscarding(false);
        RightHand.SetBallPicking(false);
        RightHand.SetBallSnatching(false);
        RightHand.SetBallDiscarding(false);
    }

    private void IntroPart1()
    {
        // know if user has looked at the center Wall
        float viewAngle = Vector3.Angle(OVRHandData.centerEye.forward, CenterWallText.position - OVRHandData.centerEye.position);
        // Fires once the gaze is within a 20 degree cone of the text. For example, the text lying
        // 15 degrees off the eye's forward axis passes, and 25 degrees does not.
        if (viewAngle < 20.0f)
        {
            // The text fades in while rising to y = 3 over 4 s. When the move completes, a second
            // 4 s fade takes it back to transparent.
            float moveTime = 4.0f;
            TextMesh tm = CenterWallText.GetComponent<TextMesh>();
            (DOTween.ToAlpha(() => tm.color, x => tm.color = x, 1.0f, moveTime)).SetEase(Ease.OutSine);
            (CenterWallText.DOMoveY(3.0f, moveTime, false)).SetEase(Ease.OutSine).OnComplete(() =>
            {
                (DOTween.ToAlpha(() => tm.color, x => tm.color = x, 0.0f, moveTime)).SetEase(Ease.OutSine);
            });
            // Inst1 targets this orb's first child, so the spawned orb must have at least one
            // child.
            GameObject FireOrb = elementSpawner.TutorialCreateOneFire();

            // CenterWall dissolve away
            (CenterWall.GetComponent<MeshRenderer>().material.DOFloat(0.0f, "_DissolveAmount", 2.0f)).SetEase(Ease.OutSine).OnComplete(() =>
            {
                // Waits for the 2 s wall dissolve. Once the player looks at Inst1, Inst2 opens
                // after 3 s and the picking step starts after 3.5 s.
                Inst1.Activate(FireOrb.transform.GetChild(0).gameObject, true).OnLook(() =>
                {
                    Invoke("LookedAtFireOrb", 3.5f);
                    Invoke("ActivateInst2", 3.0f);
                });
            });

            // Moving to IDLE_STATE in the same frame makes this block run only once. Progress
            // resumes through LookedAtFireOrb.
            CurrentTutorialMode = TutorialSteps.IDLE_STATE;
        }
    }

    void ActivateInst2()
    {
        // Points Inst2 at the object Inst1 currently targets, which is the fire orb's child. It
        // runs half a second before Inst1 is deactivated.
        Inst2.Activate(Inst1.TargetObject, true);
    }

    void LookedAtFireOrb()
    {
        Inst1.Deactivate();
        // Hands control back to the per-frame loop, which now polls for hovering and grabbing.
        CurrentTutorialMode = TutorialSteps.PRACTICE_PICKING;
    }
    void ChangeHoverText()
    {
        // Called every 0.05 s by InvokeRepeating. Each call shows the string for the current count
        // and then increments it. Calls at 0, 0.05, 0.1 and 0.15 s show cases 0 to 3, after which
        // the count reaches 4 and the repeat is cancelled.
        switch (PracticePicking_HoverCount)
        {
            case 0:
                Inst2.Text.text = "aPvlr ytue\nvtni gver!";
                break;
            case 1:
                Inst2.Text.text = " Pulr thue\n tri gver!";
                break;
            case 2:
                Inst2.Text.text = " Pulr thef\n trigg er!";
                break;
            case 3:
                Inst2.Text.text = " Pull the \n trigger! ";
                break;
        }
        PracticePicking_HoverCount++;
        if (PracticePicking_HoverCount > 3) CancelInvoke("ChangeHoverText");
    }
    void UnchangeHoverText()
    {
        // Same four-step pattern as ChangeHoverText, run when the hand moves away. It ends on case
        // 3 and cancels its own repeat.
        switch (PracticePicking_HoverCount)
        {
            case 0:
                Inst2.Text.text = "hPelr yhr \n hrdggvr! ";
                break;
            case 1:
                Inst2.Text.text = "hoevr yor \n hadnovr! ";
                break;
            case 2:
                Inst2.Text.text = "Hoevr yuor\nhadn ovre!";
                break;
            case 3:
                Inst2.Text.text = "Hover your\nhand over!";
                break;
        }
        PracticePicking_HoverCount++;
        if (PracticePicking_HoverCount > 3) CancelInvoke("UnchangeHoverText");
    }

    void OpenExamineInstructions()
    {
        // Invoked 2 s after the grab. It does nothing if the step has already moved on.
        if(CurrentTutorialMode != TutorialSteps.DO_EXAMINE)
        {
            return;
        }
        // The right hand takes priority. If neither hand holds anything, no instruction opens.
        if (RightHand.GetHeldElements().Count > 0)
        {
            InstExamine.Activate(RightHand.GetHeldElements()[0] as GameObject, false);
        }
        else if (LeftHand.GetHeldElements().Count > 0)
        {
            InstExamine.Activate(LeftHand.GetHeldElements()[0] as GameObject, false);
        }
    }

    void CheckExamine()
    {
        // Check if user examined!
        GameObject heldFireball = null;
        // Each frame the examine instruction is kept at a fixed offset from the held orb, with its
        // x offset mirrored by hand: -0.21 for the right hand and +0.21 for the left.
        if (RightHand.GetHeldElements().Count > 0)
        {
            heldFireball = RightHand.GetHeldElements()[0] as GameObject;
            InstExamine.transform.position = heldFireball.transform.position + new Vector3(-0.21f, 0.19f, 0.33f);
        }
        else if (LeftHand.GetHeldElements().Count > 0)
        {
            heldFireball = LeftHand.GetHeldElements()[0] as GameObject;
            InstExamine.transform.position = heldFireball.transform.position + new Vector3(0.21f, 0.19f, 0.33f);
        }
        if (heldFireball)
        {
            ShowOrbDescription OrbDescriptionScript = heldFireball.GetComponent<ShowOrbDescription>();
            // The held object must carry ShowOrbDescription, or this line throws. Once the
            // description has fully shown, the step parks in IDLE_STATE and the pass prompt
            // follows 2 s later.
            if (OrbDescriptionScript.HasShownFully)
            {
                InstExamine.Deactivate();
                CurrentTutorialMode = TutorialSteps.IDLE_STATE;
                Invoke("GoToPassState", 2.0f);
            }
        }
    }

    void GoToPassState()
    {
        // Expects a hand to still hold the orb 2 s after the examine check. If the right hand is
        // empty, it reads the left hand's first element.
        Transform heldFireball;
        if (RightHand.GetHeldElements().Count > 0)
        {
            heldFireball = (RightHand.GetHeldElements()[0] as GameObject).transform;
            Inst3.SetText("Pass it to\nyour left!");
            // Records the starting hand for CheckChangeHand, which waits for that hand to empty.
            ChangeHand_StartFromLeft = false;
        }
        else
        {
            heldFireball = (LeftHand.GetHeldElements()[0] as GameObject).transform;
            Inst3.SetText("Pass it to\nyour right!");
            ChangeHand_StartFromLeft = true;
        }
        
        Inst3.Activate(heldFireball.gameObject, false);

        CurrentTutorialMode = TutorialSteps.CHANGE_HAND;

        // Held counts are read again after Activate. The x offset here is the mirror of
        // CheckExamine's, +0.21 for the right hand and -0.21 for the left.
        if (RightHand.GetHeldElements().Count > 0)
        {
            Inst3.transform.position = Inst3.TargetObject.transform.position + new Vector3(0.21f, 0.19f, 0.33f);
        }
        else
        {
            Inst3.transform.position = Inst3.TargetObject.transform.position + new Vector3(-0.21f, 0.19f, 0.33f);
        }
    }

    void CheckLeftFlick()
    {
        // Runs after the right flick. It needs both hands empty on a frame where the left hand
        // held something on the previous frame.
        if (RightHand.GetHeldElements().Count == 0 && LeftHand.GetHeldElements().Count == 0)
        {
            if (CheckFlick_Last)
            {
                CurrentTutorialMode = TutorialSteps.INTRO_MERGE;
                // The text flashes green in 0.2 s, waits 0.5 s, then fades out over 1 s. Both
                // examples and the text are destroyed only after that, about 1.7 s later.
                Sequence s = DOTween.Sequence();
                s.Append(DOTween.To(() => flickingTextMesh.color, x => flickingTextMesh.color = x, Color.green, 0.2f))
                    .Append(DOTween.To(() => flickingTextMesh.color, x => flickingTextMesh.color = x, Color.green.CopyAndSetAlpha(0.0f), 1.0f).SetDelay(0.5f))
                    .OnComplete(() =>
                  {
                      Destroy(leftFlickExample);
                      Destroy(rightFlickExample);
                       Destroy(flickingTextMesh.gameObject);
                  });
                // The text changes at once, while its color tween is still running.
                flickingTextMesh.text = "Ok!";
                leftFlickExample.GetComponent<LeftFlickExample>().Deinit();
                rightFlickExample.GetComponent<RightFlickExample>().Deinit();

                // The orbs move in straight away. An empty sequence delays the merge hint by 1 s,
                // then fades it in over 0.5 s.
                elementSpawner.MoveInTutorialOrbs();
                s = DOTween.Sequence();
                s.SetDelay(1.0f).OnComplete(() =>
                    {
                        DOTween.ToAlpha(() => InstMerge.color, x => InstMerge.color = x, 1.0f, 0.5f);
                    });

            }
        }
        // Updated after the check on every frame, so the next frame compares against this frame's
        // left-hand state.
        CheckFlick_Last = LeftHand.GetHeldElements().Count > 0;
    }

    void CheckRightFlick()
    {
        // Mirror of CheckLeftFlick, for the flick that follows the left example.
        if (RightHand.GetHeldElements().Count == 0 && LeftHand.GetHeldElements().Count == 0)
        {
            if (CheckFlick_Last)
            {
                CurrentTutorialMode = TutorialSteps.INTRO_MERGE;
                Sequence s = DOTween.Sequence();
                s.Append(DOTween.To(() => flickingTextMesh.color, x => flickingTextMesh.color = x, Color.green, 0.2f))
                    .Append(DOTween.To(() => flickingTextMesh.color, x => flickingTextMesh.color = x, Color.green.CopyAndSetAlpha(0.0f), 1.0f).SetDelay(0.5f))
                    .OnComplete(() =>
                    {
                        Destroy(leftFlickExample);
                        Destroy(rightFlickExample);
                        Destroy(flickingTextMesh.gameObject);
                    });
                flickingTextMesh.text = "Ok!";
                leftFlickExample.GetComponent<LeftFlickExample>().Deinit();
                rightFlickExample.GetComponent<RightFlickExample>().Deinit();

                elementSpawner.MoveInTutorialOrbs();
                s = DOTween.Sequence();
                s.SetDelay(1.0f).OnComplete(() =>
                {
                    DOTween.ToAlpha(() => InstMerge.color, x => InstMerge.color = x, 1.0f, 0.5f);
                });

            }
        }

        // Watches the right hand, because this step follows the right flick.
        CheckFlick_Last = RightHand.GetHeldElements().Count > 0;
    }

    private void IntroFris()
    {
        // Final throw round. Once both targets are hit, it parks in IDLE_STATE so the scene load
        // is started only once.
        if(TargetLeft.GetComponent<InfinityTarget>().IsHit && TargetRight.GetComponent<InfinityTarget>().IsHit)
        {
            CurrentTutorialMode = TutorialSteps.IDLE_STATE;

            ThrowObject.transform.localScale = Vector3.zero;
            // Grows the label for 1 s, waits 1 more second, then loads the arena. The total is
            // about 2 s after both hits.
            ThrowObject.transform.DOScale(0.1f, 1.0f).SetEase(Ease.InOutSine).OnComplete(() =>
            {
                DOTween.Sequence().SetDelay(1.0f).OnComplete(() =>
                {
                    SceneManager.LoadScene("The Arena");
                });
            });
            ThrowObject.GetComponent<TextMesh>().text = "Going to Arena...";
            ThrowObject.transform.GetChild(1).gameObject.SetActive(false);
            ThrowObject.transform.GetChild(2).gameObject.SetActive(false);



        }
    }
    private void IntroLob()
    {
        // Second throw round. The targets are reset with 2.0 and the label pops in from scale 0 to
        // 0.1 over 0.5 s before the frisbee round starts.
        if (TargetLeft.GetComponent<InfinityTarget>().IsHit && TargetRight.GetComponent<InfinityTarget>().IsHit)
        {
            TargetLeft.GetComponent<InfinityTarget>().ResetTarget(2.0f);
            TargetRight.GetComponent<InfinityTarget>().ResetTarget(2.0f);
            float time = 0.5f;

            ThrowObject.transform.localScale = Vector3.zero;
            ThrowObject.transform.DOScale(0.1f, time).SetEase(Ease.InOutSine);
            ThrowObject.GetComponent<TextMesh>().text = "FRISBEE";
            ThrowObject.transform.GetChild(1).gameObject.SetActive(false);
            ThrowObject.transform.GetChild(2).gameObject.SetActive(true);

            CurrentTutorialMode = TutorialSteps.INTRO_FRIS;
        }
    }

    private void IntroThrow()
    {
        // First throw round. It swaps child 0 for child 1, then waits for both targets again in
        // IntroLob.
        if (TargetLeft.GetComponent<InfinityTarget>().IsHit && TargetRight.GetComponent<InfinityTarget>().IsHit)
        {
            TargetLeft.GetComponent<InfinityTarget>().ResetTarget(2.0f);
            TargetRight.GetComponent<InfinityTarget>().ResetTarget(2.0f);
            float time = 0.5f;

            ThrowObject.transform.localScale = Vector3.zero;
            ThrowObject.transform.DOScale(0.1f, time).SetEase(Ease.InOutSine);
            ThrowObject.GetComponent<TextMesh>().text = "LOB";
            ThrowObject.transform.GetChild(0).gameObject.SetActive(false);
            ThrowObject.transform.GetChild(1).gameObject.SetActive(true);

            CurrentTutorialMode = TutorialSteps.INTRO_LOB;
        }
    }

    private void IntroMerge()
    {
        // Holding a spell in either hand reveals the targets. Otherwise, a merge in progress on
        // the left hand's first element only reacts the hint text.
        if (LeftHand.HoldingSpell || RightHand.HoldingSpell)
        {
            // Checking activeSelf makes the reveal run only once, even while the spell stays held.
            if (!TargetLeft.activeSelf)
            {
                TargetLeft.SetActive(true);
                TargetRight.SetActive(true);
                ThrowObject.SetActive(true);

                TargetLeft.transform.localScale = Vector3.zero;
                TargetRight.transform.localScale = Vector3.zero;
                ThrowObject.transform.localScale = Vector3.zero;

                float time = 0.5f;
                TargetLeft.transform.DOScale(2.0f, time).SetEase(Ease.InOutSine);
                TargetRight.transform.DOScale(2.0f, time).SetEase(Ease.InOutSine);
                ThrowObject.transform.DOScale(0.1f, time).SetEase(Ease.InOutSine);

                CurrentTutorialMode = TutorialSteps.INTRO_THROW;

                // Every hand ability is restored for the free throwing rounds.
                LeftHand.SetBallPicking(true);
                LeftHand.SetBallSnatching(true);
                LeftHand.SetBallDiscarding(true);
                RightHand.SetBallPicking(true);
                RightHand.SetBallSnatching(true);
                RightHand.SetBallDiscarding(true);
            }
          
        }
        else if(LeftHand.GetHeldElements().Count > 0 && (LeftHand.GetHeldElements()[0] as GameObject).GetComponent<BallMerge>().IsMerging())
        {
            // A red channel of 1 means the hint has not yet started turning green. Once that tween
            // starts, red drops below 1, so no second tween starts. The InstMerge check stops this
            // after the object is destroyed.
            if(InstMerge && InstMerge.color.r == 1.0f)
            {
                DOTween.To(() => InstMerge.color, x => InstMerge.color = x, Color.green, 0.3f)
                    .OnComplete(() => 
                    {
                        DOTween.To(() => InstMerge.color, x => InstMerge.color = x, Color.green.CopyAndSetAlpha(0.0f), 0.6f)
                            .OnComplete(() =>
                            {
                                Destroy(InstMerge.gameObject);
                            });
                    }); 
            }
        }

    }

    void CheckFlick()
    {
        // Waits for both hands to be empty. If neither example exists yet, which is the case
        // during the 0.8 s before the first one is created, it keeps polling.
        if(LeftHand.GetHeldElements().Count == 0 && RightHand.GetHeldElements().Count == 0)
        {
            if (leftFlickExample)
            {
                flickingTextMesh = leftFlickExample.GetComponent<LeftFlickExample>().GetTextMesh();
                // The text is detached from the finished example and centered at x = 0, so it
                // outlives that example and is reused for the second flick.
                flickingTextMesh.transform.parent = null;
                flickingTextMesh.transform.DOMoveX(0.0f, 0.5f).SetEase(Ease.InOutSine);
                leftFlickExample.GetComponent<LeftFlickExample>().HideStick();
                // Stops the example's earlier movement before starting the new move.
                leftFlickExample.transform.DOKill(false);
                leftFlickExample.transform.DOMove(new Vector3(-0.45f, 1.95f, -6.727f), 2.0f).SetEase(Ease.InOutSine);

                Sequence s = DOTween.Sequence();
                s.Append(DOTween.To(() => flickingTextMesh.color, x => flickingTextMesh.color = x, Color.green, 0.2f))
                    .Append(DOTween.To(() => flickingTextMesh.color, x => flickingTextMesh.color = x, Color.white, 1.0f).SetDelay(1.0f));
                flickingTextMesh.text = "Now try flicking on your right!";

                CurrentTutorialMode = TutorialSteps.CHECK_RIGHT_FLICK;
                // Cleared so the next check only counts a flick after the hand picks something up
                // again.
                CheckFlick_Last = false;

                rightFlickExample = GameObject.Instantiate(FlickExampleRightPrefab);
                // The opposite example starts where the finished one is and slides 2 s to the
                // other side, at x = 0.45 here and -0.45 for the left one.
                rightFlickExample.transform.position = leftFlickExample.transform.position;
                rightFlickExample.transform.GetComponent<RightFlickExample>().Initialize(LeftHand, RightHand);
                rightFlickExample.transform.DOMove(new Vector3(0.45f, 1.95f, -6.727f), 2.0f).SetEase(Ease.InOutSine);
            }
            else if (rightFlickExample)
            {
                flickingTextMesh = rightFlickExample.GetComponent<RightFlickExample>().GetTextMesh();
                flickingTextMesh.transform.parent = null;
                flickingTextMesh.transform.DOMoveX(0.0f, 0.5f).SetEase(Ease.InOutSine);
                rightFlickExample.GetComponent<RightFlickExample>().HideStick();

                Sequence s = DOTween.Sequence();
                s.Append(DOTween.To(() => flickingTextMesh.color, x => flickingTextMesh.color = x, Color.green, 0.2f))
                    .Append(DOTween.To(() => flickingTextMesh.color, x => flickingTextMesh.color = x, Color.white, 1.0f).SetDelay(1.0f));
                flickingTextMesh.text = "Now try flicking on your left!";


                CurrentTutorialMode = TutorialSteps.CHECK_LEFT_FLICK;
                CheckFlick_Last = false;

                leftFlickExample = GameObject.Instantiate(FlickExampleLeftPrefab);
                leftFlickExample.transform.position = rightFlickExample.transform.position;
                leftFlickExample.transform.GetComponent<LeftFlickExample>().Initialize(LeftHand, RightHand);
                leftFlickExample.transform.DOMove(new Vector3(-0.45f, 1.95f, -6.727f), 2.0f).SetEase(Ease.InOutSine);
            }
        }
    }

    /// <summary>
    /// Invoked 0.8 s after the pass completes. It spawns at ChangeHand_LastPos and moves to x =
    /// 0.15 over 2 s.
    /// </summary>
    void CreateLeftFlick()
    {
        leftFlickExample = GameObject.Instantiate(FlickExampleLeftPrefab);
        leftFlickExample.transform.position = ChangeHand_LastPos;
        leftFlickExample.transform.GetComponent<LeftFlickExample>().Initialize(LeftHand, RightHand);
        leftFlickExample.transform.GetComponent<LeftFlickExample>().ShowStick();
        leftFlickExample.transform.DOMove(new Vector3(0.15f, 1.95f, -6.727f), 2.0f).SetEase(Ease.InOutSine);
    }
    /// <summary>
    /// Right-hand counterpart of CreateLeftFlick, with the same spawn point and destination.
    /// </summary>
    void CreateRightFlick()
    {
        rightFlickExample = GameObject.Instantiate(FlickExampleRightPrefab);
        rightFlickExample.transform.position = ChangeHand_LastPos;
        rightFlickExample.transform.GetComponent<RightFlickExample>().Initialize(LeftHand, RightHand);
        rightFlickExample.transform.GetComponent<RightFlickExample>().ShowStick();
        rightFlickExample.transform.DOMove(new Vector3(0.15f, 1.95f, -6.727f), 2.0f).SetEase(Ease.InOutSine);
    }

    void CheckChangeHand()
    {
        // Done as soon as the starting hand holds nothing, whether the orb went to the other hand
        // or was let go.
        if ((ChangeHand_StartFromLeft && LeftHand.GetHeldElements().Count == 0) ||
            !ChangeHand_StartFromLeft && RightHand.GetHeldElements().Count == 0)
        {
            // The instruction flashes green, waits, fades out over 0.6 s, and then deactivates.
            Inst3.CloseLine();

            Sequence s = DOTween.Sequence();
            s.Append(DOTween.To(() => Inst3.Text.color, x => Inst3.Text.color = x, Color.green, 0.2f))
                .Append(DOTween.To(() => Inst3.Text.color, x => Inst3.Text.color = x, Color.green.CopyAndSetAlpha(0.0f), 0.6f).SetDelay(0.4f))
                .OnComplete(() =>
                {
                    Inst3.Deactivate();
                });



            CurrentTutorialMode = TutorialSteps.FLICK_CHECK;

            // Cleared so that CheckFlick ignores empty hands until the delayed creation below
            // runs.
            leftFlickExample = null;
            rightFlickExample = null;

            // Starting from the left means the orb now sits in the right hand, so the right flick
            // is demonstrated first.
            if (ChangeHand_StartFromLeft) Invoke("CreateRightFlick",0.8f);
            else Invoke("CreateLeftFlick", 0.8f);



            // Turning snatching off and discarding on lets the coming flick throw the orb away.
            LeftHand.SetBallSnatching(false);
            RightHand.SetBallSnatching(false);
            LeftHand.SetBallDiscarding(true);
            RightHand.SetBallDiscarding(true);

            // This position is stored before the 0.8 s invoke fires, so the example spawns beside
            // the orb.
            if (ChangeHand_StartFromLeft)
            {
                ChangeHand_LastPos = Inst3.TargetObject.transform.position + new Vector3(0.21f, 0.19f, 0.33f);
            }
            else
            {
                ChangeHand_LastPos = Inst3.TargetObject.transform.position + new Vector3(-0.21f, 0.19f, 0.33f);
            }
        }
        else
        {
            // While waiting, snatching is on so the other hand can take the orb.
            LeftHand.SetBallSnatching(true);
            RightHand.SetBallSnatching(true);

            Vector3 pos;
            if (ChangeHand_StartFromLeft)
            {
                pos = Inst3.TargetObject.transform.position + new Vector3(0.21f, 0.19f, 0.33f);
            }
            else
            {
                pos = Inst3.TargetObject.transform.position + new Vector3(-0.21f, 0.19f, 0.33f);
            }

            // Eases 6% of the remaining gap each frame. For example, a 1 m gap becomes 0.94 m,
            // then about 0.88 m.
            Inst3.transform.position = Vector3.Lerp(Inst3.transform.position, pos, 0.06f);
        }
    }

    void PracticePicking()
    {
        // A grab by either hand ends the practice, and the examine instruction opens 2 s later.
        if (RightHand.GetHeldElements().Count > 0 || LeftHand.GetHeldElements().Count > 0)
        {
            Inst2.Deactivate();
            CurrentTutorialMode = TutorialSteps.DO_EXAMINE;
            Invoke("OpenExamineInstructions", 2.0f);
        }

        else if (Inst2.Seq == null)
        {
            // Change text on hovercheck
            if (RightHand.CurrentHoveringObject != null || LeftHand.CurrentHoveringObject != null)
            {
                // The text color acts as state: white means the hover-away text is showing, so the
                // switch starts only on a change.
                if (Inst2.Text.color == Color.white)
                {
                    DOTween.To(() => Inst2.Text.color, x => Inst2.Text.color = x, Color.green, 0.2f);
                    CancelInvoke("UnchangeHoverText");
                    InvokeRepeating("ChangeHoverText", 0.0f, 0.05f);
                    PracticePicking_HoverCount = 0;
                    // Picking first becomes possible here, on the first hover.
                    LeftHand.SetBallPicking(true);
                    RightHand.SetBallPicking(true);
                }
            }
            else
            {
                if (Inst2.Text.color == Color.green)
                {
                    DOTween.To(() => Inst2.Text.color, x => Inst2.Text.color = x, Color.white, 0.2f);
                    // Cancels the opposite repeat so two text sequences never write to Inst2
                    // together.
                    CancelInvoke("ChangeHoverText");
                    InvokeRepeating("UnchangeHoverText", 0.0f, 0.05f);
                    PracticePicking_HoverCount = 0;
                }
            }
        }
    }

    /// <summary>
    /// Parking step while tweens and delayed invokes finish. Some other method always sets the next
    /// step.
    /// </summary>
    private void IdleState()
    {

    }

    /// <summary>
    /// The values only serve as dictionary keys, and their order has no effect on the flow.
    /// </summary>
    enum TutorialSteps
    {
        INITIALIZE,
        INTRO_PART1,
        PRACTICE_PICKING,
        DO_EXAMINE,
        CHANGE_HAND,
        FLICK_CHECK,
        CHECK_LEFT_FLICK,
        CHECK_RIGHT_FLICK,
        INTRO_MERGE,
        INTRO_THROW,
        INTRO_LOB,
        INTRO_FRIS,
        IDLE_STATE
    }

}
