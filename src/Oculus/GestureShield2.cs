/*
 * Raises a shield when the player pulls both index triggers while the two index tips are within
 * StartDistance, and keeps at most MaxShields of the shields registered through AddShieldEffect. A
 * trigger held while the tips are apart, or an error reported through ErrorTriggered, blocks
 * creation until both triggers are released. CreateShield sets IsDeploying, which blocks further
 * shields while it stays true, and hands the new instance to its ShieldEffect2.
 */
using System.Collections.Generic;
using UnityEngine;

public class GestureShield2 : MonoBehaviour
{
    public L_HandMovementV2 LeftHand;
    public R_HandMovementV2 RightHand;
    public GameObject ShieldPrefab;

    public float StartDistance = 0.15f;
    public int MaxShields = 2;
    public float DistMultiplier = 1.5f;
    public float ScaleMultipler = 0.1f;

    public bool GestureEnabled = true;
    [HideInInspector] public bool IsDeploying = false;
    public int CreatedShieldCounter { get; private set; }

    private List<ShieldEffect2> activeShields = new List<ShieldEffect2>();
    private bool pressedBeforeInRange = false;

    // Update is called once per frame
    void Update()
    {
        bool leftPressed = OVRInput.Get(OVRInput.RawAxis1D.LIndexTrigger) > 0.8f;
        bool rightPressed = OVRInput.Get(OVRInput.RawAxis1D.RIndexTrigger) > 0.8f;

        // A new shield needs both triggers pulled while the index tips are together
        if (!leftPressed && !rightPressed)
            pressedBeforeInRange = false;

        Vector3 leftTip = OVRHandData.GetLeftHand().IndexTip.position;
        Vector3 rightTip = OVRHandData.GetRightHand().IndexTip.position;
        bool inRange = Vector3.Distance(leftTip, rightTip) < StartDistance;

        if (!inRange)
        {
            // Pulling a trigger with the hands apart and then bringing them together does not make
            // a shield; both triggers must be let go first.
            if (leftPressed || rightPressed)
                pressedBeforeInRange = true;
            return;
        }

        if (!GestureEnabled || !LeftHand.GetShieldAbility() || IsDeploying)
            return;

        if (leftPressed && rightPressed && !pressedBeforeInRange)
            CreateShield();
    }

    private void CreateShield()
    {
        IsDeploying = true;

        GameObject shield = Instantiate(ShieldPrefab);
        shield.GetComponent<ShieldEffect2>().ActivateShield(this, false);
    }

    public void AddShieldEffect(GameObject shield)
    {
        ++CreatedShieldCounter;
        activeShields.Add(shield.GetComponent<ShieldEffect2>());

        // The oldest shields give way to the new one
        while (activeShields.Count > MaxShields)
        {
            activeShields[0].PrematureDestroyShield();
            activeShields.RemoveAt(0);
        }
    }

    public void RemoveShieldEffect(GameObject shield)
    {
        activeShields.Remove(shield.GetComponent<ShieldEffect2>());
    }

    public void ErrorTriggered()
    {
        // The hands are still together: release both triggers before trying again
        pressedBeforeInRange = true;
    }
}
