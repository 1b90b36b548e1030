/*
 * Spawns a gun prefab, at most one at a time, attached to this object. Start picks the left or
 * right Touch controller and its index trigger, and Materialize hands both to the gun's
 * SimpleGunScript.
 */
using UnityEngine;

public class MaterializeGun : MonoBehaviour
{
    public GameObject GunPrefab;
    public bool MaterializeForLeftHand = true;
    private GameObject currentGun;
    private OVRInput.Controller controller;
    private OVRInput.RawButton triggerButton;

    private float maxValue;

    // Start is called before the first frame update
    void Start()
    {
        // Must run before Materialize, or the gun is set up with default controller and button
        // values.
        if (MaterializeForLeftHand)
        {
            controller = OVRInput.Controller.LTouch;
            triggerButton = OVRInput.RawButton.LIndexTrigger;
        }
        else
        {
            controller = OVRInput.Controller.RTouch;
            triggerButton = OVRInput.RawButton.RIndexTrigger;
        }
        maxValue = 0.0f;
    }

    public void Materialize()
    {
        // A destroyed gun compares equal to null in Unity, so a new one can be materialized after
        // the old one is destroyed.
        if (currentGun == null)
        {
            currentGun = Instantiate(GunPrefab);
            // Reset local position, rotation and scale after parenting, so the gun sits exactly on
            // this anchor at the anchor's scale.
            currentGun.transform.parent = this.transform;
            currentGun.transform.localPosition = Vector3.zero;
            currentGun.transform.localScale = Vector3.one;
            currentGun.transform.localRotation = Quaternion.identity;
            currentGun.GetComponent<SimpleGunScript>().InitGun(controller, triggerButton);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
