using UnityEngine;

public class DistanceDamageModifier : BaseModifier
{
    public DistanceDamageModifier() : base()
    {
        type = ModType.DIST_DMG;
    }

    public override bool OnActivate(GameObject spell)
    {
        timeNow = Time.time;
        return true;
    }

    public override bool OnCollision(Collision collision, GameObject spell, bool previous)
    {
        float time = Time.time - timeNow;

        spell.GetComponent<BallBehaviour>().DamageMultiplier = time * damageBoost;
        return false;
    }

    public override BaseModifier Clone()
    {
        return new DistanceDamageModifier();
    }

    private float timeNow;
    private float damageBoost = 2.5f;
}
