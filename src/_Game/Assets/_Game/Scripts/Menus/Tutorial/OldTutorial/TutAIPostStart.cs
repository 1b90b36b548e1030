/*
 * Runs the opening tutorial step as an Animator state, taking the player from a greeting to
 * picking up the first fire orb. OnStateEnter either spawns the orb and fires PickupDone after 0.5
 * seconds, or greets the player and waits 2 seconds before checking whether they look at the
 * robot. OnStateUpdate then moves through flags in order: CheckPlayerLooking, CanCheckHover,
 * CanCheckPickup. Delayed DOTween callbacks set each next flag, and the pickup branch fires
 * PickupDone. Alongside this, DoHeadAnimation turns the robot's head each frame from a timer that
 * a looping tween drives.
 */
using DG.Tweening;
using UnityEngine;

public class TutAIPostStart : StateMachineBehaviour
{
    /// <summary>
    /// The robot's GameObject, taken from the Animator and used for the look check and for the head
    /// animation's start point.
    /// </summary>
    private GameObject gameObject;
    private TutorialAI tutAI;

    private bool CanCheckHover;
    private bool CanCheckPickup;

    private bool DoHeadAnimation;
    private bool CheckPlayerLooking;
    private GameObject tapInst;

    /// <summary>
    /// Driven 0→1→0 by headAnim and used as the Lerp factor for the head's look target.
    /// </summary>
    private float HeadAnimationLookTimer;
    private Vector3 HeadStartLookPos;
    /// <summary>
    /// Kept so the pickup branch can kill the looping timer.
    /// </summary>
    private Sequence headAnim;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        tutAI = animator.GetComponent<TutorialAI>();
        gameObject = animator.gameObject;

        if(tutAI.DoFast)
        {
            // Fast path: skips the greeting, look, hover and pickup checks. After 0.5 seconds it
            // spawns the orb, fires PickupDone and enables picking on both hands.
            DOTween.Sequence().SetDelay(0.5f).OnComplete(() =>
            {
                tutAI.SpawnFirstFireOrb();
                animator.SetTrigger("PickupDone");
                
                tutAI.LeftHand.SetBallPicking(true);
                tutAI.RightHand.SetBallPicking(true);
            });
        }
        else
        {
            tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(2.4f, 0.8f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f),
                    "Welcome to Zone!", 0);

            tutAI.DoTalkAnimation1();

