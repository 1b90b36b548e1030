/*
 * Animator state behaviour for the tutorial robot's entrance. On enter, the rim glow on both hands
 * and the head is set to zero, and one second later hasLookedAtFront is cleared. From then on,
 * OnStateUpdate tests whether the player is looking at the robot. When the player's gaze comes
 * within 30 degrees of it, the glow and the head's point light ramp up, flash and settle, while
 * the robot sinks one unit. The end of the sink fires StartDone. DoFast instead applies the sink
 * instantly and fires StartDone after a 0.1 s rotation.
 */
using UnityEngine;
using DG.Tweening;

public class TutAIStart : StateMachineBehaviour
{
    GameObject gameObject;
    TutorialAI tutAI;

    AnimationCurve3D initialCurve;
    float timer;

    bool hasLookedAtFront;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        tutAI = animator.GetComponent<TutorialAI>();
        gameObject = animator.gameObject;

        // Set true first so no gaze check runs during the first second, before the delayed
        // sequence clears it.
        hasLookedAtFront = true;

        if (tutAI.DoFast == true)
        {
            // A duration of 0 with SetRelative makes this an instant drop of one unit, which
            // matches where the slow path ends up.
            tutAI.transform.DOMoveY(-1, 0, false).SetRelative(true);
            gameObject.transform.DORotate(new Vector3(0, 360, 0), 0.1f, RotateMode.Fast)
                    .OnComplete(() => { animator.SetTrigger("StartDone"); });
            
            return;
        }

        DOTween.Sequence()
            .SetDelay(1)
            .OnComplete(() =>
            {
                hasLookedAtFront = false;
            });

        // Renderer.material returns a material instance for this renderer, so the rim power set
        // here does not change the shared material asset.
        Material leftHandMaterial = tutAI.LeftHandModel.transform.Find("EnemyVari_04_Hand").GetComponent<MeshRenderer>().material;
        Material rightHandMaterial = tutAI.RightHandModel.transform.Find("EnemyVari_04_Hand").GetComponent<MeshRenderer>().material;
        Material headMaterial = tutAI.MainHead.transform.Find("Enemy_01").GetComponent<MeshRenderer>().material;

        leftHandMaterial.SetFloat("_RimPower", 0);
        rightHandMaterial.SetFloat("_RimPower", 0);
        headMaterial.SetFloat("_RimPower", 0);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (hasLookedAtFront == false)
        {
            Vector3 playerLookVector = OVRHandData.centerEye.forward;
            Vector3 playerRobotVector = (gameObject.transform.position - OVRHandData.centerEye.position);

            // This measures the angle between the gaze direction and the vector from the eye to
            // the robot; under 30 degrees means the robot is near the centre of view.
            if (Vector3.Angle(playerLookVector, playerRobotVector) < 30f)
            {
                const float transitionLength = 6;

                // Set at once so the tweens below are started only once.
                hasLookedAtFront = true;


                Material leftHandMaterial = tutAI.LeftHandModel.transform.Find("EnemyVari_04_Hand").GetComponent<MeshRenderer>().material;
                // Each glow follows the same timeline: it ramps to 0.76 over 6 s, flashes to 1.6
                // in 0.4 s starting at 6 s, then settles back to 0.76 over 2 s starting at 6.4 s.
                leftHandMaterial.DOFloat(0.76f, "_RimPower", transitionLength);
                leftHandMaterial.DOFloat(1.6f, "_RimPower", 0.4f).SetDelay(transitionLength);
                leftHandMaterial.DOFloat(0.76f, "_RimPower", 2f).SetDelay(transitionLength + 0.4f);

                Material rightHandMaterial = tutAI.RightHandModel.transform.Find("EnemyVari_04_Hand").GetComponent<MeshRenderer>().material;
                rightHandMaterial.DOFloat(0.76f, "_RimPower", transitionLength).SetDelay(0.1f);
                rightHandMaterial.DOFloat(1.6f, "_RimPower", 0.4f).SetDelay(transitionLength);
                rightHandMaterial.DOFloat(0.76f, "_RimPower", 2f).SetDelay(transitionLength + 0.4f);
                
                Material headMaterial = tutAI.MainHead.transform.Find("Enemy_01").GetComponent<MeshRenderer>().material;
                headMaterial.DOFloat(0.76f, "_RimPower", transitionLength).SetDelay(0.1f);
                headMaterial.DOFloat(1.6f, "_RimPower", 0.4f).SetDelay(transitionLength);
                headMaterial.DOFloat(0.76f, "_RimPower", 2f).SetDelay(transitionLength + 0.4f);
                
                // Sinks one unit over 7 s, so StartDone fires while the glow is settling after its
                // flash at 6.4 s.
                tutAI.transform.DOMoveY(-1, transitionLength+1, false).SetRelative(true)
                    .OnComplete(() =>
                    {
                        animator.SetTrigger("StartDone");
                    });

                Light pl = tutAI.MainHead.transform.Find("Point Light").GetComponent<Light>();
                // The point light's range follows the same timeline as the glow: 4 by 6 s, 8 by
                // 6.4 s, then 3 by 8.4 s.
                DOTween.To(() => pl.range, x => pl.range = x, 4, transitionLength);
                DOTween.To(() => pl.range, x => pl.range = x, 8, .4f).SetDelay(transitionLength);
                DOTween.To(() => pl.range, x => pl.range = x, 3, 2f).SetDelay(transitionLength + 0.4f);
            }
        }      
    }
}
