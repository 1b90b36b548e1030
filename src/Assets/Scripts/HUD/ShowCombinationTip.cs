/*
 * Shows a floating tip naming the spell that merging two balls would produce, animated with
 * DOTween. FadeIn raises the object by a small offset, makes both child text meshes transparent,
 * then slides it back down while fading them in. FadeOut slides it up again, fades the texts out
 * and destroys the object when the sequence ends. FadeOut relies on the position, text meshes and
 * sequence that FadeIn stores, so FadeIn must run first. A static flag shared by all instances is
 * set by ResetCounter and cleared once enough merges have been made.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;

public class ShowCombinationTip : MonoBehaviour {
    private static int ShowCombinationCounter = 0;
    /// <summary>
    /// Shared by every instance: ResetCounter sets it true, and GetBallName(GameObject, GameObject)
    /// sets it false once the merge counts pass the limit there.
    /// </summary>
    private static bool NeedShow = false;
    public static void ResetCounter() {
        ShowCombinationCounter = 0;
        NeedShow = true;
    }
    public static bool NeedToShow() {
        return NeedShow;
    }

    Vector3 originalWorldPos;
    const float TweenHeightOffset = 0.2f;
    const float TweenTime = 0.1f;

    TextMesh smallTextMesh;
    TextMesh combinationTextMesh;
    Sequence fadingSeq;

    // Use this for initialization
    void Start() {

    }

    /// <summary>
    /// Values 1 to 6 have their own names; any other value, including 0, falls through to "Default
    /// Fire".
    /// </summary>
    public static string GetBallName(int ballIndex) {
        switch (ballIndex) {
            case 1:
                return "Fire Ball";

            case 2:
                return "Ice Glacier";

            case 3:
                return "Steam Cloud";

            case 4:
                return "Overload";

            case 5:
                return "Concentrated Plasma";

            case 6:
                return "Sanctuary";

            default:
                return "Default Fire";
        }
    }

    /// <summary>
    /// Both objects must carry a BallBehaviour. Besides naming the result, this reads the first six
    /// entries of the merge counts and clears NeedShow if their sum exceeds 10 or none of them is
    /// zero. For example, counts {2,0,3,4,1,1} sum to 11, so the flag is cleared even though one
    /// combination is unused.
    /// </summary>
    private string GetBallName(GameObject leftObj, GameObject rightObj) {
        SpellInfo leftInfo = leftObj.GetComponent<BallBehaviour>().info;
        SpellInfo rightInfo = rightObj.GetComponent<BallBehaviour>().info;

        int left = (int)leftInfo.type;
        int right = (int)rightInfo.type;
        // OR is symmetric, so swapping the two balls gives the same index.
        int sum = left | right;

        int[] mergeCount = BallMerge.GetMergeCount();
        int total = 0;
        bool everyCombinationExecuted = true;
        for (int i = 0; i < 6; ++i) {
            total += mergeCount[i];
            // Once any count is zero the flag stays false for the rest of the loop.
            everyCombinationExecuted = mergeCount[i] > 0 ? everyCombinationExecuted : false;
        }

        if (total > 10 || everyCombinationExecuted) {
            NeedShow = false;
        }

        return GetBallName(sum);
    }

    public void FadeIn(GameObject currentBall, GameObject targetBall) {
        // create a starting position for the tween
        originalWorldPos = transform.position;
        // The tip starts 0.2 units above where it was placed, so the DOMove below slides it down
        // onto its original spot.
        transform.position = originalWorldPos + new Vector3(0f, TweenHeightOffset, 0f);

        // create the fading animation
        fadingSeq = DOTween.Sequence();
        // Children 0 and 1 must hold TextMesh components. Their alpha is zeroed so the fade starts
        // from invisible.
        smallTextMesh = transform.GetChild(0).GetComponent<TextMesh>();
		smallTextMesh.color = smallTextMesh.color.CopyAndSetAlpha(0f);
        combinationTextMesh = transform.GetChild(1).GetComponent<TextMesh>();
		combinationTextMesh.color = combinationTextMesh.color.CopyAndSetAlpha(0f);

        combinationTextMesh.text = GetBallName(currentBall, targetBall);

        // fade in animation
        transform.DOKill();
        // Killing earlier tweens stops a repeated FadeIn from fighting an unfinished move or fade.
        fadingSeq.Kill();
        transform.DOMove(originalWorldPos, TweenTime);
        fadingSeq = DOTween.Sequence();
        // Both fades are inserted at time 0, so they run in parallel with the move for 0.1 s.
        fadingSeq.Insert(0f, DOTween.ToAlpha(() => smallTextMesh.color,
                                             x => smallTextMesh.color = x, 1f, TweenTime));
        fadingSeq.Insert(0f, DOTween.ToAlpha(() => combinationTextMesh.color,
                                             x => combinationTextMesh.color = x, 1f, TweenTime));
    }

    public void FadeOut() {
        transform.DOKill();
        fadingSeq.Kill();
        // Only Y is tweened, back up to the raised height FadeIn started from.
        transform.DOMoveY(originalWorldPos.y + TweenHeightOffset, TweenTime);
        fadingSeq = DOTween.Sequence();
        fadingSeq.Insert(0f, DOTween.ToAlpha(() => smallTextMesh.color,
                                             x => smallTextMesh.color = x, 0f, TweenTime));
        // Insert returns the sequence, so OnComplete fires once both fades have reached zero,
        // after 0.1 s.
        fadingSeq.Insert(0f, DOTween.ToAlpha(() => combinationTextMesh.color,
                                                x => combinationTextMesh.color = x, 0f, TweenTime))
                 .OnComplete(() => {
                     Destroy(gameObject);
                 });

    }

    // Update is called once per frame
    void Update() {
    }
}
