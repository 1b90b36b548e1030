/*
 * Plays the enemy robot's throw as an animator state: it builds one tween sequence per hand, and
 * each ends in a callback that detaches that hand's orb, moves it to the Red Orbs layer and throws
 * it. When Spell1 is a SPARK_FLASH at difficulty 1 or higher, both orbs are thrown straight down
 * from raised hands. Otherwise each orb is thrown forward with a speed and lift drawn by
 * difficulty and spell type, plus jitter while smoke fields exist. The right hand's sequence
 * starts after a random delay, and its completion re-enables shielding and sets ShotSpells.
 */
using UnityEngine;
using DG.Tweening;

public class SimpleAIShootSpell : StateMachineBehaviour
{
  SimpleAI ai;
  // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
  override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    ai = animator.gameObject.GetComponent<SimpleAI>();
    // Same scaling as the pick state: durations are multiplied by 1/(difficulty+1).
    float divisor = 1f / (ai.difficultyLevel + 1);

    Transform leftHand = ai.leftHand.transform;
    Transform rightHand = ai.rightHand.transform;


    // Only Spell1's type picks the branch; Spell2 is thrown with the same motion whatever its
    // type.
    bool shootSparkFlash = ai.Spell1.GetComponent<BallBehaviour>().info.type == SpellInfo.SpellType.SPARK_FLASH;
    Sequence s = DOTween.Sequence();
    if (ai.difficultyLevel >= 1 && shootSparkFlash)
    {
      // Passing true keeps the hands where they are while their local tweens become relative to
      // the robot body; the last callback of the right-hand sequence moves them again.
      leftHand.SetParent(animator.transform, true);
      rightHand.SetParent(animator.transform, true);
      s.Append(leftHand.DOLocalMoveY(1, 0.25f * divisor, false).SetEase(Ease.OutSine));
      s.Insert(0, leftHand.DOLocalRotate(new Vector3(-10, 0, 0), 0.5f * divisor, RotateMode.Fast));
      s.Insert(0, leftHand.DOLocalMoveZ(-0.6f, 0.5f * divisor, false).SetEase(Ease.InOutSine));
      s.Insert(0, leftHand.DOLocalMoveX(0.6f, 0.5f * divisor, false).SetEase(Ease.InOutSine));
      // Append starts after the longest tween so far, so this jab runs from 0.5 to 0.6, alongside
      // the -30 tilt inserted at 0.5.
      s.Append(leftHand.DOLocalMoveZ(-1.5f, 0.1f * divisor, false).SetEase(Ease.InSine));
      s.Insert(0.5f * divisor, leftHand.DOLocalRotate(new Vector3(-30, 0, 0), 0.1f * divisor, RotateMode.Fast));
      s.AppendCallback(() =>
      {
        GameObject spell1 = ai.Spell1;
        spell1.layer = LayerMask.NameToLayer("Red Orbs");
        spell1.transform.SetParent(null, true);
        BallBehaviour orb = spell1.GetComponent<BallBehaviour>();
        orb.Throw(new Vector3(0, -1, 0), LayerMask.NameToLayer("Red Orbs"), false, true);
      });
      s.Append(leftHand.DOLocalMove(new Vector3(1.2f, 0, -1.5f), 0.5f * divisor, false));
      s.Insert(1.1f * divisor, leftHand.DOLocalRotate(new Vector3(0, 0, 0), 0.5f * divisor, RotateMode.Fast));

      // Reassigning s leaves the left-hand sequence playing; from here s is the right-hand
      // sequence, and the onComplete at the end attaches only to it.
      s = DOTween.Sequence();
      // Both hand sequences are 1.6 divisor long in this branch and 1.15 in the other, so the
      // positive delay makes the right hand always throw and finish after the left.
      s.SetDelay(UnityEngine.Random.Range(0.5f, 1f) * divisor);
      s.Append(rightHand.DOLocalMoveY(1, 0.25f * divisor, false).SetEase(Ease.OutSine));
      s.Insert(0, rightHand.DOLocalRotate(new Vector3(-10, 0, 0), 0.5f * divisor, RotateMode.Fast));
      s.Insert(0, rightHand.DOLocalMoveZ(-0.6f, 0.5f * divisor, false).SetEase(Ease.InOutSine));
      s.Insert(0, rightHand.DOLocalMoveX(-0.6f, 0.5f * divisor, false).SetEase(Ease.InOutSine));
      s.Append(rightHand.DOLocalMoveZ(-1.5f, 0.1f * divisor, false).SetEase(Ease.InSine));
      s.Insert(0.5f * divisor, rightHand.DOLocalRotate(new Vector3(-30, 0, 0), 0.1f * divisor, RotateMode.Fast));
      s.AppendCallback(() =>
      {
        GameObject spell2 = ai.Spell2;
        spell2.layer = LayerMask.NameToLayer("Red Orbs");
        spell2.transform.SetParent(null, true);
        BallBehaviour orb = spell2.GetComponent<BallBehaviour>();
        orb.Throw(new Vector3(0, -1, 0), LayerMask.NameToLayer("Red Orbs"), false, true);
      });
      s.Append(rightHand.DOLocalMove(new Vector3(-1.2f, 0, -1.5f), 0.5f * divisor, false));
      s.Insert(1.1f * divisor, rightHand.DOLocalRotate(new Vector3(0, 0, 0), 0.5f * divisor, RotateMode.Fast));
      // Turns the body back to zero rotation, undoing the turn made while picking.
      s.Insert(1.1f * divisor, animator.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.5f * divisor, RotateMode.Fast));
      s.AppendCallback(() =>
      {
        // Runs last: the right hand moves to the root of the left hand's hierarchy, then the left
        // hand moves to the right hand's new parent, so both leave the body and share that root.
        rightHand.SetParent(leftHand.root, true);
        leftHand.SetParent(rightHand.parent, true);
      });
    }
    else
    {
      s.Append(leftHand.DOLocalMoveY(3, 0.5f * divisor, false).SetEase(Ease.OutSine));
      s.Insert(0, leftHand.DOLocalRotate(new Vector3(30, 0, 0), 0.5f * divisor, RotateMode.Fast));
      s.Insert(0, leftHand.DOLocalMoveZ(0.2f, 0.5f * divisor, false).SetEase(Ease.InOutSine));
      s.Insert(0, leftHand.DOLocalMoveX(0.6f, 0.5f * divisor, false).SetEase(Ease.InOutSine));
      s.Append(leftHand.DOLocalMoveZ(-1f, 0.1f * divisor, false).SetEase(Ease.InSine));
      s.AppendCallback(() =>
      {
        GameObject spell1 = ai.Spell1;
        spell1.layer = LayerMask.NameToLayer("Red Orbs");
        BallBehaviour orb = spell1.GetComponent<BallBehaviour>();
        // Smoke adds a base jitter of up to ±2 speed and ±1 lift; difficulties 0 and 1 add to it,
        // while difficulty 2 overwrites both, so smoke has no effect there. Any other difficulty
        // keeps only the jitter, which is 0 without smoke.
        float speed = ai.smokeFields.Count > 0 ? UnityEngine.Random.Range(-2.0f, 2.0f) : 0;
        float up = ai.smokeFields.Count > 0 ? UnityEngine.Random.Range(-1.0f, 1.0f) : 0;
        switch (ai.difficultyLevel)
        {
          case 0:
            speed += UnityEngine.Random.Range(1.0f, 8.0f);
            up += UnityEngine.Random.Range(0.0f, 5.0f);
            break;
          case 1:
            speed += UnityEngine.Random.Range(3.0f, 6.0f);
            up += UnityEngine.Random.Range(0.0f, 2.0f);
            break;
          case 2:
            // PLASMA_BALL gets the slowest throw with little lift, FROSTBITE a wide speed range,
            // and every other type a fast throw with 1 to 2 lift.
            switch (orb.info.type)
            {
              case SpellInfo.SpellType.PLASMA_BALL:
                speed = UnityEngine.Random.Range(3.0f, 4.0f);
                up = UnityEngine.Random.Range(0.0f, 1.0f);
                break;
              case SpellInfo.SpellType.FROSTBITE:
                speed = UnityEngine.Random.Range(1.0f, 5.0f);
                up = UnityEngine.Random.Range(0.0f, 2.0f);
                break;
              default:
                speed = UnityEngine.Random.Range(5.0f, 6.0f);
                up = UnityEngine.Random.Range(1.0f, 2.0f);
                break;
            }
            break;
        }
        spell1.transform.SetParent(null, true);
        // The hand's backward axis is scaled by speed and a world-up lift is added; at difficulty
        // 1 without smoke, rolls of 4 and 1 give -forward·4 + (0,1,0).
        orb.Throw(-leftHand.transform.forward * speed + new Vector3(0.0f, up, 0.0f), LayerMask.NameToLayer("Red Orbs"), false, true);
      });
      // After the throw the hand dips to 2.75 over 0.5 to 0.6 and to 2.5 over 0.6 to 0.65, then
      // returns to its starting pose over 0.65 to 1.15.
      s.Insert(0.5f * divisor, leftHand.DOLocalMoveY(2.75f, 0.1f * divisor, false).SetEase(Ease.InSine));
      s.Insert(0.5f * divisor, leftHand.DOLocalRotate(Vector3.zero, 0.1f * divisor, RotateMode.Fast));
      s.Append(leftHand.DOLocalMoveY(2.5f, 0.05f * divisor, false).SetEase(Ease.OutSine));
      s.Insert(0.6f * divisor, leftHand.DOLocalRotate(new Vector3(-10, 0, 0), 0.05f * divisor, RotateMode.Fast));
      // localPosition is read when this tween is built, before any movement, so the hand returns
      // to where it started.
      s.Append(leftHand.DOLocalMove(leftHand.transform.localPosition, 0.5f * divisor, false));
      s.Insert(0.65f * divisor, leftHand.DOLocalRotate(Vector3.zero, 0.05f * divisor, RotateMode.Fast));

      s = DOTween.Sequence();
      // Plain throws use a longer random delay, 0.5 to 2 times divisor.
      s.SetDelay(UnityEngine.Random.Range(0.5f, 2f) * divisor);
      s.Append(rightHand.DOLocalMoveY(3, 0.5f * divisor, false).SetEase(Ease.OutSine));
      s.Insert(0, rightHand.DOLocalRotate(new Vector3(30, 0, 0), 0.5f * divisor, RotateMode.Fast));
      s.Insert(0, rightHand.DOLocalMoveZ(0.2f, 0.5f * divisor, false).SetEase(Ease.InOutSine));
      s.Insert(0, rightHand.DOLocalMoveX(-0.6f, 0.5f * divisor, false).SetEase(Ease.InOutSine));
      s.Append(rightHand.DOLocalMoveZ(-1f, 0.1f * divisor, false).SetEase(Ease.InSine));
      s.AppendCallback(() =>
      {
        GameObject spell2 = ai.Spell2;
        BallBehaviour orb = spell2.GetComponent<BallBehaviour>();
        spell2.layer = LayerMask.NameToLayer("Red Orbs");
        float speed = ai.smokeFields.Count > 0 ? UnityEngine.Random.Range(-2.0f, 2.0f) : 0;
        float up = ai.smokeFields.Count > 0 ? UnityEngine.Random.Range(-1.0f, 1.0f) : 0;
        switch (ai.difficultyLevel)
        {
          case 0:
            speed += UnityEngine.Random.Range(1.0f, 8.0f);
            up += UnityEngine.Random.Range(0.0f, 5.0f);
            break;
          case 1:
            speed += UnityEngine.Random.Range(3.0f, 6.0f);
            up += UnityEngine.Random.Range(0.0f, 2.0f);
            break;
          case 2:
            switch (orb.info.type)
            {
              case SpellInfo.SpellType.PLASMA_BALL:
                speed = UnityEngine.Random.Range(3.0f, 4.0f);
                up = UnityEngine.Random.Range(0.0f, 1.0f);
                break;
              case SpellInfo.SpellType.FROSTBITE:
                speed = UnityEngine.Random.Range(1.0f, 5.0f);
                up = UnityEngine.Random.Range(0.0f, 2.0f);
                break;
              default:
                speed = UnityEngine.Random.Range(5.0f, 6.0f);
                up = UnityEngine.Random.Range(1.0f, 2.0f);
                break;
            }
            break;
        }
        spell2.transform.SetParent(null, true);
        spell2.GetComponent<BallBehaviour>().Throw(-rightHand.transform.forward * speed + new Vector3(0.0f, up, 0.0f), LayerMask.NameToLayer("Red Orbs"), false, true);
      });
      s.Insert(0.5f * divisor, rightHand.DOLocalMoveY(2.75f, 0.1f * divisor, false).SetEase(Ease.InSine));
      s.Insert(0.5f * divisor, rightHand.DOLocalRotate(Vector3.zero, 0.1f * divisor, RotateMode.Fast));
      s.Append(rightHand.DOLocalMoveY(2.5f, 0.05f * divisor, false).SetEase(Ease.OutSine));
      s.Insert(0.6f * divisor, rightHand.DOLocalRotate(new Vector3(-10, 0, 0), 0.05f * divisor, RotateMode.Fast));
      s.Append(rightHand.DOLocalMove(rightHand.transform.localPosition, 0.5f * divisor, false));
      s.Insert(0.65f * divisor, rightHand.DOLocalRotate(Vector3.zero, 0.05f * divisor, RotateMode.Fast));
    }
    // Attached only to the right-hand sequence, which finishes after both orbs have been thrown;
    // ableToShield was turned off by the pick state.
    s.onComplete = () =>
    {
      ai.ableToShield = true;
      animator.SetBool("ShotSpells", true);
    };
  }
}
