/*
 * Acts as the hub for thrown spell balls. It holds the prefabs for each ball, its area effects and
 * its explosions, builds a combined ball from two spell infos, and resolves what a ball's
 * collision does. ResolveCollision runs first, applying core damage, shield hits and per-ball
 * modifiers. It hands over to ColEff only if no modifier claims the collision. ColEff then fades
 * out a copy of the ball's light and spawns or destroys objects by spell type and by the hit
 * object's tag. A static instance, set in Awake, exposes the manager through GetInstance.
 */
using UnityEngine;
using DG.Tweening;

public class BallManager : MonoBehaviour
{
    public GameObject Fireball;
    public GameObject Overload;
    public GameObject Frostbite;
    public GameObject Sparkflash;
    public GameObject Plasmaball;
    public GameObject Explosiveball;

    public GameObject FireballEffect;
    public GameObject FrostbiteEffect;
    public GameObject OverloadEffect;
    public GameObject SparkflashEffect;
    public GameObject ExplosiveballEffect;

    public GameObject FrostbiteExplode;
    public GameObject FireballExplode;
    public GameObject FireballSpill;
    public GameObject ExplosiveballExplode;
    public GameObject OverloadExplode;
    public GameObject SparkFlashExplode;
    public GameObject PlasmaballExplode;

    public GameObject IcewallEffect;

    public HealthDisplayV2 HealthDisplay;
    public ArenaLogic GameLogic;
    public GameObject BallPathPrefab;
    public TutorialV2 TutorialMgr;

    /// <summary>
    /// Holds the most recently awakened BallManager; GetInstance returns null until one has run
    /// Awake.
    /// </summary>
    private static BallManager instance;

