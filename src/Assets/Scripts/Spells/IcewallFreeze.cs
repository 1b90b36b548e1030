/*
 * When spawned, checks everything within Radius of the wall exactly once. Spell balls are frozen;
 * a player or enemy core takes Damage, and DamageSpawner is told the amount in the opposite
 * colour. Damage goes to ArenaLogic when a "Game Logic" object has an enabled ArenaLogic,
 * otherwise to the TutorialV2 object. Offline the damage always applies; online it applies only
 * when this wall's MyNetworkObject belongs to the local player. The wall is destroyed half a
 * second later.
 */
using UnityEngine;

public class IcewallFreeze : MonoBehaviour
{
    public int Damage = 10;
    public float Radius = 5;

    private ArenaLogic logic;

    // Start is called before the first frame update
    void Start()
    {
        GameObject go = GameObject.Find("Game Logic");
        // Any case other than an enabled ArenaLogic, including a missing "Game Logic" object,
        // falls through to the tutorial branch.
        if (go != null && go.GetComponent<ArenaLogic>() != null && go.GetComponent<ArenaLogic>().enabled)
        {
            logic = go.GetComponent<ArenaLogic>();
            // This is a single overlap query in Start, so only colliders inside the sphere at that
            // moment are affected.
            Collider[] hitColliders = Physics.OverlapSphere(transform.position, Radius);
            for (int i = 0; i < hitColliders.Length; i++)
            {
                BallBehaviour b = hitColliders[i].GetComponent<BallBehaviour>();
                if (b)
                {
                    // A collider with a BallBehaviour is frozen, and its tag is never checked for
                    // cores.
                    b.Freeze();
                }
                else if (hitColliders[i].gameObject.tag == "PlayerCore")
                {
                    // DamageSpawner is updated before the network check, so it runs on every copy,
                    // while the health change below does not.
                    DamageSpawner.AddRedDamage(Damage);
                    // With no network manager, the damage applies directly. Online, the
                    // MyNetworkObject on this wall decides whether this copy applies it.
                    if (MyNetworkManager.GetInstance() == null)
                    {
                        logic.BlueTakeDamage(Damage);
                    }
                    else if (GetComponent<MyNetworkObject>().IsLocalPlayer())
                    {
                        logic.BlueTakeDamage(Damage);
                    }
                }
                else if (hitColliders[i].gameObject.tag == "EnemyCore")
                {
                    DamageSpawner.AddBlueDamage(Damage);
                    if (MyNetworkManager.GetInstance() == null)
                    {
                        logic.RedTakeDamage(Damage);
                    }
                    else if (GetComponent<MyNetworkObject>().IsLocalPlayer())
                    {
                        logic.RedTakeDamage(Damage);
                    }
                }
            }
        }
        else
        {
            GameObject tut_go = GameObject.Find("TutorialV2");
            // This branch mirrors the arena branch, but sends damage to TutorialV2, found by
            // object name.
            TutorialV2 tutorial = tut_go.GetComponent<TutorialV2>();

            Collider[] hitColliders = Physics.OverlapSphere(transform.position, Radius);
            for (int i = 0; i < hitColliders.Length; i++)
            {
                BallBehaviour b = hitColliders[i].GetComponent<BallBehaviour>();
                if (b)
                {
                    b.Freeze();
                }
                else if (hitColliders[i].gameObject.tag == "PlayerCore")
                {
                    DamageSpawner.AddRedDamage(Damage);
                    if (MyNetworkManager.GetInstance() == null)
                    {
                        tutorial.BlueTakeDamage(Damage);
                    }
                    else if (GetComponent<MyNetworkObject>().IsLocalPlayer())
                    {
                        tutorial.BlueTakeDamage(Damage);
                    }
                }
                else if (hitColliders[i].gameObject.tag == "EnemyCore")
                {
                    DamageSpawner.AddBlueDamage(Damage);
                    if (MyNetworkManager.GetInstance() == null)
                    {
                        tutorial.RedTakeDamage(Damage);
                    }
                    else if (GetComponent<MyNetworkObject>().IsLocalPlayer())
                    {
                        tutorial.RedTakeDamage(Damage);
                    }
                }
            }
        }
        // All effects above ran once in Start; the wall only lingers for 0.5 s before removal.
        Destroy(gameObject, 0.5f);
    }
}
