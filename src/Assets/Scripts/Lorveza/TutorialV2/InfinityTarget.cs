/*
 * Animates a spinning two-part target that bursts apart when something enters its trigger and can
 * be brought back for another round. Start builds endless spin tweens for the target and its first
 * child, then hides the object. OnTriggerEnter detaches the child, pops and fades both parts, and
 * sets IsHit once the outer fade ends. ResetTarget reattaches the child and grows the target back
 * in.
 */
using DG.Tweening;
using ExtensionMethods;
using UnityEngine;

public class InfinityTarget : MonoBehaviour
{
    Transform ChildTarget;
    Sequence ChildSequence;
    public bool IsHit { get; set; }

    /// <summary>
    /// Read only on a hit, where it stretches the detached child's spin: 8 * (ScaleTo/2) gives 8
    /// seconds at 2 and 16 seconds at 4.
    /// </summary>
    float ScaleTo = 2;//inital scaling used by the target when bigger

    void Start()
    {
        IsHit = false;

        ChildTarget = transform.GetChild(0);

        Sequence mySequence = DOTween.Sequence();
        mySequence.Append(transform.DOLocalRotate(new Vector3(0, 0, 360), 8, RotateMode.Fast).SetRelative(true).SetEase(Ease.Linear));
        mySequence.SetLoops(-1);

        ChildSequence = DOTween.Sequence();
        ChildSequence.Append(ChildTarget.transform.DOLocalRotate(new Vector3(0, 0, -720), 8, RotateMode.Fast).SetRelative(true).SetEase(Ease.Linear));
        ChildSequence.SetLoops(-1);

        // Deactivating comes last so the spin tweens are built first; the target then stays hidden
        // until something reactivates it.
        gameObject.SetActive(false);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.R))
        {
            // Pressing R plays the same hit sequence without a collider, which works because other
            // is never read.
            OnTriggerEnter(null);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Reading the world rotation before unparenting and writing it back keeps the child's
        // facing unchanged, so it stops following the parent's spin and its scale-up to 5.
        Quaternion ChildQuatValue = ChildTarget.transform.rotation;
        ChildTarget.parent = null;
        ChildTarget.transform.rotation = ChildQuatValue;

        ChildSequence.Kill();
        ChildSequence = DOTween.Sequence();
        ChildSequence.Append(ChildTarget.transform.DOLocalRotate(new Vector3(0, 0, -720), 8 * (ScaleTo/2), RotateMode.Fast).SetRelative(true).SetEase(Ease.Linear));
        ChildSequence.SetLoops(-1);

        ChildTarget.transform.DOScale(1.15f, 0.15f).SetEase(Ease.InSine).OnComplete(() =>
        {
            ChildTarget.GetComponent<MeshRenderer>().material.DOColor(MyExtensions.CopyAndSetAlpha(Color.white, 0), 0.2f);
        });

        // The 0.2 s delay lets the child's 0.15 s pop finish before the outer part grows and
        // fades, so IsHit turns true about 0.6 s after the hit.
        transform.DOScale(5, 0.4f).SetDelay(0.2f)
            .SetEase(Ease.InOutSine);

        transform.GetComponent<MeshRenderer>().material.DOColor(MyExtensions.CopyAndSetAlpha(Color.white, 0), 0.4f).SetDelay(0.2f)
            .OnComplete(() =>
            {
                IsHit = true;
            });
    }

    public void ResetTarget(float scaleTo=2)
    {
        IsHit = false;
        ScaleTo = scaleTo;

        // Reattaching comes first so the scale, colour and spin below apply to the child inside
        // the target again.
        ChildTarget.parent = transform;
        ChildTarget.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
        ChildTarget.GetComponent<MeshRenderer>().material.color = Color.white;

        ChildSequence.Kill();
        ChildSequence = DOTween.Sequence();
        ChildSequence.Append(ChildTarget.transform.DOLocalRotate(new Vector3(0, 0, -720), 8, RotateMode.Fast).SetRelative(true).SetEase(Ease.Linear));
        ChildSequence.SetLoops(-1);

        float dur = 1.5f;

        // Growing from zero to scaleTo over 1.5 s while rising from y 0 to 2.9 over 1 s brings the
        // target in from below.
        transform.localScale = Vector3.zero;
        transform.DOScale(scaleTo, dur).SetEase(Ease.InOutSine);
        transform.GetComponent<MeshRenderer>().material.color = Color.white;
        transform.position = transform.position.ChangeY(0);
        transform.DOMoveY(2.9f, 1f);
    }
}
