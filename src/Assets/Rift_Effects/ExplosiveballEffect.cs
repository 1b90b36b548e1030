/*
 * On spawn, sets each SpellsOrb within Radius moving straight away from the centre at PushForce,
 * replacing its velocity. It then removes itself after four seconds.
 */
using UnityEngine;

public class ExplosiveballEffect : MonoBehaviour
{
    public float PushForce = 7f;
    public float Radius = 3f;

    // Start is called before the first frame update
    void Start()
    {
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, Radius);
        foreach (Collider col in hitColliders)
        {
            if (col.gameObject.tag == "SpellsOrb")
            {
                Vector3 dir = ((col.transform.position - transform.position).normalized) * PushForce;
                col.GetComponent<Rigidbody>().velocity = dir;
            }
        }
        Destroy(gameObject, 4f);
    }
}
