/*
 * Turns the object each frame, LerpSpeed of the way, until its forward points away from the
 * player's eye.
 */
using UnityEngine;

public class TutLookAtPlayer : MonoBehaviour
{
    public float LerpSpeed = 0.01f;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 directionVecFromPlayerToMe = transform.position - OVRHandData.centerEye.transform.position;
        directionVecFromPlayerToMe = transform.position + directionVecFromPlayerToMe.normalized;

        Vector3 currentForward = transform.position + transform.forward;
        Vector3 desiredForward = Vector3.Lerp(currentForward, directionVecFromPlayerToMe, LerpSpeed);
        // Setting y to the object's own height keeps the turn level, about the vertical axis.
        desiredForward.y = transform.position.y;

        transform.LookAt(desiredForward, Vector3.up);
    }
}
