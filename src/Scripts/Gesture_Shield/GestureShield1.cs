using UnityEngine;

/// <summary>
/// Holds the head anchor, shield effect and angle threshold that are set in the inspector.
/// </summary>
public class GestureShield1 : MonoBehaviour
{
    public GameObject CenterEyeAnchor;
    public GameObject ShieldEffect;
    public float MinAngle;

    private bool shieldActivated = false;
    private bool pressedBeforeInRange = false;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
