/*
 * On spawn, gives every plasma ball within Radius an impulse of 2 pointing away from a spot one
 * unit below the centre, which tilts the push upward. With a network manager present, only the
 * owning client applies the push.
 */
using UnityEngine;

public class GrenadePush : MonoBehaviour
{
    public float Radius = 4f;

    // Start is called before the first frame update
    void Start()
    {
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, Radius);
        foreach (Collider col in hitColliders)
        {
            BallBehaviour bb = col.GetComponent<BallBehaviour>();
            if (bb && bb.info.type == SpellInfo.SpellType.PLASMA_BALL)
            {
                if (!MyNetworkManager.GetInstance() || col.GetComponent<MyNetworkObject>().IsLocalPlayer())
                    col.GetComponent<Rigidbody>().AddForce(((col.transform.position - (transform.position - new Vector3(0, 1f, 0))).normalized) * 2f, ForceMode.Impulse);
            }
        }
    }
}
