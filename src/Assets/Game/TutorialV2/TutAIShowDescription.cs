/*
 * Animator state behaviour for the tutorial step where the player inspects a held orb and then
 * passes it to the other hand. On enter, timed DOTween sequences show a prompt and, six seconds
 * in, turn on DoShowCheck, unless the AI's DoFast flag is set. OnStateUpdate then polls the held
 * orb's ShowOrbDescription. Once it reports HasShownFully, a second prompt follows and ball
 * snatching is enabled on both hands. DoPassCheck then waits for the holding hand to empty before
 * firing ChangeHandDone.
 */
using DG.Tweening;
using UnityEngine;

public class TutAIShowDescription : StateMachineBehaviour
{
    TutorialAI tutAI;
    bool DoShowCheck = false;
    bool DoPassCheck = false;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        tutAI = animator.GetComponent<TutorialAI>();

        // DoFast skips every prompt: snatching is enabled and the state is left at once.
        if (tutAI.DoFast == true)
        {
            tutAI.LeftHand.SetBallSnatching(true);
            tutAI.RightHand.SetBallSnatching(true);
            animator.SetTrigger("ChangeHandDone");

            return;
        }

        DOTween.Sequence()
            .SetDelay(3)
            .OnComplete(() =>
            {
                tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(2.8f, 1f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "Turn the orb towards you\nfully to see more details.");
                tutAI.DoTalkAnimation1();

                DOTween.Sequence()
                    .SetDelay(3)
                    .OnComplete(() =>
                    {
                        DoShowCheck = true;
                    });
            });

        // Clearing both flags here is safe because the sequence above sets DoShowCheck only after
        // its delays run out: 3 s, then 3 s more.
        DoShowCheck = false;
        DoPassCheck = false;
    }

    /// <summary>
    /// Remembers which hand held the orb at the last check, so the pass check knows which hand must
    /// become empty.
    /// </summary>
    bool wasOnLeft = false;
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (DoShowCheck == true)
        {
            bool HasShownFully = false;

            // The left hand is checked first, so if both hands hold something only the left hand's
            // first element counts.
            if (tutAI.LeftHand.GetHeldElements().Count > 0)
            {
                ShowOrbDescription orbDescription = (tutAI.LeftHand.GetHeldElements()[0] as GameObject).GetComponent<ShowOrbDescription>();
                HasShownFully = orbDescription.HasShownFully;
                wasOnLeft = true;
            }
            else if (tutAI.RightHand.GetHeldElements().Count > 0)
            {
                ShowOrbDescription orbDescription = (tutAI.RightHand.GetHeldElements()[0] as GameObject).GetComponent<ShowOrbDescription>();
                HasShownFully = orbDescription.HasShownFully;
                wasOnLeft = false;
            }

            if (HasShownFully == true)
            {
                tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(2.2f, 1.1f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "You will find this\nuseful for all\nother orbs later!");
                // Cleared at once so this branch runs only one time, even though DoPassCheck is
                // set four seconds later.
                DoShowCheck = false;
                tutAI.DoTalkAnimation1();

                DOTween.Sequence()
                        .SetDelay(4)
                        .OnComplete(() =>
                        {
                            tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(2.2f, 1f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "Pass it to your\nother hand once\nyou're ready!");
                            tutAI.DoTalkAnimation2();
                            DoPassCheck = true;
                            tutAI.LeftHand.SetBallSnatching(true);
                            tutAI.RightHand.SetBallSnatching(true);
                        });
            }
        }

        if (DoPassCheck == true)
        {
            // && binds tighter than ||, so this reads as (held on the left and the left is empty)
            // or (held on the right and the right is empty).
            if (wasOnLeft == true && (tutAI.LeftHand.GetHeldElements().Count == 0) || wasOnLeft == false && (tutAI.RightHand.GetHeldElements().Count == 0))
            {
                // Cleared before the 0.5 s delay so the trigger is scheduled only once.
                DoPassCheck = false;
                DOTween.Sequence()
                    .SetDelay(0.5f)
                    .OnComplete(() =>
                    {
                        animator.SetTrigger("ChangeHandDone");
                    });
            }
        }
    }
}
