using UnityEngine;

public class Billboard : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Turns the forward axis toward the main camera every frame. This needs a camera tagged
        // MainCamera.
        transform.LookAt(Camera.main.transform);
    }
}
