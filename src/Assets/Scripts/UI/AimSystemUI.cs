/*
 * Shows an aiming system while the left grip is held past 0.8 and plays its close animation on
 * release. Each grip creates a new child system and sets up its gun for the left controller and
 * trigger. Systems that are closing stay in OldSystems until their animator reaches the finish
 * state, and are destroyed then.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class AimSystemUI : MonoBehaviour
{
    public GameObject AimSystem;
    private GameObject CurrentSystem;
    private List<Animator> OldSystems;
    private bool activated;

    private void Start()
    {
        activated = false;

        CurrentSystem = null;
        OldSystems = new List<Animator>();
    }

    private void Update()
    {
        if (OVRInput.Get(OVRInput.RawAxis1D.LHandTrigger, OVRInput.Controller.Active) > 0.8f) //If left grip is held
        {
            if (!activated) //If not yet setup
            {
                activated = true;

                Debug.Log("Play");

                CurrentSystem = Instantiate(AimSystem, transform);
                Animator systemAnimator = CurrentSystem.GetComponent<Animator>();

                systemAnimator.SetTrigger("OpenSystem");
                CurrentSystem.GetComponent<SimpleGunScript>().InitGun(OVRInput.Controller.LTouch, OVRInput.RawButton.LIndexTrigger);
            }
        }
        else
        {
            if (activated)
            {
                Animator systemAnimator = CurrentSystem.GetComponent<Animator>();
                // Closing waits until layer 0 is not in a transition; until then activated stays
                // true and the check repeats every frame.
                if (!systemAnimator.IsInTransition(0))
                {
                    systemAnimator.SetTrigger("CloseSystem");
                    activated = false;

                    OldSystems.Add(systemAnimator);

                    Debug.Log("Stop");
                }
            }
        }

        int index = 0;
        // The index advances only when nothing is removed, because RemoveAt shifts the next entry
        // into the current slot.
        while (index < OldSystems.Count)
        {
            if (OldSystems[index].GetCurrentAnimatorStateInfo(0).IsName("AimSystemCloseFinish"))
            {
                Destroy(OldSystems[index].gameObject);
                OldSystems.RemoveAt(index);
            }
            else
            {
                index++;
            }
        }
    }
}
