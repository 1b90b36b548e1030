using UnityEngine;

/// <summary>
/// Syncs an object's lifetime over the network. Spawn and destroy messages are on by default; call
/// the Deactivate methods before Start or destruction to suppress them.
/// </summary>
public class MyNetworkObject : MonoBehaviour
{
    MyNetworkManager nm; // Reference to network manager

    public bool ServerAuthority;                // Is this object owned by server?
    public void DeactivateSpawn() { SendNetworkSpawn = false; } // I don't want this object to send spawn messages to other users
    public void DeactivateDestroy() { NetworkDestroy = false; } // I don't want this object to send destroy messages to other users
    public void RemoveLocalPlayer() { isLocalPlayer = false; }
    public bool IsLocalPlayer() {return isLocalPlayer; }

    private bool SendNetworkSpawn = true;
    private bool NetworkDestroy = true;
    private bool isLocalPlayer = true;

    // Use this for initialization
    void Start()
    {
        // If no network manager, we can't do anything.
        if (MyNetworkManager.GetInstance() == null)
        {
            // Without a manager the sync components are removed along with this one, so nothing
            // tries to sync.
            MyTransformSync MTS = GetComponent<MyTransformSync>();
            MyRigidbodySync MRS = GetComponent<MyRigidbodySync>();
            if (MTS)
                Destroy(MTS);
            if (MRS)
                Destroy(MRS);
            Destroy(this);
            return;
        }
        
        nm = MyNetworkManager.GetInstance();

        if (SendNetworkSpawn)
        {
            // Let everyone know this object has been created
            nm.NetworkSpawn(gameObject);
        }
    }

    void OnDestroy()
    {
        if (!NetworkDestroy)
            return;
        // Let everyone know this object has been destroyed.
        if (nm != null)
        {
            nm.NetworkDestroy(gameObject);
        }
    }
}
