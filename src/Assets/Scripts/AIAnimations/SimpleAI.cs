using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

// The single player opponent. Its Animator runs the cycle: Idle -> PickElement1 -> PickElement2 -> ShootSpell -> PickElement1...
// (SimpleAIPickElement, SimpleAIShootSpell). ShotSpells starts true and the graph waits on it: the AI starts each cycle itself.
public class SimpleAI : MonoBehaviour
{
  /// <summary>
  /// Only the last SimpleAI to wake is kept here.
  /// </summary>
  public static SimpleAI instance;

  public int difficultyLevel;
  public GameObject leftHand;
  public GameObject rightHand;
  public WallHealthBarV2 RedWallHealth;
  public GameObject AIShieldPrefab;

  [HideInInspector] public bool ableToShield = true;
  [HideInInspector] public int Elem1ID = -1;
  [HideInInspector] public bool leftHoldingElem;
  [HideInInspector] public GameObject Element1;
  [HideInInspector] public GameObject Spell1;
  [HideInInspector] public GameObject Spell2;
  [HideInInspector] public List<GameObject> smokeFields = new List<GameObject>();

  List<GameObject> projectiles = new List<GameObject>();
  GameObject element2;
  Animator animator;
  AIShield shield;
  bool isActive;

  // Set when the second element reaches its hand, just before the Animator moves on to ShootSpell
  public GameObject Element2
  {
    get { return element2; }
    set
    {
      element2 = value;
      CombineElements();
    }
  }

  void Awake()
  {
    instance = this;
    animator = GetComponent<Animator>();
  }

  void Update()
  {
    // While the shield forms, its ends track the hands as the tween moves them.
    if (shield && shield.IsForming)
    {
      shield.LeftPoint = leftHand.transform.position;
      shield.RightPoint = rightHand.transform.position;
    }

    // Hands are free only between two cycles
    if (!isActive || !ableToShield || !animator.GetBool("ShotSpells"))
      return;

    // An incoming spell wins over starting a cycle: this frame only raises the shield, and the
    // next cycle waits until ableToShield is back.
    if (!shield && IsProjectileIncoming())
    {
      RaiseShield();
      return;
    }

    // -1 marks no first element picked; resetting the count and the flag starts the next cycle.
    Elem1ID = -1;
    animator.SetInteger("ElementCount", 0);
    animator.SetBool("ShotSpells", false);
  }

  public void SetDifficultyLevel(int level)
  {
    difficultyLevel = level;
  }

  public void ActivateAI()
  {
    isActive = true;
  }

  public void DeactivateAI()
  {
    isActive = false;
  }

  public void AddProjectile(GameObject projectile)
  {
    projectiles.Add(projectile);
  }

  public void RemoveProjectile(GameObject projectile)
  {
    projectiles.Remove(projectile);
  }

  void CombineElements()
  {
    // Both infos are read before the orbs are consumed and destroyed below.
    SpellInfo info1 = Element1.GetComponent<BallBehaviour>().info;
    SpellInfo info2 = element2.GetComponent<BallBehaviour>().info;

    // Consumed only now: the second pick relies on the indexes of the first
    ElementSpawner spawner = GameObject.Find("ElementManager").GetComponent<ElementSpawner>();
    spawner.EnemyOrbConsumed(Element1);
    spawner.EnemyOrbConsumed(element2);

    // Combine runs twice so each hand holds its own spell, placed where that hand's element sat.
    // With leftHoldingElem set, Element1 was in the left hand.
    Spell1 = HoldSpell(BallManager.GetInstance().Combine(info1, info2), leftHand, leftHoldingElem ? Element1 : element2);
    Spell2 = HoldSpell(BallManager.GetInstance().Combine(info1, info2), rightHand, leftHoldingElem ? element2 : Element1);

    Destroy(Element1);
    Destroy(element2);
  }

  GameObject HoldSpell(GameObject spell, GameObject hand, GameObject element)
  {
    spell.transform.SetParent(hand.transform, false);
    spell.transform.localPosition = element.transform.localPosition;
    spell.transform.localScale = element.transform.localScale;
    spell.GetComponent<BallBehaviour>().OwnerTag = "Enemy";
    return spell;
  }

  bool IsProjectileIncoming()
  {
    foreach (GameObject projectile in projectiles)
    {
      // Positive z points to the red half, where this AI stands, so only spells coming at it
      // count. Each projectile needs a Rigidbody.
      if (projectile.GetComponent<Rigidbody>().velocity.z > 0)
        return true;
    }
    return false;
  }

  // Pull the hands apart in front of the body to form the shield, as the tutorial robot shows it
  void RaiseShield()
  {
    // Stays false until the sequence ends, which also keeps Update from starting a cycle: 0.8 s
    // out plus 0.5 s back, 1.3 s in all.
    ableToShield = false;

    shield = Instantiate(AIShieldPrefab).GetComponent<AIShield>();
    shield.SetToForming();
    shield.Forward = Vector3.forward;
    shield.Up = Vector3.up;

    Transform left = leftHand.transform;
    Transform right = rightHand.transform;
    Vector3 leftRest = left.localPosition;
    Vector3 rightRest = right.localPosition;

    Sequence s = DOTween.Sequence();
    // Both hands move apart at once (Insert at 0) for 0.8 s, then the shield is finalized, then
    // both return together (Insert at 0.8) in 0.5 s.
    s.Append(left.DOLocalMove(leftRest + new Vector3(0.6f, -1.0f, -0.75f), 0.8f).SetEase(Ease.OutSine));
    s.Insert(0, right.DOLocalMove(rightRest + new Vector3(-0.6f, 1.0f, -0.75f), 0.8f).SetEase(Ease.OutSine));
    s.AppendCallback(() => shield.FinalizeShield());
    s.Append(left.DOLocalMove(leftRest, 0.5f).SetEase(Ease.InOutSine));
    s.Insert(0.8f, right.DOLocalMove(rightRest, 0.5f).SetEase(Ease.InOutSine));
    s.onComplete = () =>
    {
      ableToShield = true;
    };
  }
}