    public static BallManager GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
    }

    void Update()
    {
    }

    /// <summary>
    /// The two type values are ORed, so the order of the pair does not matter and a type paired
    /// with itself gives its own value; for example values 1 and 2 give 3 and a copy of
    /// Explosiveball. Any result outside 1 to 6 returns null, so callers must check for it.
    /// </summary>
    public GameObject Combine(SpellInfo a, SpellInfo b)
    {
        switch ((int)a.type | (int)b.type)
        {
            case 1:
                return (GameObject.Instantiate(Fireball));
            case 2:
                return (GameObject.Instantiate(Frostbite));
            case 3:
                return (GameObject.Instantiate(Explosiveball));
            case 4:
                return (GameObject.Instantiate(Overload));
            case 5:
                return (GameObject.Instantiate(Plasmaball));
            case 6:
                return (GameObject.Instantiate(Sparkflash));
            default:
                return null;
        }
    }

    public void ResolveCollision(
            SpellInfo si,
            Collision collision,
            Transform tf,
            bool isThrownByRight,
            BallBehaviour behaviour)
    {
        // Collisions with support orbs are ignored entirely: no damage, no shield hit, no
        // modifiers and no effect.
        if (collision.collider.gameObject.tag == "Support Orbs")
        {
            return;
        }

        // The first contact's own collider identifies which of this ball's objects was hit, and
        // its BallBehaviour supplies the owner tag, damage multiplier and modifiers used below.
        GameObject thisGameObject = collision.contacts[0].thisCollider.gameObject;
        BallBehaviour bb = thisGameObject.GetComponent<BallBehaviour>();

        // Damage counts only when an enemy-owned ball reaches the player's core or a player-owned
        // ball reaches the enemy core; a ball hitting its own side's core falls through to the
        // shield and effect steps.
        if (collision.collider.gameObject.tag == "PlayerCore" && bb.OwnerTag == "Enemy")
        {
            float damage = si.damage * bb.DamageMultiplier;
            // The product is truncated before the check, so for example damage 2 with multiplier
            // 0.4 gives 0.8, becomes 0, and skips damage, rumble and path drawing.
            if ((int)damage > 0)
            {
                // The flag is true only when the multiplier exceeds 1; FireballEffect's delegate
                // for this same call names that parameter headshot.
                DamageSpawner.AddRedDamage((int)(damage), (bb.DamageMultiplier > 1) ? true : false);

                // A tutorial manager, when assigned, takes the damage instead of the arena logic.
                if (TutorialMgr)
                {
                    TutorialMgr.BlueTakeDamage(si.damage * bb.DamageMultiplier, true);
                }
                else
                {
                    GameLogic.BlueTakeDamage((int)(si.damage * bb.DamageMultiplier), true);
                }

                // The rumble goes to whichever hand threw the ball.
                if (isThrownByRight)
                {
                    RFXManager.RumbleRight(RFXManager.OnGoalClip);
                }
                else
                {
                    RFXManager.RumbleLeft(RFXManager.OnGoalClip);
                }
                if (BallPathPrefab)
                {
                    GameObject ballPath = GameObject.Instantiate(BallPathPrefab);
                    // The impact point is appended before the list is handed over, so the drawn
                    // path ends where the ball hit.
                    behaviour.AddCurrentPositionToList();
                    ballPath.GetComponent<ShowLinePath>().PositionList = behaviour.GetPositionList();
                }
            }
        }
        else if (collision.collider.gameObject.tag == "EnemyCore" && bb.OwnerTag == "Player")
        {
            float damage = si.damage * bb.DamageMultiplier;
            if ((int)damage > 0)
            {
                DamageSpawner.AddBlueDamage((int)(damage), (bb.DamageMultiplier > 1) ? true : false);

                if (TutorialMgr)
                {
                    TutorialMgr.RedTakeDamage(si.damage * bb.DamageMultiplier, true);
                }
                else
                {
                    GameLogic.RedTakeDamage(si.damage * bb.DamageMultiplier, true);
                }

                if (isThrownByRight)
                {
                    RFXManager.RumbleRight(RFXManager.OnGoalClip);
                }
                else
                {
                    RFXManager.RumbleLeft(RFXManager.OnGoalClip);
                }

                if (BallPathPrefab)
                {
                    GameObject ballPath = GameObject.Instantiate(BallPathPrefab);
                    behaviour.AddCurrentPositionToList();
                    ballPath.GetComponent<ShowLinePath>().PositionList = behaviour.GetPositionList();
                }
            }
        }

        // Shields on the hit object take a hit whatever the ball's owner and whether or not any
        // damage was dealt.
        ShieldEffect2 se = collision.gameObject.GetComponent<ShieldEffect2>();
        if (se != null)
        {
            se.TakeDamage();
        }
        AIShield es = collision.gameObject.GetComponent<AIShield>();
        if (es != null)
        {
            es.TakeDamage();
        }

        bool overrideCollEff = false;
        // Each modifier is told whether an earlier one has already overridden the effect; because
        // the call sits left of the OR, every modifier still runs after one returns true.
        foreach (BaseModifier m in bb.modifiers)
        {
            overrideCollEff = m.OnCollision(collision, thisGameObject, overrideCollEff) || overrideCollEff;
        }
        // Any override skips ColEff, so the ball is neither destroyed nor replaced by its
        // explosion here.
        if (overrideCollEff)
            return;

        ColEff(si.type, collision, tf);
    }

    private void ColEff(
            SpellInfo.SpellType st,
            Collision collision,
            Transform tf)
    {
        // A detached point light copies the ball's light and fades to zero over half a second
        // before being destroyed, so the glow outlives the ball. The ball's own light is switched
        // off for every spell type, even those that keep the ball alive.
        GameObject lightCopy = new GameObject();
        Light copyLight = lightCopy.AddComponent<Light>();
        Transform lightCopyTF = lightCopy.GetComponent<Transform>();
        lightCopyTF.position = tf.position;
        copyLight.type = LightType.Point;
        Light ballLight = tf.GetComponent<Light>();
        copyLight.range = ballLight.range;
        copyLight.color = ballLight.color;
        copyLight.renderMode = ballLight.renderMode;
        copyLight.intensity = ballLight.intensity;
        copyLight.shadows = ballLight.shadows;
        copyLight.cullingMask = ballLight.cullingMask;
        copyLight.DOIntensity(0f, 0.5f).OnComplete(() =>
        {
            Destroy(lightCopy);
        });
        tf.GetComponent<Light>().enabled = false;

        string label = collision.gameObject.tag;
        switch (st)
        {
            // On the ground, fire leaves a spill and a lingering area effect. On anything but a
            // shield it just explodes. On either shield the ball survives.
            case SpellInfo.SpellType.FIRE_BALL:
                if (label == "Ground")
                {
                    // Destroy only takes effect at the end of the frame, so tf.position is still
                    // readable for the instantiations that follow.
                    Destroy(tf.gameObject);
                    Instantiate(FireballSpill, tf.position, Quaternion.identity);
                    GameObject obj = Instantiate(FireballEffect, tf.position, Quaternion.identity);
                    // The area effect takes the ball's layer because FireballEffect reads that
                    // layer's name to decide which core it damages.
                    obj.layer = tf.gameObject.layer;
                }
                else if (label != "PlayerShield" && label != "EnemyShield")
                {
                    Destroy(tf.gameObject);
                    Instantiate(FireballExplode, tf.position, Quaternion.identity);
                }
                break;

            case SpellInfo.SpellType.FROSTBITE:
                // Frostbite survives objects tagged Shield and either core; anything else triggers
                // the explosion, followed by a wall or frost effect.
                if (label != "Shield" && label != "PlayerCore" && label != "EnemyCore")
                {
                    Instantiate(FrostbiteExplode, tf.position, Quaternion.identity);
                    // Hitting an existing ice wall only plays IcewallEffect at the ball's position
                    // instead of building anything new.
                    if (label != "Icewall")
                    {
                        MyNetworkManager mnm = MyNetworkManager.GetInstance();
                        if (mnm)
                        {
                            // In networked play, a client that is not the server asks the network
                            // manager to spawn the wall; the server and offline play instantiate
                            // the frost effect locally.
                            if (!mnm.IsServer())
                            {
                                Vector3 hitPoint = collision.contacts[0].point;
                                Vector3 normal = collision.contacts[0].normal;
                                // The velocity loses its component along the contact normal, so
                                // the direction lies along the surface. For example, velocity (0,
                                // -1, 1) onto ground with normal (0, 1, 0) normalizes to (0,
                                // -0.71, 0.71), loses (0, -0.71, 0) and renormalizes to (0, 0, 1).
                                // The object then faces the travel direction with its up along the
                                // normal.
                                Vector3 direction = tf.GetComponent<Rigidbody>().velocity;
                                direction = direction.normalized;
                                direction = direction - Vector3.Project(direction, normal);
                                direction = direction.normalized;
                                mnm.NetworkSpawnIcewall(hitPoint, Quaternion.LookRotation(direction, normal));
                            }
                            else
                            {
                                Vector3 hitPoint = collision.contacts[0].point;
                                Vector3 normal = collision.contacts[0].normal;
                                Vector3 direction = tf.GetComponent<Rigidbody>().velocity;
                                direction = direction.normalized;
                                direction = direction - Vector3.Project(direction, normal);
                                direction = direction.normalized;
                                Instantiate(FrostbiteEffect, hitPoint, Quaternion.LookRotation(direction, normal));
                            }
                        }
                        else
                        {
                            Vector3 hitPoint = collision.contacts[0].point;
                            Vector3 normal = collision.contacts[0].normal;
                            Vector3 direction = tf.GetComponent<Rigidbody>().velocity;
                            direction = direction.normalized;
                            direction = direction - Vector3.Project(direction, normal);
                            direction = direction.normalized;
                            Instantiate(FrostbiteEffect, hitPoint, Quaternion.LookRotation(direction, normal));
                        }
                    }
                    else
                    {
                        Instantiate(IcewallEffect, tf.position, Quaternion.identity);
                    }
                    Destroy(tf.gameObject);
                }
                break;

            case SpellInfo.SpellType.SPARK_FLASH:
                // Spark flash reacts only to the ground, where its flash effect is removed after
                // one second; on other hits the ball keeps flying.
                if (label == "Ground")
                {
                    Destroy(tf.gameObject);
                    GameObject sparkflashObj = Instantiate(SparkflashEffect, tf.position, Quaternion.identity);
                    Destroy(sparkflashObj, 1);
                    Instantiate(SparkFlashExplode, tf.position, Quaternion.identity);
                }
                break;

            case SpellInfo.SpellType.EXPLOSIVE_BALL:
                // Explosive balls detonate on any contact, shields and cores included.
                Destroy(tf.gameObject);
                Instantiate(ExplosiveballExplode, tf.position, Quaternion.identity);
                Instantiate(ExplosiveballEffect, tf.position, Quaternion.identity);
                break;

            case SpellInfo.SpellType.PLASMA_BALL:
                // A plasma ball is not destroyed here: landing starts its detonation sequence and
                // turns off homing, and ConcentratedPlasma removes the object later.
                if (label == "Ground")
                {
                    tf.gameObject.GetComponent<ConcentratedPlasma>().LandedCallback();
                    tf.gameObject.GetComponent<BallBehaviour>().SetNotHoming();
                }
            break;

            case SpellInfo.SpellType.OVERLOAD:
                // Overload on the ground also leaves an area effect; elsewhere it explodes unless
                // the object is a shield.
                if (label == "Ground")
                {
                    Destroy(tf.gameObject);
                    Instantiate(OverloadExplode, tf.position, Quaternion.identity);
                    Instantiate(OverloadEffect, tf.position, Quaternion.identity);
                }
                else if (label != "PlayerShield" && label != "EnemyShield")
                {
                    Destroy(tf.gameObject);
                    Instantiate(OverloadExplode, tf.position, Quaternion.identity);
                }
                break;
            case SpellInfo.SpellType.BIG_OVERLOAD:
                // The big overload explodes on anything but a shield and has no ground effect.
                if (label != "PlayerShield" && label != "EnemyShield")
                {
                    Destroy(tf.gameObject);
                    Instantiate(OverloadExplode, tf.position, Quaternion.identity);
                }
            break;
            default:
                break;
        }
    }
}
