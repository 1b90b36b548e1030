/*
 * Records the launch time on activation, then on each collision sets the spell's damage multiplier
 * from how long it has flown.
 */
using UnityEngine;

public class DistanceDamageModifier : BaseModifier
{
    public DistanceDamageModifier() : base()
    {
        type = ModType.DIST_DMG;
    }

    public override bool OnActivate(GameObject spell)
    {
        activationTime = Time.time;
        return true;
    }

    public override bool OnCollision(Collision collision, GameObject spell, bool previous)
    {
        // Gives the seconds since OnActivate. For example, 2 s of flight gives 2 × 2.5 = 5, and
        // anything under 0.4 s gives a multiplier below 1.
        float time = Time.time - activationTime;

        spell.GetComponent<BallBehaviour>().DamageMultiplier = time * damageBoost;
        return false;
    }

    public override BaseModifier Clone()
    {
        return new DistanceDamageModifier();
    }

    private float activationTime;
    private float damageBoost = 2.5f;
}
