/*
 * A gun component that fires a bullet prefab when its assigned raw button is freshly pressed.
 * InitGun must run before the first Update, because it sets the button, the controller side and
 * the BulletPointCreation child used for spawning. Each shot spawns a bullet at that child, moving
 * along the gun's forward axis, plays a random pistol clip as sound and haptics, and sets the
 * Animator's "Fire" trigger.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleGunScript : MonoBehaviour
{
    public GameObject BulletPrefab;
    public List<AudioClip> PistolAudioList;

    private Transform BulletPointCreation;

    private OVRInput.Controller ControllerSide;
    private OVRInput.RawButton RawButton;
    private bool PreviousRawButtonState;

    public float BulletSpeed = 50;

    private float FadePercentage;
    void Start()
    {
    }

    /// <summary>
    /// Writes val to "_DissolveY" on the material of every direct child that has a MeshRenderer.
    /// </summary>
    void SetDissolveValues(float val)
    {
        for(int i = 0; i < transform.childCount ; i ++)
        {
            Transform t = transform.GetChild(i);

            if(t.GetComponent<MeshRenderer>()) // parent objects don't have a mesh renderer
            {
                t.GetComponent<MeshRenderer>().material.SetFloat("_DissolveY", val);
            }
        }
    }

    /// <summary>
    /// Resets the previous-state flag, so the first press after setup fires.
    /// </summary>
    public void InitGun(OVRInput.Controller controllerSide, OVRInput.RawButton rawButton)
    {
        ControllerSide = controllerSide;
        RawButton = rawButton;
        PreviousRawButtonState = false;

        BulletPointCreation = transform.Find("BulletPointCreation");
    }

    void DoPistolFeedback(OVRInput.Controller controller)
    {
        // Any controller value other than LTouch is sent to the right channel and right hand.
        AudioClip clip = PistolAudioList[Random.Range(0,PistolAudioList.Count)];
        if(controller == OVRInput.Controller.LTouch)
        {
            OVRHaptics.LeftChannel.Mix(new OVRHapticsClip(clip,0));
            AudioSource.PlayClipAtPoint(clip, OVRHandData.GetLeftHand().transform.position);
        } else {
            OVRHaptics.RightChannel.Mix(new OVRHapticsClip(clip,0));
            AudioSource.PlayClipAtPoint(clip, OVRHandData.GetRightHand().transform.position);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Rising-edge check: fires once per press, however long the button is held.
        if(!PreviousRawButtonState && OVRInput.Get(RawButton, OVRInput.Controller.Active))
        {
            

            GameObject go = Instantiate(BulletPrefab, BulletPointCreation.position, Quaternion.identity);
            // The bullet is aligned to the gun's facing and not to the spawn point's rotation.
            go.transform.forward = transform.forward;

            go.GetComponent<Rigidbody>().velocity = go.transform.forward * BulletSpeed;
            DoPistolFeedback(ControllerSide);
            
            

            // Needs an Animator on the same object; the "Fire" trigger is set only after the
            // bullet and feedback.
            Animator animator = GetComponent<Animator>();
            animator.SetTrigger("Fire");
        }

        PreviousRawButtonState = OVRInput.Get(RawButton, OVRInput.Controller.Active);
    }
}
