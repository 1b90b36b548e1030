/*
 * Plays the smoke's sounds and hit effect. When the smoke lands inside the box |x| ≤ 5.5, |z| ≤
 * 5.5, y < 6.25, it registers with the AI's `smokeFields` list, and it removes itself again when
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmokeScreenEffect : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        SFXManager.PlaySurroundingSFX(gameObject, SFXManager.CombineEffect.FIRE_ICE);
        SFXManager.PlayHitEffect(gameObject, SFXManager.HitEffect.EXPLOSIVE_BALL);

        // Nothing is registered without an AI instance. For example, smoke at (3, 2, -6) stays out
        // because |z| is 6.
        if (SimpleAI.instance != null)
        {
            if (Mathf.Abs(transform.position.x) <= 5.5f)
            {
                if (Mathf.Abs(transform.position.z) <= 5.5f)
                {
                    if (transform.position.y < 6.25f)
                    {
                        SimpleAI.instance.smokeFields.Add(gameObject);
                    }
                }
            }
        }
    }

    void OnDestroy()
    {
        // The Contains check covers smoke outside the box, which was never added.
        if (SimpleAI.instance != null && SimpleAI.instance.smokeFields.Contains(gameObject))
        {
            SimpleAI.instance.smokeFields.Remove(gameObject);
        }
    }
}
