/*
 * Animator state behaviour for the tutorial step that introduces the win condition and the health
 * display on the player's left wrist. On enter, the black screens and the robot move into place
 * over four seconds. Chained DOTween delays then show two prompts and tween
 * moveRobotHandToPlayerTimer from 0 to 1 over two seconds. OnStateUpdate uses that timer to slide
 * and shrink the robot's left hand from a spot near the player to just below the player's real
 * left hand. Once it arrives and the player looks at it, the timer tweens back to 0, the display
 * pops again, and ObjectiveDone fires about four seconds later.
 */
using DG.Tweening;
using UnityEngine;

public class TutAITeachObjective : StateMachineBehaviour
{
    TutorialAI tutAI;
    bool CheckIfPlayerLookingAtHand = false;

    bool moveRobotHandToPlayer = false;
    float moveRobotHandToPlayerTimer = 0;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        tutAI = animator.GetComponent<TutorialAI>();
        
        // DoFast still waits one second before ObjectiveDone and turns the health display on,
        // skipping all movement and prompts.
        if (tutAI.DoFast == true)
        {
            DOTween.Sequence()
                   .SetDelay(1)
                   .OnComplete(() => animator.SetTrigger("ObjectiveDone"));

            tutAI.TutorialManager.HandHealthDisplay.gameObject.SetActive(true);
            return;
        }

        moveRobotHandToPlayer = false;

        tutAI.TutorialManager.BlackScreens.transform.DOMoveZ(0, 4, false);
        // This is also called every frame in OnStateUpdate, so the red wall keeps that state for
        // the whole step.
        tutAI.TutorialManager.MakeRedWallInvul();

        tutAI.transform.DOMove(new Vector3(0, 2.0f, -4.15f), 4, false);
        tutAI.transform.DORotate(new Vector3(0, 0f, 0), 4, RotateMode.Fast)
            .OnComplete(() =>
            {
                tutAI.AddTextBox(new Vector3(0, 1.8f, 1), new Vector3(2.5f, 1f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "Deplete your opponent's\nhealth to win!", dialogueAction: 19);

                DOTween.Sequence()
                       .SetDelay(4)
                       .OnComplete(() =>
                       {
                           tutAI.AddTextBox(new Vector3(0, 1.8f, 1), new Vector3(2.5f, 1.2f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "Your health is located\non your left wrist.\nTake a look!", dialogueAction: 20);

                           DOTween.Sequence()
                                  .SetDelay(1)
                                  .OnComplete(() =>
                                  {
                                      moveRobotHandToPlayer = true;
                                      moveRobotHandToPlayerTimer = 0;

                                      // The timer is the lerp factor read by OnStateUpdate; the
                                      // gaze check is enabled only when the timer reaches 1.
                                      DOTween.To(() => (moveRobotHandToPlayerTimer), x => moveRobotHandToPlayerTimer = x, 1, 2)
                                                .OnComplete(() => { CheckIfPlayerLookingAtHand = true; });

                                      tutAI.TutorialManager.HandHealthDisplay.gameObject.SetActive(true);
                                      Transform healhDisplay = tutAI.TutorialManager.HandHealthDisplay.transform.Find("DisplayFront");
                                      // Pop-in: the display scales from 0 to 1.5 in 0.2 s, then
                                      // eases back to 1 over 0.4 s.
                                      healhDisplay.localScale = Vector3.zero;
                                      healhDisplay.DOScale(1.5f, 0.2f)
                                                  .SetEase(Ease.InSine)
                                                  .OnComplete(() =>
                                                  {
                                                      healhDisplay.DOScale(1, 0.4f)
                                                                .SetEase(Ease.OutSine);
                                                  });
                                  });
                       });
            });
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        tutAI.TutorialManager.MakeRedWallInvul();

        if (moveRobotHandToPlayer == true)
        {
            // Multiplying with w = 1 includes translation, giving a world point 0.6 units along
            // PlayerChild's local x and 0.55 back along its z.
            Vector3 startPos = tutAI.PlayerChild.transform.localToWorldMatrix * new Vector4(0.6f, 0, -0.55f, 1);
            tutAI.LeftHandModel.transform.localScale = Vector3.Lerp(new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0.2f, 0.2f, 0.2f), moveRobotHandToPlayerTimer);
            // At timer 0 the hand sits at startPos with scale 0.5. At 1 it sits 0.3 units below
            // the player's left hand with scale 0.2. At 0.5 it is halfway between the two.
            tutAI.LeftHandModel.transform.position = Vector3.Lerp(startPos, OVRHandData.GetLeftHand().transform.position - new Vector3(0, 0.3f, 0), moveRobotHandToPlayerTimer);

            // moveRobotHandToPlayer is not cleared in this method, so after the return tween the
            // hand keeps tracking startPos as the player moves.
            if (CheckIfPlayerLookingAtHand == true && moveRobotHandToPlayerTimer >= 1)
            {
                Vector3 playerLookVector = OVRHandData.centerEye.forward;
                Vector3 playerRobotVector = (tutAI.LeftHandModel.transform.position - OVRHandData.centerEye.position);

                // Gaze test: an angle under 50 degrees between the view direction and the vector
                // from the eye to the hand counts as looking.
                if (Vector3.Angle(playerLookVector, playerRobotVector) < 50f)
                {
                    // Cleared first so this block runs only once.
                    CheckIfPlayerLookingAtHand = false;

                    // After a 1 s delay, the hand slides back to startPos over 2 s as the timer
                    // returns to 0.
                    DOTween.To(() => (moveRobotHandToPlayerTimer), x => moveRobotHandToPlayerTimer = x, 0, 2)
                                    .SetDelay(1);

                    tutAI.TutorialManager.HandHealthDisplay.gameObject.SetActive(true);
                    Transform healhDisplay = tutAI.TutorialManager.HandHealthDisplay.transform.Find("DisplayFront");
                    // DOKill stops any scale tweens still running on the display before the second
                    // pop-in starts.
                    healhDisplay.DOKill();
                    healhDisplay.DOScale(1.5f, 0.2f)
                                .SetEase(Ease.InSine)
                                .OnComplete(() =>
                                {
                                    healhDisplay.DOScale(1, 0.4f)
                                                .SetEase(Ease.OutSine);
                                });

                    // ObjectiveDone fires 4 s after the player looks: 3 s until the last prompt,
                    // then 1 s more.
                    DOTween.Sequence()
                        .SetDelay(3)
                        .OnComplete(() =>
                        {
                            tutAI.AddTextBox(new Vector3(0, 1.7f, 1), new Vector3(3f, 1f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "Now, let's have a friendly bout!", dialogueAction: 21);

                            DOTween.Sequence()
                        .SetDelay(1)
                        .OnComplete(() =>
                        {
                            animator.SetTrigger("ObjectiveDone");
                        });
                        });
                }
            }
        }
    }
}
