/*
 * Zone for one side that reacts when a "Sanctuary"-tagged collider enters it. The first entry
 * starts a timed effect; an entry while armed releases a single burst instead. Start binds `fn` to
 * that side's TakeDamage on an enabled ArenaLogic, otherwise on TutorialV2, and the zone only ever
 * passes negative amounts: -1 per tick and -4 per burst. StartParticle and StopParticle set the
 * armed flag, particles and the fade of the second child's mesh, and notify the network manager
 * unless `send` is false.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;

public class SanctuaryEffect : MonoBehaviour
{
    public GameObject sanctuaryExplosion;

    /// <summary>
    /// Matches the TakeDamage shape (amount plus send flag) so methods from either ArenaLogic or
    /// TutorialV2 can be stored.
    /// </summary>
    private delegate void DelFn(float dmg, bool send = true);
    public float Duration = 5;

    public enum Sides
    {
        Blue = 0, Red = 1
    }
    public Sides side;

    // Start is called before the first frame update
    void Start()
    {
        GameObject go = GameObject.Find("Game Logic");
        if (go != null && go.GetComponent<ArenaLogic>() != null && go.GetComponent<ArenaLogic>().enabled)
        {
            logic = go.GetComponent<ArenaLogic>();
            if (side == Sides.Blue)
            {
                fn = logic.BlueTakeDamage;
            }
            else
            {
                fn = logic.RedTakeDamage;
            }
        }
        else
        {
            GameObject tut_go = GameObject.Find("TutorialV2");
            TutorialV2 tutorial = tut_go.GetComponent<TutorialV2>();

            if (side == Sides.Blue)
            {
                fn = tutorial.BlueTakeDamage;
            }
            else
            {
                fn = tutorial.RedTakeDamage;
            }
        }
    }

    public void StartParticle(bool send = true)
    {
        // Arms the burst: while this is true, the next Sanctuary entry takes the burst path
        // instead of restarting the timer.
        canBurstHeal = true;
        transform.GetChild(0).GetComponent<ParticleSystem>().Play();
        transform.GetComponent<ParticleSystem>().Play();

        Material m = transform.GetChild(1).GetComponent<MeshRenderer>().material;
        // Fades the second child's material alpha to 1 over one second; StopParticle fades it back
        // to 0 over 1.8 s.
        m.DOColor(m.color.CopyAndSetAlpha(1), 1);

        if (MyNetworkManager.GetInstance() != null && send)
        {
            // The side is sent as an int (Blue 0, Red 1); the second argument is 0 here and 1 in
            // StopParticle.
            MyNetworkManager.GetInstance().NetworkSanctuary((int)side, 0);
        }
    }

    public void StopParticle(bool send = true)
    {
        canBurstHeal = false;
        // Clearing the timer stops Update from ticking any further.
        if (isActive)
        {
            isActive = false;
            timer = 0.0f;
        }

        // StopEmitting lets particles already alive finish rather than clearing them at once.
        transform.GetChild(0).GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
        transform.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);

        Material m = transform.GetChild(1).GetComponent<MeshRenderer>().material;
        m.DOColor(m.color.CopyAndSetAlpha(0), 1.8f);

        if (MyNetworkManager.GetInstance() != null && send)
        {
            MyNetworkManager.GetInstance().NetworkSanctuary((int)side, 1);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // `fn` stays null until Start has bound it, so nothing ticks before then.
        if (fn == null)
            return;

        MyNetworkObject obj = GetComponent<MyNetworkObject>();

        // Online, only the local player's object ticks; objects without a MyNetworkObject tick as
        // well.
        if (MyNetworkManager.GetInstance() != null && obj && !obj.IsLocalPlayer())
            return;

        if (timer > 0)
        {
            // The first tick fires at once because entry resets `dps_timer` to 0. With Duration 5,
            // ticks land at about 0, 1, 2, 3 and 4 s.
            if (dps_timer <= 0)
            {
                fn(-1, true);
                dps_timer = 1.0f;
            }
            else
                dps_timer -= Time.deltaTime;

            timer -= Time.deltaTime;
        }
        else if (isActive)
        {
            // Runs when the timer has expired after a timed start; afterwards `isActive` is false,
            // so this branch runs only once.
            StopParticle(true);
            isActive = false;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        switch (other.tag)
        {
            case "Sanctuary":
                {
                    // Online, entries by objects not owned by the local player are ignored.
                    if (MyNetworkManager.GetInstance() != null && !other.GetComponent<MyNetworkObject>().IsLocalPlayer())
                        return;

                    // Not armed: start the timer, play the effects and arm the burst. Armed:
                    // cancel the timer, spawn the explosion at the entering object, apply -4 once
                    // and disarm.
                    if (!canBurstHeal)
                    {
                        timer = Duration;
                        dps_timer = 0.0f;
                        SFXManager.PlayHitEffect(gameObject, SFXManager.HitEffect.SPARK_FLASH);
                        SFXManager.PlaySurroundingSFX(gameObject, SFXManager.CombineEffect.ICE_LIGHTNING);
                        StartParticle(true);
                        isActive = true;
                    }
                    else
                    {
                        timer = 0.0f;
                        Instantiate(sanctuaryExplosion, other.transform.position, Quaternion.identity);
                        fn(-4f, true);
                        StopParticle(true);
                        isActive = false;
                    }                    

                    break;
                }
        }
    }

    private bool canBurstHeal;
    private ArenaLogic logic;
    private DelFn fn;
    private float timer, dps_timer;
    private bool isActive;
}
