/*
 * Flashes a wall and a text group, the first two children of this object, then hides everything
 * again. Start makes every child material transparent and deactivates the object; DoEffect
 * reactivates it and plays a freshly built sequence, relying on Wall and Text found in Start.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;
public class DamageFieldEffect : MonoBehaviour
{
    Transform Wall;
    Transform Text;
    Sequence EffectSeq;
    // Use this for initialization
    void Start()
    {
        Wall = transform.GetChild(0);
        Text = transform.GetChild(1);
        for (int i = 0; i < Wall.childCount; i++)
        {
            Material mat = Wall.GetChild(i).GetComponent<MeshRenderer>().material;
            mat.color = mat.color.CopyAndSetAlpha(0f);
        }
        for (int i = 0; i < Text.childCount; i++)
        {
            Material mat = Text.GetChild(i).GetComponent<MeshRenderer>().material;
            mat.color = mat.color.CopyAndSetAlpha(0f);
        }
        EffectSeq = DOTween.Sequence();
        gameObject.SetActive(false);
    }

    public void DoEffect()
    {
        gameObject.SetActive(true);
        // Killing the previous sequence lets a new hit restart the effect instead of layering a
        // second one.
        EffectSeq.Kill();
        EffectSeq = DOTween.Sequence();

        for (int i = 0; i < Wall.childCount; i++)
        {
            Material mat = Wall.GetChild(i).GetComponent<MeshRenderer>().material;
            // Target colours read mat.color when the sequence is built, so only alpha differs from
            // the current colour.
            EffectSeq.Insert(0f, mat.DOColor(mat.color.CopyAndSetAlpha(1f), 0.05f));
            EffectSeq.Insert(0f, mat.DOColor(mat.color.CopyAndSetAlpha(0.8f), 0.05f));
            EffectSeq.Insert(0f, mat.DOColor(mat.color.CopyAndSetAlpha(1f), 0.05f));
            EffectSeq.Insert(0.1f, mat.DOColor(mat.color.CopyAndSetAlpha(0f), 1.4f).SetEase(Ease.Linear));
        }
        for (int i = 0; i < Text.childCount; i++)
        {
            Material mat = Text.GetChild(i).GetComponent<MeshRenderer>().material;
            EffectSeq.Insert(0f, mat.DOColor(mat.color.CopyAndSetAlpha(1f), 0.05f));
            EffectSeq.Insert(0.1f, mat.DOColor(mat.color.CopyAndSetAlpha(0f), 1.2f).SetEase(Ease.Linear));
            EffectSeq.Insert(0f, mat.DOOffset(new Vector2(2f, 0f), 2f).SetRelative().SetEase(Ease.Linear));
        }
        // Wall height grows to scale 2 in 0.15 s, then shrinks to 0 by 1.55 s.
        EffectSeq.Insert(0f, Wall.DOScaleY(2f, 0.15f));
        EffectSeq.Insert(0.15f, Wall.DOScaleY(0f, 1.4f));
        float offset = 0.8f;
        // Text jitters in world Y through 0.9, 0.8, 0.85 and 0.78, settling at 0.8 by 0.25 s.
        EffectSeq.Insert(0f, Text.DOMoveY(0.9f, 0.05f));
        EffectSeq.Insert(0.05f, Text.DOMoveY(0.8f, 0.05f));
        EffectSeq.Insert(0.1f, Text.DOMoveY(0.85f, 0.05f));
        EffectSeq.Insert(0.15f, Text.DOMoveY(0.78f, 0.05f));
        EffectSeq.Insert(0.2f, Text.DOMoveY(offset, 0.05f));
        // The 2 s texture scroll is the longest tween, so the object deactivates about 2 s after
        // DoEffect.
        EffectSeq.OnComplete(() => {
            gameObject.SetActive(false);
        });

    }
    // Update is called once per frame
    void Update()
    {

    }
}
