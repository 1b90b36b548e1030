/*
 * A trigger zone that pushes objects tagged "Pushable Effect" or "Icewall" away from the side's
 * goal point, at z=-11.6 for Blue or 11.6 for Red. Objects move at PushForce units per second for
 * as long as they stay inside. On entry each one gets a PushEffect instance as a child. Neither
 * handler acts when a network manager exists and the object's network component is not the local
 * player's.
 */
using UnityEngine;

public class EffectPusher : MonoBehaviour
{
    public enum Sides { Blue, Red}

    public Sides Side = Sides.Blue;
    public GameObject PushEffect;
    float z;

    Vector3 goal_pos;
    public float PushForce = 10;

    void Start()
    {
        // Blue is enum value 0, so it takes the negative z.
        z = (int)Side == 0? -11.6f : 11.6f;

        goal_pos = new Vector3(0, 0, z);
    }

    void OnTriggerStay(Collider other)
    {
        
        if(other.gameObject.tag != "Pushable Effect" && other.gameObject.tag != "Icewall" )
        {
            return;
        }

        MyNetworkObject networkObj = other.GetComponent<MyNetworkObject>();
        // Network objects not owned locally are skipped. Without a manager instance, or without
        // the component, the object is always handled.
        if(MyNetworkManager.GetInstance() && networkObj && !networkObj.IsLocalPlayer())
        {
            return;
        }
        
        

        Vector3 pos = other.gameObject.transform.position;
        
        // The vector points from the goal to the object, so the object moves away from the goal.
        var dir = pos - goal_pos;


        // Frame-rate independent: with PushForce 10 and a deltaTime of 0.02, each frame moves the
        // object 0.2 units.
        pos += dir.normalized * PushForce * Time.deltaTime;

        other.gameObject.transform.position = pos;
    }

    void OnTriggerEnter(Collider other)
    {

        if(other.gameObject.tag != "Pushable Effect" && other.gameObject.tag != "Icewall" )
        {
            return;
        }

        MyNetworkObject networkObj = other.GetComponent<MyNetworkObject>();
        if(MyNetworkManager.GetInstance() && networkObj && !networkObj.IsLocalPlayer())
        {
            return;
        }

        
        // The effect is parented to the entering object so that it travels with it.
        var go = GameObject.Instantiate(PushEffect, other.transform);
        go.transform.localScale = new Vector3(1.75f, 1.75f, 1.75f);
        // The scale and the one-unit upward offset are in the parent's local space.
        go.transform.localPosition = new Vector3(0, 1, 0);
    } 
    
}
