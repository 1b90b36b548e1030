/*
 * Bundles three Unity AnimationCurves, one per axis, so a Vector3 can be keyed at a time and read
 * back by sampling all three curves at that same time.
 */
using UnityEngine;

class AnimationCurve3D
{
    AnimationCurve XCurve;
    AnimationCurve YCurve;
    AnimationCurve ZCurve;

    public AnimationCurve3D()
    {
        XCurve = new AnimationCurve();
        YCurve = new AnimationCurve();
        ZCurve = new AnimationCurve();
    }

    public void AddKey(float time, Vector3 position)
    {
        XCurve.AddKey(time, position.x);
        YCurve.AddKey(time, position.y);
        ZCurve.AddKey(time, position.z);
    }

    public Vector3 EvaulateAt(float time)
    {
        return new Vector3(XCurve.Evaluate(time), YCurve.Evaluate(time), ZCurve.Evaluate(time));
    }
}
