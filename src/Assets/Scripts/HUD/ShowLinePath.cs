/*
 * Draws a smoothed line through PositionList, then fades it away. Each point is keyed into three
 * AnimationCurves at a time equal to its index. The curves are sampled five times per point into a
 * LineRenderer. The line material then fades in, holds, fades out, and the object destroys itself.
 * PositionList must be filled before Start runs.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;

public class ShowLinePath : MonoBehaviour {
    public List<Vector3> PositionList;

    AnimationCurve animationCurveX;
    AnimationCurve animationCurveY;
    AnimationCurve animationCurveZ;
    LineRenderer lineRenderer;

    const int numOfControlPtsPerPair = 5;

    // Use this for initialization
    void Start() {
        animationCurveX = new AnimationCurve();
        animationCurveY = new AnimationCurve();
        animationCurveZ = new AnimationCurve();

        lineRenderer = GetComponent<LineRenderer>();
        // There are five rendered vertices per listed point, so 3 points give 15 positions.
        lineRenderer.positionCount = PositionList.Count * numOfControlPtsPerPair;

        for (int i = 0; i < PositionList.Count; ++i) {
            AddPoint(i, PositionList[i]);
        }

        for (int i = 0; i < PositionList.Count; ++i) {
            for (int j = 0; j < numOfControlPtsPerPair; ++j) {
                // The sample times are i, i+0.2, …, i+0.8. With 3 points the times run 0, 0.2, …
                // 2.8, so the last four samples lie past the final key at 2.
                lineRenderer.SetPosition(i * numOfControlPtsPerPair + j, EvaluateAt(i + j * 0.2f));
            }
        }

        // fade in, then fade out and destroy
        Material mat = lineRenderer.material;
        mat.color = Color.white.CopyAndSetAlpha(0f);
        // The fade-in takes 0.1 s; after a 0.3 s delay a 0.5 s fade-out runs, and the object is
        // destroyed about 0.9 s after Start.
        mat.DOColor(Color.white, 0.1f).OnComplete(() => {
            mat.DOColor(Color.white.CopyAndSetAlpha(0f), 0.5f)
               .SetDelay(0.3f)
               .OnComplete(() => {
                   Destroy(gameObject);
               });
        });
    }

    private Vector3 EvaluateAt(float t) {
        return new Vector3(animationCurveX.Evaluate(t), animationCurveY.Evaluate(t), animationCurveZ.Evaluate(t));
    }

    /// <summary>
    /// Time is the point's index, so consecutive points sit one unit apart on every curve.
    /// </summary>
    private void AddPoint(float time, Vector3 position) {
        animationCurveX.AddKey(time, position.x);
        animationCurveY.AddKey(time, position.y);
        animationCurveZ.AddKey(time, position.z);
    }

    // Update is called once per frame
    void Update() {
    }
}
