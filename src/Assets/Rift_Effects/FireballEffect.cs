/*
 * Deals damage over time from a fire area to the opposing core. Start takes damage and counter
 * functions from the arena logic if it is active, otherwise from the tutorial. It picks the red
 * side when the object's layer is named "Blue Orbs" and the blue side otherwise. It then checks
 * once whether that core's layer overlaps the sphere collider's radius. While Duration runs down,
 * Update ticks Damage about once a second; afterwards the collider and particles stop and the
 * component removes itself.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class FireballEffect : MonoBehaviour
{
    public ArenaLogic arenaLogic;
    private bool closeEnough;
    delegate void DelFunc(float dmg, bool send = true);
    private DelFunc fn;
    delegate void DmgCounterFunc(int dmg, bool headshot = false);
    private DmgCounterFunc dmgCounterFn;

    public float Duration = 3;
    public int Damage = 3;

    private int side = -1;

    private float timer;

    // Start is called before the first frame update
    void Start()
    {
        float sphereRadius = GetComponent<SphereCollider>().radius;

        // The object outlives Duration by one second so the stopped particles can fade.
        Destroy(gameObject, Duration + 1);

        int layer = 0;
        GameObject game = GameObject.Find("Game Logic");
        if (game && game.GetComponent<ArenaLogic>() && game.GetComponent<ArenaLogic>().enabled)
        {
            if ((LayerMask.LayerToName(gameObject.layer)) == "Blue Orbs")
            {
                layer = LayerMask.NameToLayer("EnemyCore");
                fn = game.GetComponent<ArenaLogic>().RedTakeDamage;
                dmgCounterFn = DamageSpawner.AddBlueDamage;
                side = 1;
            }
            else
            {
                layer = LayerMask.NameToLayer("PlayerCore");
                fn = game.GetComponent<ArenaLogic>().BlueTakeDamage;
                dmgCounterFn = DamageSpawner.AddRedDamage;
                side = 0;
            }
        }
        else
        {
            GameObject tutorial = GameObject.Find("TutorialV2");
            if (tutorial)
            {
                if ((LayerMask.LayerToName(gameObject.layer)) == "Blue Orbs")
                {
                    layer = LayerMask.NameToLayer("EnemyCore");
                    fn = tutorial.GetComponent<TutorialV2>().RedTakeDamage;
                    dmgCounterFn = DamageSpawner.AddBlueDamage;
                    side = 1;
                }
                else
                {
                    layer = LayerMask.NameToLayer("PlayerCore");
                    fn = tutorial.GetComponent<TutorialV2>().BlueTakeDamage;
                    dmgCounterFn = DamageSpawner.AddRedDamage;
                    side = 0;
                }
            }
        }
        // The range check happens only here, so a core that comes within range later is never
        // damaged.
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, sphereRadius, 1 << layer);
        if(hitColliders.Length > 0)
        {
            closeEnough = true;
        }

        SFXManager.PlaySurroundingSFX(this.gameObject, SFXManager.CombineEffect.FIREx2, true);
    }

    // Update is called once per frame
    void Update()
    {
        if (closeEnough)
        {
            // ensures only 1 player object can cause hit logic to happen
            MyNetworkObject nobj = GetComponent<MyNetworkObject>();
            // In networked play only the local player's copy deals damage.
            if (MyNetworkManager.GetInstance() && nobj && !nobj.IsLocalPlayer())
                return;

            // The timer starts at zero, so the first tick lands on the first Update and later ones
            // come about a second apart.
            if (timer <= 0.0f)
            {
                timer = 1.0f;
                if (fn != null)
                {
                    fn(Damage);
                }
                if (dmgCounterFn != null)
                    dmgCounterFn(Damage);
            }
            else
            {
                timer -= Time.deltaTime;
            }
        }

        if (Duration > 0)
        {
            Duration -= Time.deltaTime;
        }
        else
        {
            GetComponent<SphereCollider>().enabled = false;
            GetComponent<ParticleSystem>().Stop(true);
            // Only this component is destroyed; the object itself goes at the time set in Start.
            Destroy(this);
        }
            

    }
}
