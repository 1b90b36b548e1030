using UnityEngine;
using UnityEngine.UI;

public class SparkFlashEffect : MonoBehaviour
{
    public GameObject white; // Assign in inspector

    private GameObject left;
    private GameObject right;
    private GameObject center;

    private float timer;
    public float duration = 5; // Set this to be the same as the duration of the particle effect
    public float distance = 10; // Set this to be the same as the radius of the sphere collider on the effect
    public float angle = 45; // Set this to be the same as the maximum spread of the particle effect / the angle of the cone emitter on the particle effect

    void Start()
    {
        timer = duration;

        Transform centerEye = OVRHandData.centerEye;
        Vector3 direction = this.transform.position - centerEye.transform.position;
        float dot = Vector3.Dot(direction.normalized, centerEye.forward);

        // Blinds only if the flash lies within angle of the gaze and closer than distance. At 45°
        // the dot threshold is about 0.707.
        if (dot > Mathf.Cos(Mathf.PI / 180 * angle) && direction.magnitude < distance)
        {
            left = Instantiate(white, GameObject.Find("LeftEye Flashbang").transform);
            right = Instantiate(white, GameObject.Find("RightEye Flashbang").transform);
            center = Instantiate(white, GameObject.Find("CenterEye Flashbang").transform);

     
            Destroy(left, duration);
            Destroy(right, duration);
            Destroy(center, duration);

            
        }

        Destroy(gameObject, duration);
    }

    void Update()
    {
        Color color = Color.white;
        // Alpha fades linearly from 1 to 0. With a duration of 5, alpha is 0.6 after 2 s.
        color.a = timer / duration;
        timer -= Time.deltaTime;

        // The overlays exist only when the flash was seen, and destroyed objects compare false, so
        // the fade stops once they are gone.
        if (left && right && center )
        {
            left.GetComponent<Image>().color = color;
            right.GetComponent<Image>().color = color;
            center.GetComponent<Image>().color = color;


        }

        
    }
}
