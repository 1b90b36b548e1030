/*
 * When a grabbed rigidbody is released, this decides whether it flies straight or drops under
 * gravity, based on where the releasing hand sits relative to the headset's center eye.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class MultiThrow : OVRGrabbable
{
    Transform ctrEye;
    Rigidbody rb;

    [Tooltip("Threshold for lobbing")]
    public float Threshold = .7f;
    // Start is called before the first frame update
    void Start()
    {
        base.Start();
        ctrEye = OVRHandData.centerEye;
        rb = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    public override void GrabEnd(Vector3 linearVelocity, Vector3 angularVelocity)
    {
        // Taken before base.GrabEnd so the releasing hand's transform is read while the grab is
        // still recorded.
        Transform grabbedBy = this.grabbedBy.transform;
        base.GrabEnd(linearVelocity, angularVelocity);

        // Decide whether the object should be thrown normally or lobbed
        Vector3 rayDir = grabbedBy.position - ctrEye.position;
        // Negative when the hand lies below the plane of the eye's up axis.
        float dot = Vector3.Dot(ctrEye.up, rayDir);

        bool isBulletOrBall = (GetComponent<BallBehaviour>() != null) ? true : false;
        base.GrabEnd(linearVelocity, angularVelocity);
        if (dot < 0)
        {
            float height = ctrEye.position.y - grabbedBy.position.y;
            Debug.Log(height);
            // With the default of 0.7, an eye at 1.6 and a hand at 1.2 give 0.4, which is a lob; a
            // hand at 0.7 gives 0.9, which is a straight throw without gravity.
            if (height <= Threshold)
            {
                // Lobbed
                if (isBulletOrBall)
                {
                    GetComponent<BallBehaviour>().Shoot(linearVelocity, 10, true);
                }
                else
                {

                    rb.useGravity = true;
                }
            }
            else
            {
                //Thrown
                if (isBulletOrBall)
                {
                    GetComponent<BallBehaviour>().Shoot(linearVelocity, 10, false);
                }
                else
                {

                    rb.useGravity = false;
                }
            }
        }
        else
        {
            //Thrown
            if (isBulletOrBall)
            {
                // Hands level with or above the eye take the same path as a lob.
                GetComponent<BallBehaviour>().Shoot(linearVelocity, 10, true);
            }
            else
            {
                rb.useGravity = true;
            }
        }
    }
}
