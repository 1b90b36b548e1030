/*
 * On activation, gives the spell one impulse of strength 10 along its current direction of travel.
 * Collisions are ignored.
 */
using UnityEngine;

public class ImpulseModifier : BaseModifier
{
    public ImpulseModifier() : base()
    {
        type = ModType.IMPULSE;
    }

    public override bool OnActivate(GameObject spell)
    {
        Rigidbody r = spell.GetComponent<Rigidbody>();
        // Normalizing keeps the boost the same size at any speed; a body at rest normalizes to
        // zero and gets no push.
        Vector3 vel = r.velocity.normalized;
        r.AddForce(vel * impuleBoost, ForceMode.Impulse);

        return true;
    }

    public override bool OnCollision(Collision collision, GameObject spell, bool previous)
    {
        return false;
    }

    public override BaseModifier Clone()
    {
        return new ImpulseModifier();
    }

    private float impuleBoost = 10;
}
