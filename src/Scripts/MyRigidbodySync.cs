using UnityEngine;

[RequireComponent(typeof(MyNetworkObject))]
[RequireComponent(typeof(Rigidbody))]
public class MyRigidbodySync : MonoBehaviour
{
    [Range(1, 29)] public int Interval = 5;     // Sync x times per second.
    public bool UpdateRotation;                 // Do we update rotation?
    /// <summary>
    /// Starts high so the first non-kinematic frame sends an update at once.
    /// </summary>
    private float timer = 999;
    private float dur;

    // Use this for initialization
    void Start()
    {
        // An Interval of 5 gives one send every 0.2 s.
        dur = 1.0f / Interval;
        // If no network manager, destroy self.
        if (MyNetworkManager.GetInstance() == null)
        {
            DestroyImmediate(this);
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Kinematic bodies send nothing, and the timer stays paused meanwhile.
        if (GetComponent<Rigidbody>().isKinematic)
        {
            return;
        }

        timer += Time.deltaTime;

        if (timer >= dur)
        {
            MyNetworkManager.GetInstance().NetworkRigidbodyUpdate(this.gameObject, UpdateRotation);
            timer = 0.0f;
        }
    }
}
