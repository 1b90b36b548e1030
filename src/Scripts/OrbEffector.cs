/*
 * A floating pickup orb that bobs up and down until a ball enters its trigger. The first ball that
 * hits it grants its modifier to both hands, but only for a player-owned ball, or an enemy-owned
 * ball on a networked instance that is not the server. After short delays it spawns a particle and
 * a trail that glides to the right hand's modifier slot, tells the right hand the modifier
 * arrived, and destroys itself. Every hit hides the orb and releases its spawner slot.
 */
using UnityEngine;
using DG.Tweening;

public class OrbEffector : MonoBehaviour
{
    public L_HandMovementV2 lHandMovement { get; set; }
    public R_HandMovementV2 rHandMovement { get; set; }

    public GameObject SupportOrbTravelParticlePrefab;
    public GameObject SupportOrbTravelTrailPrefab;
    public BaseModifier modifier;
    public SupportSpawner spawner;

    private bool triggered;
    private GameObject travelTrail;
    private Transform travelTrailTarget;
    private float travelTime;

    void Start()
    {
        triggered = false;
        this.transform.DOScale(1, 1);
        Sequence s = DOTween.Sequence();
        s.Append(this.transform.DOMoveY(this.transform.position.y + 0.1f, 1).SetEase(Ease.InOutSine));
        s.Append(this.transform.DOMoveY(this.transform.position.y, 1).SetEase(Ease.InOutSine));
        s.SetLoops(-1);
        s.Play();
        travelTrail = null;
        travelTime = 0;
    }

    void Update()
    {
        if (!travelTrail)
            return;
        // travelTime is tweened from 0 to 1 over 0.3 s, so the trail slides from the orb to the
        // modifier's slot; at 0.15 s it sits halfway.
        travelTrail.transform.position = Vector3.Lerp(this.transform.position, travelTrailTarget.position, travelTime);
    }

    void OnTriggerEnter(Collider other)
    {
        BallBehaviour ball = other.GetComponent<BallBehaviour>();
        if (!ball)
            return;
        // Removing the collider below only takes effect at the end of the frame, so this flag
        // stops a second ball from granting the modifier twice.
        if (triggered)
            return;
        triggered = true;

        bool isPlayerHit = other.gameObject.GetComponent<BallBehaviour>().OwnerTag == "Player";
        // Enemy-owned balls also count when a network manager exists and this instance is not the
        // server.
        bool isClientHit = other.gameObject.GetComponent<BallBehaviour>().OwnerTag == "Enemy" && MyNetworkManager.GetInstance() && !MyNetworkManager.GetInstance().IsServer();

        if (isPlayerHit || isClientHit) {
            lHandMovement.AddModifier(this.modifier);
            rHandMovement.AddModifier(this.modifier);
            // The hit position is captured so the delayed callbacks spawn their effects where the
            // orb was struck.
            Vector3 worldPosition = this.transform.position;
            Sequence s = DOTween.Sequence();
            s.SetDelay(0.5f).OnComplete(delegate ()
            {
                GameObject trail_orb_particle = GameObject.Instantiate(SupportOrbTravelParticlePrefab);
                trail_orb_particle.transform.position = worldPosition;
                trail_orb_particle.transform.LookAt(OVRHandData.GetRightHand().transform);
            });
            Sequence trail = DOTween.Sequence();
            trail.SetDelay(0.2f).OnComplete(delegate ()
            {
                travelTrail = GameObject.Instantiate(SupportOrbTravelTrailPrefab);
                travelTrail.transform.position = worldPosition;
                // The trail travels for 0.3 s, then 0.4 s later the hand is told; counting the 0.2
                // s delay, that is 0.9 s after the hit.
                DOTween.To(() => travelTime, x => travelTime = x, 1, 0.3f).OnComplete(delegate () {
                    Sequence refresh = DOTween.Sequence();
                    refresh.SetDelay(0.4f).OnComplete(delegate () {
                        this.rHandMovement.ModifierReachedHand(this.modifier);
                        Destroy(this.gameObject);
                    });
                });
                travelTrailTarget = rHandMovement.GetSupportDisplay().GetModTransform(this.modifier);
            });
        }

        // This runs for every ball hit, even when no modifier is granted. The orb becomes
        // invisible and untouchable, and the spawner stops counting it.
        Destroy(this.gameObject.GetComponent<SphereCollider>());
        this.transform.localScale = Vector3.zero;
        spawner.DecreaseCount(this.gameObject);
        GameObject.Instantiate(Resources.Load("Prefabs/SupportOrbTaken"), this.transform.position, Quaternion.identity);

        Debug.Log("Effect hit!");
    }

    void OnDestroy()
    {
        // The destruction is reported over the network only when a network manager is present.
        if (MyNetworkManager.GetInstance())
            MyNetworkManager.GetInstance().NetworkDestroy(this.gameObject);
    }

}
