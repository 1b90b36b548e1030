/*
 * Runs the merge-and-throw step of a tutorial as an Animator state. OnStateEnter either skips to
 * the end or sets up the merge prompt. OnStateUpdate then checks a chain of flags each frame in
 * this order: CheckMerge, CheckTargetFirstDone, CheckTargetSecondDone, CheckLowHP. Each flag is
 * cleared as soon as its condition fires, and the next one is set either at once or from a DOTween
 * delay callback. The step ends with the MergeDone trigger, 1 second after the red wall's health
 * drops below 75.
 */
using DG.Tweening;
using ExtensionMethods;
using UnityEngine;

public class TutAIMerge : StateMachineBehaviour
{
    /// <summary>
    /// Cached in OnStateEnter from the Animator's GameObject, and every later call goes through it,
    /// so OnStateUpdate relies on OnStateEnter having run first.
    /// </summary>
    private TutorialAI tutAI;

    private GameObject tapInst;
    /// <summary>
    /// True from a slow entry until the left hand first holds a spell, and it also gates the
    /// controller-hiding check below.
    /// </summary>
    private bool CheckMerge;

    private InfinityTarget TutorialTargetLeft;
    private InfinityTarget TutorialTargetRight;

    /// <summary>
    /// Set by the 6-second callback after the merge, then cleared on the frame both targets report
    /// IsHit, so its branch runs once.
    /// </summary>
    private bool CheckTargetFirstDone;
    /// <summary>
    /// Set only inside the 0.5-second callback after the first round, after the targets have been
    /// reset, moved and turned.
    /// </summary>
    private bool CheckTargetSecondDone;

    /// <summary>
    /// Makes the hide-controller block run once, and is reset to false on each slow entry.
    /// </summary>
    bool HasHidController;
    /// <summary>
    /// Gate for the final phase, set on entry in the fast path or when the second target round is
    /// cleared.
    /// </summary>
    bool CheckLowHP;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        tutAI = animator.GetComponent<TutorialAI>();

        // Fast path: shows both red halves and skips the merge and target rounds, with wall
        // healths appearing after 1 second and the state ending after 0.2 seconds.
        if(tutAI.DoFast)
        {
            tutAI.TutorialManager.ShowRedHalfPart1();
            tutAI.TutorialManager.ShowRedHalfPart2();

            tutAI.TutorialManager.elementSpawner.MoveInTutorialOrbs();

            DOTween.Sequence().SetDelay(1f).OnComplete(() => tutAI.TutorialManager.ShowWallHealths() );

            // Kills tweens running on the robot's transform before the zero-duration moves, which
            // place it at once in the same pose the slow path reaches over 4 seconds.
            tutAI.transform.DOKill();

            tutAI.transform.DOMove(new Vector3(2.45f, 2f, -5.5f), 0);
            tutAI.transform.DORotate(new Vector3(0, 45, 0), 0);

            tutAI.LeftHand.SetBallThrowing(true);
            tutAI.RightHand.SetBallThrowing(true);

            CheckLowHP = true;

            DOTween.Sequence().SetDelay(0.2f).OnComplete(() => animator.SetTrigger("MergeDone"));

        }
        else
        {
            // Slow path: prompts for the merge, then resets every phase flag so a re-entry starts
            // again from the merge check.
            tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(2.8f, 0.9f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f),
            "Now pick up 2 fire orbs\nand put them together!", 7);

            tutAI.DoTalkAnimation1();
            tutAI.TutorialManager.elementSpawner.MoveInTutorialOrbs();
            CheckMerge = true;
            CheckTargetFirstDone = false;
            CheckTargetSecondDone = false;
            CheckLowHP = false;

            TutorialTargetLeft = tutAI.TutorialManager.TutorialTargetLeft.GetComponent<InfinityTarget>();
            TutorialTargetRight = tutAI.TutorialManager.TutorialTargetRight.GetComponent<InfinityTarget>();

            // The avatar is found by name under the left hand's parent, and the controllers stay
            // visible with their lights on until the player first holds an element.
            OvrAvatar playerAvatar = tutAI.LeftHand.transform.parent.Find("LocalAvatar").GetComponent<OvrAvatar>();
            playerAvatar.ShowLeftController(true);
            playerAvatar.ShowRightController(true);

            tapInst = tutAI.TutorialManager.TapInstruction;
            tapInst.SetActive(true);
            tapInst.GetComponent<TutPickupInstruction>().HasShownController = true;

            // Scaled from zero to 1.25 over 0.9 seconds so the tap hint grows in.
            tapInst.transform.localScale = Vector3.zero;
            tapInst.transform.DOScale(1.25f, 0.9f);

            HasHidController = false;

            Light LeftControllerLight = tutAI.TutorialManager.LeftControllerLight;
            Light RightControllerLight = tutAI.TutorialManager.RightControllerLight;

