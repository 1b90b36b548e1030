using UnityEngine;

[RequireComponent(typeof(MyNetworkObject))]
public class MyTransformSync : MonoBehaviour
{
    public bool UpdateRotation;                         // Do we update rotation?
    public bool UpdateScale;                            // Do we update scale?
    public float Threshold = 0.05f;                     // Distance threshold to trigger update

    /// <summary>
    /// Zero start values make the first Update send, unless the object already sits within
    /// Threshold of the origin.
    /// </summary>
    private Vector3 last_pos = Vector3.zero;            // Position at last update
    private Vector3 last_scale = Vector3.zero;          // Scale at last update
    private Quaternion last_rot = Quaternion.identity;  // Rotation at last update

    // Use this for initialization
    void Start()
    {
        // If not using network, destroy self
        if (MyNetworkManager.GetInstance() == null)
        {
            DestroyImmediate(this);
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Distance from last update
        Vector3 pos_diff = transform.position - last_pos;
        Vector3 scale_diff = transform.localScale - last_scale;

        // If distance, rotation or scale changed, send an rpc to update syncs
        if ((pos_diff.magnitude > Threshold) || (UpdateRotation && last_rot != transform.rotation) || (UpdateScale && scale_diff.magnitude > Threshold))
        {
            MyNetworkManager.GetInstance().NetworkTransformUpdate(this.gameObject, UpdateRotation, UpdateScale);

            // The baseline only moves on a send, so slow drift builds up until it passes Threshold
            // instead of being lost.
            last_pos = transform.position;
            last_scale = transform.localScale;
            last_rot = transform.rotation;
        }
    }
}
