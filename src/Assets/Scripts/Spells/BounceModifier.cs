/*
 * Bounce modifier. OnCollision returns true for the first collision only, because `_numBounces`
 * starts at 1 and counts down.
 */
using UnityEngine;

public class BounceModifier : BaseModifier
{
    public BounceModifier() : base()
    {
        type = ModType.BOUNCE;
    }

    public override bool OnActivate(GameObject go)
    {
        return true;
    }

    public override bool OnCollision(Collision collision, GameObject spell, bool previous)
    {
        // The post-decrement compares the old value, so the calls return true, then false, and
        // false from then on.
        return _numBounces-- > 0;
    }

    public override BaseModifier Clone()
    {
        return new BounceModifier();
    }

    private int _numBounces = 1;
}
