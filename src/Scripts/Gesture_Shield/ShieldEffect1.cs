/*
 * Animates a shield by scaling its local y between 0 and 1. The Activate and Deactivate calls set
 * a direction flag, and Update eases toward the goal only while left-hand tracking data is
 * present.
 */
using UnityEngine;

public class ShieldEffect1 : MonoBehaviour
{   
    private bool IsActivating;
    private bool IsDeactivating;

    // Start is called before the first frame update
    void Start()
    {
        this.transform.localScale = new Vector3(1, 0, 1);
    }

    public void ActivateShield()
    {
        this.gameObject.SetActive(true);
        IsActivating = true;
        IsDeactivating = false;
    }

    public void DeactivateShield()
    {
        IsActivating = false;
        IsDeactivating = true;
    }

    // Update is called once per frame
    void Update()
    {
        // While tracking is lost the animation freezes at its current scale instead of finishing.
        if (!OVRHandData.GetLeftHand().HasHandData())
        {
            return;
        }

        if (IsActivating)
        {
            // Each frame covers 10% of the remaining gap (0 → 0.1 → 0.19 …), which only nears 1
            // asymptotically, so the value snaps to 1 past 0.99.
            float newY = Mathf.Lerp(transform.localScale.y, 1, 0.1f);
            if (newY >= 0.99)
            {
                newY = 1.0f;
                IsActivating = false;
            }
            transform.localScale = new Vector3(1, newY, 1);
        }

        if (IsDeactivating)
        {
            // Mirrors activation toward 0. The object stays active at zero height.
            float newY = Mathf.Lerp(transform.localScale.y, 0.0f, 0.1f);
            if (newY <= 0.01)
            {
                newY = 0.0f;
                IsDeactivating = false;
            }
            transform.localScale = new Vector3(1, newY, 1);
        }
    }
}
