/*
 * Spawns copies of the spell, fanned around its up axis, each moving at the original's speed. This
 * happens on activation and again on a collision when the previous modifier result was true.
 */
using UnityEngine;

public class MultishotModifier : BaseModifier
{
    public MultishotModifier() : base()
    {
        type = ModType.MULTISHOT;
    }

    public override bool OnActivate(GameObject spell)
    {
        Rigidbody rb = spell.GetComponent<Rigidbody>();
        for (int i = 0; i < _numDuplicates; i++)
        {
            GameObject go = GameObject.Instantiate(spell);

            Vector3 dir = rb.velocity.normalized;
            // The angle index skips zero so no copy flies along the original's path. With 2
            // duplicates, half is 1: i=0 gives 0-1+0 = -1 and i=1 gives 1-1+1 = 1, so the copies
            // fly at -15° and +15°.
            dir = Quaternion.AngleAxis(angle * (i - (_numDuplicates >> 1) + (i >= (_numDuplicates >> 1) ? 1 : 0)), spell.transform.up) * dir;
            dir.Normalize();
            // Moves each copy forward 1.1 times its x scale along its new direction, away from the
            // original's position.
            go.transform.position += dir * go.transform.localScale.x * 1.1f;
            go.GetComponent<Rigidbody>().velocity = dir * rb.velocity.magnitude;
            // Velocity is already set directly above; Shoot receives a zero vector and the
            // original's layer.
            go.GetComponent<BallBehaviour>().Shoot(new Vector3(), spell.layer);
        }
        return true;
    }

    public override bool OnCollision(Collision collision, GameObject spell, bool previous)
    {
        // If the earlier modifiers returned false, nothing is spawned and false is passed on.
        if (!previous)
            return false;

        Rigidbody rb = spell.GetComponent<Rigidbody>();
        for (int i = 0; i < _numDuplicates; i++)
        {
            GameObject go = GameObject.Instantiate(spell);

            Vector3 dir = rb.velocity.normalized;
            // Same fan as in OnActivate, but with a fixed 30° step instead of `angle`, so
            // collision copies spread at ±30°.
            dir = Quaternion.AngleAxis(30 * (i - (_numDuplicates >> 1) + (i >= (_numDuplicates >> 1) ? 1 : 0)), spell.transform.up) * dir;
            dir.Normalize();
            go.transform.position += dir * go.transform.localScale.x * 1.1f;
            go.GetComponent<Rigidbody>().velocity = dir * rb.velocity.magnitude;
            go.GetComponent<BallBehaviour>().Shoot(new Vector3(), spell.layer);
        }
        return previous;
    }

    public override BaseModifier Clone()
    {
        return new MultishotModifier();
    }

    private float angle = 15;
    private int _numDuplicates = 2;
}
