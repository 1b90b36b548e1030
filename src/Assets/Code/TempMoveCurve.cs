/*
 * Records this object's position about once per second into three per-axis animation curves and
 * draws the recorded path with a LineRenderer on the same object. Start must create the curves
 * before Update adds keys to them.
 */
using UnityEngine;

public class TempMoveCurve : MonoBehaviour
{
    private float timer;
    private float totalTime;

    private AnimationCurve animationCurveX, animationCurveY, animationCurveZ;

    void Start()
    {
        animationCurveX = new AnimationCurve();
        animationCurveY = new AnimationCurve();
        animationCurveZ = new AnimationCurve();
    }

    private Vector3 EvaluateAt(float t)
    {
        return new Vector3(animationCurveX.Evaluate(t), animationCurveY.Evaluate(t), animationCurveZ.Evaluate(t));
    }

    void Update()
    {
        totalTime += Time.deltaTime;
        timer += Time.deltaTime;
        // The timer resets to 0 rather than subtracting 1, so samples land slightly more than a
        // second apart.
        if (timer > 1f)
        {
            timer = 0f;

            animationCurveX.AddKey(totalTime, transform.position.x);
            animationCurveY.AddKey(totalTime, transform.position.y);
            animationCurveZ.AddKey(totalTime, transform.position.z);
            var lr = GetComponent<LineRenderer>();
            lr.positionCount += 1;
            // Each sample appends five points at 0.2-second steps back from the newest key,
            // interpolating between the last two keys; on the first sample only one key exists, so
            // all five points coincide.
            lr.SetPosition(lr.positionCount - 1, EvaluateAt(totalTime - 0.8f));
            lr.positionCount += 1;
            lr.SetPosition(lr.positionCount - 1, EvaluateAt(totalTime - 0.6f));
            lr.positionCount += 1;
            lr.SetPosition(lr.positionCount - 1, EvaluateAt(totalTime - 0.4f));
            lr.positionCount += 1;
            lr.SetPosition(lr.positionCount - 1, EvaluateAt(totalTime - 0.2f));
            lr.positionCount += 1;
            lr.SetPosition(lr.positionCount - 1, EvaluateAt(totalTime));
        }
    }
}
