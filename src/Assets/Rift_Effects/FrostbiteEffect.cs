/*
 * Creates a slowing zone that lasts ten seconds. Orbs tagged SpellsOrb are slowed on entering and
 * on every step they stay inside, and unslowed when they leave.
 */
using UnityEngine;

public class FrostbiteEffect : MonoBehaviour
{
    public static float slow = 0.5f;

    // Start is called before the first frame update
    void Start()
    {
        Destroy(gameObject, 10f);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "SpellsOrb")
        {
            other.GetComponent<BallBehaviour>().Slow();
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.tag == "SpellsOrb")
        {
            other.GetComponent<BallBehaviour>().Slow();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "SpellsOrb")
        {
            other.GetComponent<BallBehaviour>().Unslow();
        }
    }
}
