/*
 * Area effect that, for Duration seconds, pulls rigidbodies on the red or blue orb layers inside
 * its trigger horizontally toward its centre. When the time runs out, it stops its particle
 * systems and removes this component. Layer indices are looked up by name in Awake and kept in
 * static fields shared by every instance.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class OverloadEffect : MonoBehaviour
{
    public float PullForce = 1.5f;
    public float Duration = 10;

    private void Awake()
    {
        // The static fields are overwritten by each instance's Awake with the same looked-up
        // values.
        red = LayerMask.NameToLayer("Red Orbs");
        blue = LayerMask.NameToLayer("Blue Orbs");
    }

    // Start is called before the first frame update
    void Start()
    {
        SFXManager.PlaySurroundingSFX(gameObject, SFXManager.CombineEffect.LIGHTNINGx2);
        SFXManager.PlayHitEffect(gameObject, SFXManager.HitEffect.OVERLOAD);

    }

    // Update is called once per frame
    void Update()
    {
        if (Duration > 0)
        {
            // Counts down first; for example, Duration 10 at 60 fps takes about 600 frames before
            // anything stops.
            Duration -= Time.deltaTime;
            return;
        }
        GetComponent<ParticleSystem>().Stop();
        transform.Find("Base").GetComponent<ParticleSystem>().Stop();
        transform.Find("Smoke").GetComponent<ParticleSystem>().Stop();

        // Destroys only this component, so the GameObject remains; the pull in OnTriggerStay ends
        // with it.
        Destroy(this);
    }

    private void OnTriggerStay(Collider other)
    {
        Vector3 flatPos = transform.position;
        // Copies the target's height into the centre point so the pull has no vertical part.
        flatPos.y = other.transform.position.y;
        Vector3 force = flatPos - other.transform.position;
        Rigidbody rb = other.GetComponent<Rigidbody>();
        int layer = other.gameObject.layer;
        MyNetworkObject mno = other.GetComponent<MyNetworkObject>();

        // Colliders without a Rigidbody, or on any layer other than the two orb layers, are
        // ignored.
        if (rb)
        {
            if (layer == red)
            {
                // Offline, every orb is pulled. Online, only orbs whose MyNetworkObject belongs to
                // the local player are pulled; orbs without one are skipped.
                if (MyNetworkManager.GetInstance() == null || (mno != null && other.GetComponent<MyNetworkObject>().IsLocalPlayer()))
                    rb.AddForce(force.normalized * PullForce);
            }
            else if (layer == blue)
            {
                if (MyNetworkManager.GetInstance() == null || (mno != null && other.GetComponent<MyNetworkObject>().IsLocalPlayer()))
                    rb.AddForce(force.normalized * PullForce);
            }
        }
    }

    static int red, blue;
}
