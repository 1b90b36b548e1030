/*
 * Drives a plasma ball's landing detonation. Until the ball lands, Update jitters the inner Ball's
 * scale between 0.08 and 0.1 each frame. LandedCallback runs at most once: it fixes the scale,
 * starts the ring particles and builds a DOTween sequence. That sequence grows the ball, collapses
 * it with the detonate sound, expands it while applying area damage, then dissolves it. A separate
 * delayed sequence stops the particles and destroys the object.
 */
using UnityEngine;
using DG.Tweening;

public class ConcentratedPlasma : MonoBehaviour
{
    public bool plasmaLanded;
    private Transform theball;

    // Start is called before the first frame update
    void Start()
    {
        theball = transform.Find("Ball");
    }

    // Update is called once per frame
    void Update()
    {
        if (!plasmaLanded)
        {
            float size = Random.Range(0.08f, 0.1f);
            theball.localScale = new Vector3(size, size, size);
        }
    }

    public void LandedCallback()
    {
        // The flag makes later ground hits return here, so the sequence and the network broadcast
        // happen once.
        if (plasmaLanded)
            return;

        plasmaLanded = true;

        theball.localScale = new Vector3(0.1f, 0.1f, 0.1f);

        MyNetworkObject mno = GetComponent<MyNetworkObject>();
        // Only the owning client's copy broadcasts the ring, and only when a network manager
        // exists.
        if (MyNetworkManager.GetInstance() && mno && mno.IsLocalPlayer())
            MyNetworkManager.GetInstance().NetworkPlasmaRing(this.gameObject);

        Transform ring = gameObject.transform.Find("Ring").transform;
        Transform ball = gameObject.transform.Find("Ball").transform;

        ring.GetComponent<ParticleSystem>().Play();

        Sequence s = DOTween.Sequence();

        // Target scales come from the ring, so the ring's size sets both how large the ball grows
        // and how far the blast reaches.
        s.Append(ball.DOScale(ring.localScale * 2.0f, 2.0f));
        s.Append(ball.DOScale(ring.localScale * 0.1f, 0.1f).SetEase(Ease.InSine).OnComplete(() => { SFXManager.PlayPlasmaDetonate(this.gameObject); }));
        s.Append(ball.DOScale(ring.localScale * 3.0f, 0.15f).SetEase(Ease.OutSine).SetDelay(0.2f).OnComplete(() => 
        {
            // Only the owning copy, or one with no network object, applies damage, so a networked
            // blast is not counted twice.
            if (mno && !mno.IsLocalPlayer())
                return;

            // The blast radius is the ring's local x scale times this object's x scale.
            float radius = ring.localScale.x * transform.localScale.x;
            Collider[] hitColliders = Physics.OverlapSphere(this.gameObject.transform.position, radius);
            foreach (Collider hitCollider in hitColliders)
            {
                GameObject hitObject = hitCollider.gameObject;
                if (hitObject.tag == "PlayerCore")
                {
                    float dist = (hitCollider.ClosestPoint(transform.position) - transform.position).magnitude;
                    Debug.Log(dist);
                    // Within 0.72 of the core's nearest point the full 15 applies. Beyond that,
                    // damage falls off linearly and never below 7 percent. With radius 2 and
                    // distance 1 it is 15 × 0.5 = 7.5, which the cast truncates to 7 at multiplier
                    // 1.
                    float damage = dist < 0.72f ? 15 : 15 * Mathf.Clamp((radius - dist) / radius, 0.07f, 1.00f);
                    damage *= GetComponent<BallBehaviour>().DamageMultiplier;

                    DamageSpawner.AddRedDamage((int)(damage), false);
                    GameObject game = GameObject.Find("Game Logic");
                    // The arena logic is used when its object exists and the component is enabled;
                    // otherwise the tutorial object takes the damage.
                    if (game && game.GetComponent<ArenaLogic>() && game.GetComponent<ArenaLogic>().enabled)
                    {
                        game.GetComponent<ArenaLogic>().BlueTakeDamage((int)damage, true);
                    }
                    else
                    {
                        GameObject tutorial = GameObject.Find("TutorialV2");
                        tutorial.GetComponent<TutorialV2>().BlueTakeDamage((int)damage, true);
                    }
                }
                else if (hitObject.tag == "EnemyCore")
                {
                    float dist = (hitCollider.ClosestPoint(transform.position) - transform.position).magnitude;
                    float damage = dist < 0.72f ? 15 : 15 * Mathf.Clamp((radius - dist) / radius, 0.07f, 1.00f);
                    damage *= GetComponent<BallBehaviour>().DamageMultiplier;

                    DamageSpawner.AddBlueDamage((int)(damage), false);
                    GameObject game = GameObject.Find("Game Logic");
                    if (game && game.GetComponent<ArenaLogic>() && game.GetComponent<ArenaLogic>().enabled)
                    {
                        game.GetComponent<ArenaLogic>().RedTakeDamage((int)damage, true);
                    }
                    else
                    {
                        GameObject tutorial = GameObject.Find("TutorialV2");
                        tutorial.GetComponent<TutorialV2>().RedTakeDamage((int)damage, true);
                    }
                }
                else if (hitObject.tag == "Icewall")
                {
                    // Ice walls inside the blast are destroyed outright.
                    Destroy(hitObject);
                }
            }
        }));
        // Prepending pushes every step appended so far one second later.
        s.PrependInterval(1.0f);

        SFXManager.PlayPlasmaCharge(this.gameObject);

        s.Append(ball.GetComponent<MeshRenderer>().material.DOFloat(1.0f, "_DissolveAmount", 0.6f));
        s.Insert(3.45f, ball.transform.Find("InnerBall").GetComponent<MeshRenderer>().material.DOFloat(1.0f, "_DissolveAmount", 0.6f));

        // This new sequence only waits three seconds and then runs the cleanup; the earlier
        // sequence keeps playing on its own.
        s = DOTween.Sequence().SetDelay(3.0f);

        s.OnComplete(() =>
        {
            ring.GetComponent<ParticleSystem>().Stop();
            transform.Find("Charge").GetComponent<ParticleSystem>().Stop();
            // The object lingers three more seconds after its particles stop.
            Destroy(this.gameObject, 3.0f);
        });
    }

}
