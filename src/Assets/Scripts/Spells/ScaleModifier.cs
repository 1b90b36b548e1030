/*
 * On activation, shrinks a spell to a random 20–50% of its current size with an elastic
 * half-second tween. The fraction is picked once, when the modifier is constructed. Collisions are
 * ignored.
 */
using UnityEngine;
using DG.Tweening;

public class ScaleModifier : BaseModifier
{
    public ScaleModifier() : base()
    {
        type = ModType.SCALE;
        _targetScale = Random.Range(0.2f, 0.5f);
    }

    public override bool OnActivate(GameObject spell)
    {
        Vector3 scale = spell.transform.localScale * _targetScale;
        // Kills running tweens on the transform first so an earlier scale tween cannot run
        // alongside this one.
        spell.transform.DOKill();
        spell.transform.DOScale(scale, 0.5f).SetEase(Ease.InOutElastic);

        return true;
    }

    public override bool OnCollision(Collision collision, GameObject spell, bool previous)
    {
        return false;
    }

    public override BaseModifier Clone()
    {
        return new ScaleModifier();
    }

    private float _targetScale = 1.0f;
}
