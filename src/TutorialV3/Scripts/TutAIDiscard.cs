/*
 * Drives the discard step of a tutorial as an Animator state. On entry it turns the AI hand models
 * outward and shows an instruction. After a delay it starts a looping demonstration of each hand
 * flicking its fire orb downward, and five seconds in an extra instruction object scales in. Each
 * frame it watches tutAI.LeftHand and RightHand. When they go from holding something to holding
 * nothing, it shows praise, resets the hands, stops the demo and fires "DiscardDone" four seconds
 * later. With DoFast set it only enables discarding and fires the trigger at once.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;

public class TutAIDiscard : StateMachineBehaviour
{
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        tutAI = animator.GetComponent<TutorialAI>();
        gameObject = animator.gameObject;

        // The fast path enables discarding and leaves the orb and instruction fields unset.
        if (tutAI.DoFast)
        {
            tutAI.LeftHand.SetBallDiscarding(true);
            tutAI.RightHand.SetBallDiscarding(true);
            animator.SetTrigger("DiscardDone");
            return;
        }

        leftFire = tutAI.LeftHandModel.transform.Find("EnemyVari_04_Hand").Find("FireOrb").gameObject;
        rightFire = tutAI.RightHandModel.transform.Find("EnemyVari_04_Hand").Find("FireOrb").gameObject;
        DiscardInst = tutAI.TutorialManager.DiscardInstruction;

        //Rotate Hands
        tutAI.LeftHandModel.transform.DORotate(new Vector3(0f, -50f, 0f), 0.3f);
        tutAI.RightHandModel.transform.DORotate(new Vector3(0f, 50f, 0f), 0.3f);
        DOTween.Sequence().SetDelay(0.3f).OnComplete(()=>
        {
            //Add First Text
            tutAI.AddTextBox(new Vector3(0, 2.1f, 1f), new Vector3(2.5f, 1f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "Follow this motion to\ndiscard the fire orb.", 5);

            //Add Motion
            DOTween.Sequence().SetDelay(2f).OnComplete(() =>
            {
                // Guards the delayed demo in case the discard already happened during the wait.
                if (stateIsDone) { return; }
                animationSeq = DOTween.Sequence();
                // Loop timing: both orbs grow first. The right hand dips at 0.5 s and drops its
                // orb at 0.7 s, and the left follows at 1.7 s and 2.1 s. The last tween ends at
                // 3.1 s, which sets the loop length.
                animationSeq.Insert(0, leftFire.transform.DOScale(25f, 0.4f));
                animationSeq.Insert(0, rightFire.transform.DOScale(25f, 0.4f));

                animationSeq.Insert(0.5f, tutAI.RightHandModel.transform.DOLocalMoveY(0.15f, 0.15f));
                animationSeq.Insert(0.65f, tutAI.RightHandModel.transform.DOLocalMoveY(-0.8f, 0.2f).SetEase(Ease.InSine));
                animationSeq.Insert(1.1f, tutAI.RightHandModel.transform.DOLocalMoveY(0, 0.8f));

                animationSeq.Insert(0.7f, rightFire.transform.DOLocalMoveY(-80f, 0.5f).SetEase(Ease.InSine));
                animationSeq.Insert(0.7f, rightFire.transform.DOScale(0.0001f, 0.5f).SetEase(Ease.Linear)).OnComplete(()=> { rightFire.transform.localPosition = rightFire.transform.transform.localPosition.ChangeY(0f); });


                animationSeq.Insert(1.7f, tutAI.LeftHandModel.transform.DOLocalMoveY(0.15f, 0.15f));
                animationSeq.Insert(2.15f, tutAI.LeftHandModel.transform.DOLocalMoveY(-0.8f, 0.2f).SetEase(Ease.InSine));
                animationSeq.Insert(2.6f, tutAI.LeftHandModel.transform.DOLocalMoveY(0, 0.5f));

                animationSeq.Insert(2.1f, leftFire.transform.DOLocalMoveY(-80f, 0.5f).SetEase(Ease.InSine));
                animationSeq.Insert(2.1f, leftFire.transform.DOScale(0.0001f, 0.5f).SetEase(Ease.Linear)).OnComplete(()=> { leftFire.transform.localPosition = leftFire.transform.transform.localPosition.ChangeY(0f); });

                // Loops until it is killed in OnStateUpdate.
                animationSeq.SetLoops(-1);

                // Discarding is switched on only once the demonstration has started.
                tutAI.LeftHand.SetBallDiscarding(true);
                tutAI.RightHand.SetBallDiscarding(true);
            });
        });

        DOTween.Sequence().SetDelay(5f).OnComplete(() => { ShowDiscardAdditional(); });
        isPreviouslyHoldingOrb = false;
        stateIsDone = false;
    }

    private void ShowDiscardAdditional()
    {
        // Skipped if the discard finished before the five-second delay.
        if (stateIsDone) { return; }
        DiscardInst.SetActive(true);
        DiscardInst.transform.DOScale(1f, 0.6f);
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // An element in either hand counts as holding.
        bool isCurrentlyHoldingOrb = tutAI.LeftHand.GetHeldElements().Count > 0 || tutAI.RightHand.GetHeldElements().Count > 0;
        // Falling edge: something was held last frame and nothing is held now. stateIsDone makes
        // this run once per state entry.
        if (isPreviouslyHoldingOrb && !isCurrentlyHoldingOrb && !stateIsDone)
        {
            //Add Second Text
            tutAI.AddTextBox(new Vector3(0, 1.75f, 1f), new Vector3(2.8f, 1.2f, 0.2f), new Vector3(0.025f, 0.025f, 0.025f), "Alright! You can discard\nany elements that you\npick by accident.", 6);

            DOTween.Sequence().SetDelay(4f).OnComplete(()=> { animator.SetTrigger("DiscardDone"); });

            tutAI.LeftHandModel.transform.DORotate(new Vector3(0f, 0f, 0f), 0.3f);
            tutAI.RightHandModel.transform.DORotate(new Vector3(0f, 0f, 0f), 0.3f);

            leftFire.transform.DOScale(0.0001f, 0.4f);
            rightFire.transform.DOScale(0.0001f, 0.4f);

            animationSeq.Kill();
            stateIsDone = true;
            if (DiscardInst.activeSelf)
            {
                DOTween.Sequence().SetDelay(1).OnComplete(()=>
                {
                    // DOKill stops a scale-in that may still be running before the object is
                    // shrunk and destroyed.
                    DiscardInst.transform.DOKill();
                    DiscardInst.transform.DOScale(0f, 0.3f).OnComplete(()=> { Object.Destroy(DiscardInst); });
                });
            }
        }
        // Stored every frame so the next frame can detect the edge.
        isPreviouslyHoldingOrb = isCurrentlyHoldingOrb;
    }

    GameObject gameObject;
    TutorialAI tutAI;
    Sequence animationSeq;
    GameObject leftFire;
    GameObject rightFire;
    GameObject DiscardInst;
    /// <summary>
    /// Holding state from the previous frame, reset to false on entry, so an element already held
    /// at entry counts once it is released.
    /// </summary>
    bool isPreviouslyHoldingOrb;
    /// <summary>
    /// Set when the discard is detected. The delayed callbacks check it so nothing new appears
    /// after the step ends.
    /// </summary>
    bool stateIsDone;
}