            LeftControllerLight.gameObject.SetActive(true);
            RightControllerLight.gameObject.SetActive(true);
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(CheckMerge)
        {
            if(tutAI.LeftHand.HoldingSpell) // just check left hand pickup since okay if they use prevous right hand pickup
            {
                tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(2.6f, 0.8f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f),
                    "'Merge' operation success!", 8);

                tutAI.DoTalkAnimation2();

                // Follow-up lines are timed from the merge: the orb hint at 2 seconds, and at 6
                // seconds throwing is enabled and both targets are shown and reset with 2, which
                // opens the first target round.
                DOTween.Sequence().SetDelay(2).OnComplete(() =>
                {
                    tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(3.2f, 1.2f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f),
                    "You have 2 spell orbs now,\none on each hand. Turn it\ntowards you for more info!", 9);

                    tutAI.DoTalkAnimation3();

                });

                DOTween.Sequence().SetDelay(6f).OnComplete(() =>
                {
                    tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(3.2f, 1f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f),
                    "Aim at these targets, and throw!\nBe creative with your throws!", 10);                   

                    tutAI.DoTalkAnimation1();

                    tutAI.LeftHand.SetBallThrowing(true);
                    tutAI.RightHand.SetBallThrowing(true);

                    TutorialTargetLeft.gameObject.SetActive(true);
                    TutorialTargetLeft.ResetTarget(2);

                    TutorialTargetRight.gameObject.SetActive(true);
                    TutorialTargetRight.ResetTarget(2);

                    CheckTargetFirstDone = true;
                });


                // Cleared in the same frame so the delayed messages are scheduled only once.
                CheckMerge = false;
            }

            // Checked only while CheckMerge is true: the first held element in either hand hides
            // the tap hint, both controllers and their lights.
            if(!HasHidController)
            {
                if(tutAI.LeftHand.GetHeldElements().Count > 0 || tutAI.RightHand.GetHeldElements().Count > 0)
                {
                    tapInst.transform.DOScale(0, 0.4f).OnComplete(() =>
                    {
                        tapInst.SetActive(false);
                    });
                    tapInst.GetComponent<TutPickupInstruction>().HasShownController = false;

                    OvrAvatar playerAvatar = tutAI.LeftHand.transform.parent.Find("LocalAvatar").GetComponent<OvrAvatar>();
                    playerAvatar.ShowLeftController(false);
                    playerAvatar.ShowRightController(false);

                    Light LeftControllerLight = tutAI.TutorialManager.LeftControllerLight;
                    Light RightControllerLight = tutAI.TutorialManager.RightControllerLight;

                    LeftControllerLight.gameObject.SetActive(false);
                    RightControllerLight.gameObject.SetActive(false);

                    HasHidController = true;

                }
            }
        }

        // check hit targets ---------------------------------------------

        if(CheckTargetFirstDone && TutorialTargetRight.IsHit && TutorialTargetLeft.IsHit)
        {
            // Cleared before the delay so the 0.5-second callback is queued once, even while both
            // targets stay hit on later frames.
            CheckTargetFirstDone = false;
            DOTween.Sequence().SetDelay(0.5f).OnComplete(() =>
            {
                TutorialTargetLeft.ResetTarget(3f);
                TutorialTargetRight.ResetTarget(3f);

                // For the second round the targets are reset with 3, moved in Z through ChangeZ(2)
                // and turned a further 20 degrees about Y over 1 second.
                TutorialTargetLeft.transform.position = TutorialTargetLeft.transform.position.ChangeZ(2);
                TutorialTargetRight.transform.position = TutorialTargetRight.transform.position.ChangeZ(2);

                TutorialTargetLeft.transform.DOBlendableRotateBy(new Vector3(0, 20, 0), 1f);
                TutorialTargetRight.transform.DOBlendableRotateBy(new Vector3(0, 20, 0), 1f);

                CheckTargetSecondDone = true;

            });

            // Shown at once, 0.5 seconds before the second round opens.
            tutAI.TutorialManager.ShowRedHalfPart1();
        }

        if(CheckTargetSecondDone && TutorialTargetRight.IsHit && TutorialTargetLeft.IsHit)
        {
            tutAI.AddTextBox(new Vector3(0, 1.8f, 1), new Vector3(2.3f, 0.9f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f),
            "Now aim at the core!", 12);

            CheckTargetSecondDone = false;
            CheckLowHP = true;

            tutAI.TutorialManager.ShowRedHalfPart2();

            // Moves the robot over 4 seconds to the same position and 45-degree turn that the fast
            // path sets instantly.
            tutAI.transform.DOMove(new Vector3(2.45f, 2f, -5.5f), 4);
            tutAI.transform.DORotate(new Vector3(0, 45, 0), 4);
        }

        // Wall health is read through GetComponent every frame while the flag is set. A drop from
        // 80 to 74 fires this once, because the flag is cleared first, and MergeDone follows 1
        // second later.
        if(CheckLowHP && tutAI.TutorialManager.RedWallHealth.GetComponent<WallHealthBarV2>().Health < 75f)
        {
            CheckLowHP = false;
            DOTween.Sequence().SetDelay(1).OnComplete(() => animator.SetTrigger("MergeDone"));

        }

    }

}
