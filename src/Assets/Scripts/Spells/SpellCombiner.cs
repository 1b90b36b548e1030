/*
 * Child trigger on a spell that merges it with another spell of the same type on the same layer.
 * Start and each Update put this object on the parent's layer name plus " Special", and a
 * non-local networked copy destroys itself. When two matching combiners meet, both parent spells
 * are destroyed and both are flagged. For OVERLOAD, a big overload ball and its effect spawn
 * halfway between them; the ball gets the pair's averaged velocity, this spell's layer and this
 * spell's owner.
 */
using UnityEngine;

public class SpellCombiner : MonoBehaviour
{
    public SpellInfo info;
    public GameObject BigOverload;
    public GameObject BigOverloadEffect;

    private bool isCombined;

    // Start is called before the first frame update
    void Start()
    {
        // For example, a parent on "Red Orbs" needs a layer named "Red Orbs Special"; NameToLayer
        // returns -1 when no layer has that name.
        gameObject.layer = LayerMask.NameToLayer(LayerMask.LayerToName(transform.parent.gameObject.layer) + " Special");
        MyNetworkObject mno = transform.parent.GetComponent<MyNetworkObject>();
        if (mno != null && !mno.IsLocalPlayer())
        {
            Destroy(this.gameObject);
        }
    }

    void Update()
    {
        // Repeated every frame so the combiner follows any later change to the parent's layer.
        gameObject.layer = LayerMask.NameToLayer(LayerMask.LayerToName(transform.parent.gameObject.layer) + " Special");
    }

    private void OnTriggerEnter(Collider other)
    {
        MyNetworkObject mno = transform.parent.GetComponent<MyNetworkObject>();
        // Online, only the local player's copy combines; a parent without a MyNetworkObject passes
        // through.
        if (MyNetworkManager.GetInstance() != null && mno != null && !mno.IsLocalPlayer())
        {
            return;
        }

        SpellCombiner otherCombiner = other.GetComponent<SpellCombiner>();
        // The flags are checked and then set on both sides, so when both triggers fire for the
        // same contact, the second call does nothing.
        if (otherCombiner && (otherCombiner.info.type == info.type && gameObject.layer == other.gameObject.layer) && !isCombined && !otherCombiner.isCombined)
        {
            // Destroy is deferred to the end of the frame, so the parents' transforms and
            // rigidbodies can still be read below.
            Destroy(transform.parent.gameObject);
            Destroy(other.transform.parent.gameObject);
            isCombined = true;
            otherCombiner.isCombined = true;

            // Only OVERLOAD produces a result; other matching types are destroyed with nothing
            // spawned.
            switch (info.type)
            {
                case SpellInfo.SpellType.OVERLOAD:
                    {
                        Vector3 pos = (this.transform.position + other.transform.position) / 2.0f;
                        GameObject bigOverload = Instantiate(BigOverload, pos, Quaternion.identity);
                        Instantiate(BigOverloadEffect, pos, Quaternion.identity);
                        // Divides each velocity by Velocity_Boost before averaging. For example, x
                        // velocities 10 and 6 with a boost of 2 give (5 + 3) / 2 = 4.
                        Vector3 vel = (this.transform.parent.GetComponent<Rigidbody>().velocity / BallBehaviour.Velocity_Boost + other.transform.parent.gameObject.GetComponent<Rigidbody>().velocity / BallBehaviour.Velocity_Boost) / 2.0f;
                        bigOverload.GetComponent<BallBehaviour>().Throw(vel, this.transform.parent.gameObject.layer, true, false);
                        bigOverload.GetComponent<BallBehaviour>().OwnerTag = this.transform.parent.GetComponent<BallBehaviour>().OwnerTag;
                    } break;
            }
        }
    }
}
