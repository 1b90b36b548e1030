/*
 * Makes a grabbable object glide toward the grabbing hand while it is held, then glide back to its
 * starting pose on release. Grab callbacks only set direction flags; Update does the per-frame
 * easing and snaps to the goal once it is close enough.
 */
using UnityEngine;

public class SampleUIV1 : OVRGrabbable
{
    private Vector3 StartPos;
    private Quaternion StartQuat;

    private bool IsGoingBack;
    private bool IsGoingToHand;

    private void Awake()
    {

    }

    public override void GrabBegin(OVRGrabber hand, Collider grabPoint)
    {
        m_grabbedBy = hand;
        m_grabbedCollider = grabPoint;
        // Kinematic, so physics doesn't fight the manual position updates.
        gameObject.GetComponent<Rigidbody>().isKinematic = true;

        IsGoingBack = false;
        IsGoingToHand = true;
    }

    public override void GrabEnd(Vector3 linearVelocity, Vector3 angularVelocity)
    {
        IsGoingBack = true;
        IsGoingToHand = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (IsGoingBack)
        {
            // Moves 10% of the remaining gap per frame. The snap below fires once the squared
            // distance drops under 1e-5, which is about 3 mm.
            transform.position = Vector3.Lerp(transform.position, StartPos, 0.1f);
            transform.rotation = Quaternion.Slerp(transform.rotation, StartQuat, 0.1f);
            if ((transform.position - StartPos).sqrMagnitude < 0.00001f)
            {
                transform.position = StartPos;
                transform.rotation = StartQuat;
                IsGoingBack = false;
            }
        }

        if (IsGoingToHand)
        {
            // Read every frame, so the object keeps chasing a moving hand; only position follows
            // the hand, not rotation.
            Vector3 handPos = m_grabbedBy.transform.position;
            transform.position = Vector3.Lerp(transform.position, handPos, 0.1f);
            if ((transform.position - handPos).sqrMagnitude < 0.00001f)
            {
                transform.position = handPos;
                IsGoingToHand = false;
            }
        }
    }

    protected virtual void Start()
    {
        // The return pose is captured at Start, so moves made before the first grab become the
        // home pose.
        StartPos = new Vector3(this.transform.position.x, this.transform.position.y, this.transform.position.z);
        StartQuat = this.transform.rotation;

        IsGoingBack = false;
    }

    private void OnDestroy()
    {

    }
}