            DOTween.Sequence().SetDelay(2).OnComplete(() =>
            {
                CheckPlayerLooking = true;
            });
        }            

        // These resets run at once, before the 2-second callback sets CheckPlayerLooking, so the
        // look check starts only after the greeting.
        CanCheckHover = false;
        CanCheckPickup = false;

        CheckPlayerLooking = false;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(CanCheckHover)
        {
            // checks if hovering over fire orb
            if (tutAI.LeftHand.CurrentHoveringObject != null || tutAI.RightHand.CurrentHoveringObject != null)
            {
                // add textbox only first time
                if(!tutAI.LeftHand.GetBallPicking())
                {
                    tutAI.AddTextBox(new Vector3(0, 1.6f, 1), new Vector3(3.5f, 1.2f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f),
                    "While hovering over the\nfire orb, tap the highlighted\nbutton on your controller!", 4);

                    tutAI.DoTalkAnimation2();

                    tapInst = tutAI.TutorialManager.TapInstruction;
                    tapInst.SetActive(true);
                    // Reparented to PlayerChild so the hint stays with the player.
                    tapInst.transform.parent = tutAI.PlayerChild.transform;

                    tapInst.transform.localScale = Vector3.zero;
                    tapInst.transform.DOScale(1.25f, 0.9f);

                    // Switching from hover checks to pickup checks makes this block run once,
                    // while the picking flags below are still set on this same frame.
                    CanCheckHover = false;
                    CanCheckPickup = true;

                    OvrAvatar playerAvatar = tutAI.LeftHand.transform.parent.Find("LocalAvatar").GetComponent<OvrAvatar>();
                    playerAvatar.ShowLeftController(true);
                    playerAvatar.ShowRightController(true);

                    tapInst.GetComponent<TutPickupInstruction>().HasShownController = true;

                    Light LeftControllerLight = tutAI.TutorialManager.LeftControllerLight;
                    Light RightControllerLight = tutAI.TutorialManager.RightControllerLight;

                    LeftControllerLight.gameObject.SetActive(true);
                    RightControllerLight.gameObject.SetActive(true);
                    
                    // make a lighting effect when pickup
                    float LightAnimDur = 0.3f;
                    // Pulses both controller lights up to 100 and down to 30, each step 0.3
                    // seconds, so one cycle is 0.6 seconds, and SetLoops(-1) repeats it endlessly.
                    DOTween.Sequence()
                        .Insert(0, LeftControllerLight.DOIntensity(100f, LightAnimDur))
                        .Insert(0, RightControllerLight.DOIntensity(100f, LightAnimDur))
                        .Insert(LightAnimDur, LeftControllerLight.DOIntensity(30f, LightAnimDur))
                        .Insert(LightAnimDur, RightControllerLight.DOIntensity(30f, LightAnimDur))
                        .SetLoops(-1);  

                }

                // Picking is switched on for both hands, whichever one hovered.
                tutAI.LeftHand.SetBallPicking(true);
                tutAI.RightHand.SetBallPicking(true);
            }
        }

        if(CanCheckPickup)
        {
            // Either hand holding any element counts as the pickup.
            if(tutAI.LeftHand.GetHeldElements().Count > 0 || tutAI.RightHand.GetHeldElements().Count > 0)
            {
                tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(1.6f, 0.7f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f),
                    "Awesome!", 5);

                tutAI.DoTalkAnimation2();

                CanCheckPickup = false;

                tapInst.transform.DOScale(0, 0.4f).OnComplete(() =>
                {
                    tapInst.SetActive(false);
                });

                animator.SetTrigger("PickupDone");

                // Stops the head animation: the flag ends the per-frame LookAt and Kill ends the
                // looping timer, then the robot body turns back to zero rotation over 0.4 seconds.
                DoHeadAnimation = false;
                headAnim.Kill();

                tutAI.transform.DORotate(new Vector3(0, 0, 0), 0.4f);

                OvrAvatar playerAvatar = tutAI.LeftHand.transform.parent.Find("LocalAvatar").GetComponent<OvrAvatar>();
                playerAvatar.ShowLeftController(false);
                playerAvatar.ShowRightController(false);

                tapInst.GetComponent<TutPickupInstruction>().HasShownController = false;
            }
        }

        if(DoHeadAnimation)
        {
            // With the timer at 0.5, for example, the head looks at the midpoint between
            // HeadStartLookPos and (0, 0.05, -6).
            Vector3 headEndPos = new Vector3(0, 0.05f, -6);

            Vector3 newLookPos = Vector3.Lerp(HeadStartLookPos, headEndPos, HeadAnimationLookTimer);

            tutAI.MainHead.transform.LookAt(newLookPos);
        }

        if(CheckPlayerLooking)
        {
            // The player counts as looking when the angle between the head's forward and the
            // head-to-robot vector is under 30 degrees, so a robot 10 degrees off-centre passes.
            Vector3 playerLookVector = OVRHandData.centerEye.forward;
            Vector3 playerRobotVector = gameObject.transform.position - OVRHandData.centerEye.position;

            if(Vector3.Angle(playerLookVector, playerRobotVector) < 30)
            {
                tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(2.4f, 0.8f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f),
                    "I'll be your guide!", 1);

                tutAI.DoTalkAnimation2();

                // Timed from the look: at 3 seconds the hover prompt, the orb spawn and the hand
                // models dipping by (0, -1, -0.5) over 3 seconds and returning; hover checks start
                // at 6 seconds and the head animation at 4.
                DOTween.Sequence().SetDelay(3).OnComplete
                (() =>
                {
                    tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(2.4f, 1.1f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f),
                    "To start off,\nhover one hand fully\nover the fire orb!", 3);


                    tutAI.LeftHandModel.transform.DOLocalMove(new Vector3(0, -1, -0.5f), 3).SetRelative(true).OnComplete
                    (() =>
                    {
                        tutAI.LeftHandModel.transform.DOLocalMove(new Vector3(0, 1, 0.5f), 3).SetRelative(true);
                    });

                    tutAI.RightHandModel.transform.DOLocalMove(new Vector3(0, -1, -0.5f), 3).SetRelative(true).OnComplete
                    (() =>
                    {
                        tutAI.RightHandModel.transform.DOLocalMove(new Vector3(0, 1, 0.5f), 3).SetRelative(true);
                    });

                    tutAI.SpawnFirstFireOrb();

                    DOTween.Sequence().SetDelay(3).OnComplete(() => CanCheckHover = true);

                    DOTween.Sequence().SetDelay(1).OnComplete(() =>
                    {
                        // The start target is one unit from the robot's position, opposite its
                        // forward.
                        HeadStartLookPos = gameObject.transform.position - gameObject.transform.forward;
                        HeadAnimationLookTimer = 0;

                        DoHeadAnimation = true;

                        headAnim = DOTween.Sequence();
                        // Each leg waits 0.5 seconds and then tweens for 1 second, so one 0→1→0
                        // cycle takes 3 seconds.
                        headAnim.Append(DOTween.To(() => HeadAnimationLookTimer, x => HeadAnimationLookTimer = x, 1, 1).SetDelay(0.5f)); // to 0 to 1
                        headAnim.Append(DOTween.To(() => HeadAnimationLookTimer, x => HeadAnimationLookTimer = x, 0, 1).SetDelay(0.5f)); // to 1 to 0
                        headAnim.SetLoops(-1);

                    });

                });

                // Cleared in the same frame so the greeting sequence is scheduled once.
                CheckPlayerLooking = false;
            }
        }
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        
    }

}
