/*
 * Runs the enemy robot's element pick as an animator state: on entry it chooses an index into the
 * spawner's enemy element list, turns the body and one hand toward that orb, and tweens the orb
 * into the hand. The choice is random below difficulty 2 and follows fixed rules at difficulty 2,
 * and it is stored in ai.Elem1ID so the next entry can tell a first pick from a second. When the
 * tween ends it parents the orb to the hand, stores it as Element1 or Element2 by the animator's
 * ElementCount, increments that count and clears PickingElement.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class SimpleAIPickElement : StateMachineBehaviour
{
  ElementSpawner spawner;
  /// <summary>
  /// Read again by the sequence's completion callback once the tween ends.
  /// </summary>
  GameObject targetElem;
  // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
  override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    spawner = GameObject.Find("ElementManager").GetComponent<ElementSpawner>();
    ArrayList unclaimedElements = spawner.GetEnemyElements();
    SimpleAI ai = animator.gameObject.GetComponent<SimpleAI>();
    GameObject leftHand = ai.leftHand;
    GameObject rightHand = ai.rightHand;
    // Stays off until the shoot state's completion callback turns it back on.
    ai.ableToShield = false;

    // Time scale for every tween below: difficulty 0 gives 1 and difficulty 2 gives 1/3, so the
    // 0.5-second body turn takes about 0.17 seconds on the hardest level.
    float divisor = 1f / (ai.difficultyLevel + 1);
    int pickedSpellId = UnityEngine.Random.Range(0, unclaimedElements.Count);
    // Steps off the index held from the previous pick; with 5 orbs and Elem1ID 4, a roll of 4
    // wraps to 0. With a single orb the modulo returns the same index.
    if (pickedSpellId == ai.Elem1ID)
    {
      pickedSpellId = (pickedSpellId + 1) % unclaimedElements.Count;
    }

    // The first matching rule below replaces the random index, counting only FIRE, LIGHTNING and
    // ICE orbs; if no rule matches, the random index stands.
    if (ai.difficultyLevel == 2)
    {
      int numFire = 0;
      int numLightning = 0;
      int numIce = 0;
      foreach (GameObject spell in unclaimedElements)
      {
        switch (spell.GetComponent<BallBehaviour>().info.type)
        {
          case SpellInfo.SpellType.FIRE:
            numFire++;
            break;
          case SpellInfo.SpellType.LIGHTNING:
            numLightning++;
            break;
          case SpellInfo.SpellType.ICE:
            numIce++;
            break;
        }
      }

      // Elem1ID is -1 only before a first pick, so this branch picks the second element.
      if (ai.Elem1ID != -1)
      {
        // Each scan counts the index up to the first orb of the wanted type, and the count check
        // guarantees such an orb exists.
        if (ai.RedWallHealth.Health <= 30 && numLightning >= 1 && numIce >= 1)
        {
          pickedSpellId = 0;
          foreach (GameObject spell in unclaimedElements)
          {
            if (spell.GetComponent<BallBehaviour>().info.type == SpellInfo.SpellType.LIGHTNING)
            {
              break;
            }
            pickedSpellId++;
          }
        }
        else if (numFire >= 1 && numLightning >= 1)
        {
          pickedSpellId = 0;
          foreach (GameObject spell in unclaimedElements)
          {
            if (spell.GetComponent<BallBehaviour>().info.type == SpellInfo.SpellType.FIRE)
            {
              break;
            }
            pickedSpellId++;
          }
        }
        else if (numFire >= 2)
        {
          pickedSpellId = 0;
          foreach (GameObject spell in unclaimedElements)
          {
            if (spell.GetComponent<BallBehaviour>().info.type == SpellInfo.SpellType.FIRE)
            {
              break;
            }
            pickedSpellId++;
          }
        }
      }
      else
      {
        // First pick: the same tests, but low wall health takes ice and a fire-plus-lightning
        // board takes lightning.
        if (ai.RedWallHealth.Health <= 30 && numLightning >= 1 && numIce >= 1)
        {
          pickedSpellId = 0;
          foreach (GameObject spell in unclaimedElements)
          {
            if (spell.GetComponent<BallBehaviour>().info.type == SpellInfo.SpellType.ICE)
            {
              break;
            }
            pickedSpellId++;
          }
        }
        else if (numFire >= 1 && numLightning >= 1)
        {
          pickedSpellId = 0;
          foreach (GameObject spell in unclaimedElements)
          {
            if (spell.GetComponent<BallBehaviour>().info.type == SpellInfo.SpellType.LIGHTNING)
            {
              break;
            }
            pickedSpellId++;
          }
        }
        else if (numFire >= 2)
        {
          pickedSpellId = 0;
          // Stops on the second fire orb, not the first; with types [ICE, FIRE, ICE, FIRE] the
          // loop breaks at index 3.
          bool firstFireFired = false;
          foreach (GameObject spell in unclaimedElements)
          {
            if (spell.GetComponent<BallBehaviour>().info.type == SpellInfo.SpellType.FIRE)
            {
              if (!firstFireFired)
              {
                firstFireFired = true;
              }
              else
              {
                break;
              }
            }
            pickedSpellId++;
          }
        }
      }
    }

    targetElem = unclaimedElements[pickedSpellId] as GameObject;
    // Read before Elem1ID is overwritten on the next line.
    bool firstTime = ai.Elem1ID == -1;
    ai.Elem1ID = pickedSpellId;

    animator.SetBool("PickingElement", true);

    Vector2 startPos = new Vector2(animator.transform.position.x, animator.transform.position.z);
    Vector2 endPos = new Vector2(targetElem.transform.position.x, targetElem.transform.position.z);
    // Angle on the ground plane from straight -Z to the direction of the orb, negated for use as a
    // Y rotation; an orb directly along -Z gives 0.
    float theta = -Vector2.SignedAngle((new Vector2(0, -1)), (endPos - startPos).normalized);

    bool useLeftHand;
    if (firstTime)
    {
      // Pick first spell with left hand if target spell is on the left of robot
      useLeftHand = theta < 0;
    }
    else
    {
      // Otherwise use hand without the spell
      useLeftHand = !ai.leftHoldingElem;
    }

    // Timeline in units of divisor: the body turns over 0 to 0.5 while the hand turns and reaches
    // one unit toward the orb over 0 to 0.25; the hand returns over 0.5 to 0.75; the orb flies and
    // shrinks over 0.45 to 0.95.
    Sequence s = DOTween.Sequence();
    s.Append(animator.transform.DOLocalRotate(new Vector3(-30, theta, 0), 0.5f * divisor).SetEase(Ease.InOutSine));
    if (firstTime)
    {
      ai.leftHoldingElem = useLeftHand;
    }
    s.Insert(0, (useLeftHand ? leftHand.transform : rightHand.transform).DOLocalRotate(new Vector3(-30, theta, 0), 0.25f * divisor).SetEase(Ease.InOutSine));
    s.Insert(0, (useLeftHand ? leftHand.transform.DOMove(leftHand.transform.position + (targetElem.transform.position - leftHand.transform.position).normalized, 0.25f * divisor, false) : rightHand.transform.DOMove(rightHand.transform.position + (targetElem.transform.position - rightHand.transform.position).normalized, 0.25f * divisor, false)).SetEase(Ease.InOutSine));
    s.Append(useLeftHand ? leftHand.transform.DOMove(leftHand.transform.position, 0.25f * divisor, false).SetEase(Ease.InOutSine) : rightHand.transform.DOMove(rightHand.transform.position, 0.25f * divisor, false).SetEase(Ease.InOutSine));
    // Hand positions are read when the tweens are built, so the orb flies to the hand's starting
    // point, where the hand also returns.
    s.Insert(0.45f * divisor, targetElem.transform.DOMove((useLeftHand ? leftHand : rightHand).transform.position, 0.5f * divisor, false).SetEase(Ease.InSine));
    s.Insert(0.45f * divisor, targetElem.transform.DOScale(0.15f, 0.5f * divisor));

    s.onComplete = () =>
    {
      Vector3 newSize = new Vector3(0.15f, 0.15f, 0.15f);
      if (useLeftHand)
      {
        // Passing false keeps the orb's local values, so scale and position are set explicitly
        // below.
        targetElem.transform.SetParent(leftHand.transform, false);
      }
      else
      {
        targetElem.transform.SetParent(rightHand.transform, false);
      }
      // The local scale becomes 0.15 divided by the hand's local scale per axis; a hand scaled 0.5
      // gives 0.3, so combined with the hand the orb stays at 0.15.
      Vector3 handScale = (useLeftHand ? leftHand : rightHand).transform.localScale;
      handScale.x = 1 / handScale.x;
      handScale.y = 1 / handScale.y;
      handScale.z = 1 / handScale.z;
      newSize.Scale(handScale);
      targetElem.transform.localScale = newSize;
      targetElem.transform.localPosition = new Vector3(0, 0, -0.2f);
      // A count of 0 fills Element1; any other value fills Element2.
      int elemCount = animator.GetInteger("ElementCount");
      if (elemCount == 0)
      {
        animator.gameObject.GetComponent<SimpleAI>().Element1 = targetElem;
      }
      else
      {
        animator.gameObject.GetComponent<SimpleAI>().Element2 = targetElem;
      }
      animator.SetInteger("ElementCount", elemCount + 1);
      animator.SetBool("PickingElement", false);
    };
  }
}
