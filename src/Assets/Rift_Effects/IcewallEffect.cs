/*
 * Keeps an ice wall for Duration seconds and then breaks it; a hit from any ball except a plasma
 * ball breaks it at once. Breaking destroys the wall, spawns IcewallExplosion where it stood and
 * plays the break sound on that explosion.
 */
using UnityEngine;

public class IcewallEffect : MonoBehaviour
{
    public GameObject IcewallExplosion;

    public float Duration = 10;

    // Start is called before the first frame update
    void Start()
    {
        SFXManager.PlaySurroundingSFX(gameObject, SFXManager.CombineEffect.ICEx2, false);
    }

    // Update is called once per frame
    void Update()
    {
        if (Duration > 0)
        {
            Duration -= Time.deltaTime;
        }
        else
        {
            // Destroy is deferred to the end of the frame, so the position is still valid for the
            // explosion.
            Destroy(gameObject);
            GameObject obj = Instantiate(IcewallExplosion, transform.position, Quaternion.identity);
            SFXManager.PlayIceWallBreak(obj);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        BallBehaviour bb = collision.gameObject.GetComponent<BallBehaviour>();
        if (bb && bb.info.type != SpellInfo.SpellType.PLASMA_BALL)
        {
            Destroy(gameObject);
            GameObject obj = Instantiate(IcewallExplosion, transform.position, Quaternion.identity);
            SFXManager.PlayIceWallBreak(obj);
        }
    }
}
