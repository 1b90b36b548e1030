/*
 * A missile that does nothing until StartHoming launches it; it then flies at constant speed,
 * turning toward a fixed target point, and is destroyed on arrival or after lifeTime seconds.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class HomingMissile : MonoBehaviour
{
    public float speed = 8f;
    public float turnSpeed = 3f;
    public float lifeTime = 10f;

    Rigidbody rb;
    Vector3 target;
    bool homing;

    public void StartHoming(Vector3 launchDirection, Vector3 target)
    {
        rb = GetComponent<Rigidbody>();
        rb.useGravity = false;
        rb.velocity = launchDirection.normalized * speed;
        transform.rotation = Quaternion.LookRotation(rb.velocity);
        this.target = target;
        homing = true;

        Destroy(gameObject, lifeTime);
    }

    void Update()
    {
        if (!homing)
        {
            return;
        }

        Vector3 toTarget = target - transform.position;

        // Arrival means being within one physics step of travel, 8 × 0.02 = 0.16 units at the
        // defaults.
        if (toTarget.magnitude <= speed * Time.fixedDeltaTime)
        {
            Destroy(gameObject);
            return;
        }

        // RotateTowards turns the velocity by at most turnSpeed radians per second and, with a
        // zero magnitude delta, keeps its length.
        rb.velocity = Vector3.RotateTowards(rb.velocity, toTarget.normalized * speed, turnSpeed * Time.deltaTime, 0f);
        transform.rotation = Quaternion.LookRotation(rb.velocity);
    }
}
