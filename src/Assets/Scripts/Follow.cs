/*
 * Each frame, eases this object's height toward the target's height plus OffsetYBy, keeping its
 * own x and z.
 */
using UnityEngine;

public class Follow : MonoBehaviour
{
    public GameObject follow;
    public float Lerp_Dur = 0.4f;
    public float OffsetYBy;
    private Vector3 vel;
    
    void Update()
    {
        Vector3 followPos = follow.transform.position;
        followPos.x = transform.position.x;
        followPos.z = transform.position.z;
        followPos.y +=  OffsetYBy;
        // Any time scale other than 1 takes a fixed 10% step per frame instead of the time-based
        // SmoothDamp.
        if(Time.timeScale == 1)
        {
            transform.position = Vector3.SmoothDamp(transform.position, followPos, ref vel, Lerp_Dur);
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, followPos, 0.1f);
        }
    }
 
}
