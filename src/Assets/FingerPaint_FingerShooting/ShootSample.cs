/*
 * Each frame, spawns projectiles from tracked hands. A fresh press of an index trigger fires from
 * the hand position along the hand's rotation, with pistol sound and haptics. A fresh press of a
 * hand trigger fires from the palm, with the triangle-shaped vibration built in Start. Each of the
 * four buttons keeps its own previous-state flag, so a held button fires only once. Nothing
 * happens while either hand lacks tracking data.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShootSample : MonoBehaviour
{
    public GameObject pf;
    bool prevLeftIndex = false;
    bool prevRightIndex = false;

    bool prevLeftMiddle = false;
    bool prevRightMiddle = false;

    public List<AudioClip> PistolAudioList;

    OVRHapticsClip PalmAudioClip;

    public float bulletSpeed = 10f;

    public bool UsePalmVersion2 = true;
    // Start is called before the first frame update
    void Start()
    {
        // for palm haptics

        int num_samples = 300;

        PalmAudioClip = new OVRHapticsClip(num_samples);
        // Builds a 300-sample triangle: the first half ramps up and the second half ramps down, so
        // the strength rises and falls once.
        for(int i=0;i<num_samples;i++)
        {
            if(i<num_samples/2)
            {
                // Rising half: i/150 scaled to 255, e.g. i=75 gives 127.
                PalmAudioClip.Samples[i] = (byte)((((float)i/((float)num_samples/2f))*255));
            } else {
                 // Falling half: i=150 gives 255 and i=299 gives (1-149/150)*255, which truncates
                 // to 1.
                 PalmAudioClip.Samples[i] = (byte)(((1-(((float)i-((float)num_samples/2f))/((float)num_samples/2f)))*255));
            }
        }
        
        // Rebuilds the clip from the filled sample array, passing its full length as the sample
        // count.
        PalmAudioClip = new OVRHapticsClip(PalmAudioClip.Samples, PalmAudioClip.Samples.Length);
    }

    void DoPistolFeedback(OVRInput.Controller controller)
    {
        // Picks a random clip, since the int Random.Range excludes its upper bound; the list needs
        // at least one clip.
        AudioClip clip = PistolAudioList[Random.Range(0,PistolAudioList.Count)];
        if(controller == OVRInput.Controller.LTouch)
        {
            // The audio clip is turned into a haptic clip and mixed into the channel, so it blends
            // with any vibration already playing rather than replacing it.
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
        // Returns before any previous-state flag is updated, so the flags keep their last values
        // while tracking is lost.
        if(!OVRHandData.GetLeftHand().HasHandData() || !OVRHandData.GetRightHand().HasHandData())
        {
            return;
        }

        // index finger shots for left gun
        if(!prevLeftIndex && OVRInput.Get(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Active))
        {

            // Spawned at the origin, then moved and turned to the hand pose on the next lines.
            GameObject go = Instantiate(pf, new Vector3(0,0,0), Quaternion.identity);
            go.transform.position = OVRHandData.GetLeftHand().GetWorldPosition();
            go.transform.rotation = OVRHandData.GetLeftHand().transform.rotation;

            // The speed is applied along the pose just assigned, so the bullet travels where the
            // hand points.
            go.GetComponent<Rigidbody>().velocity = go.transform.forward * bulletSpeed;
            DoPistolFeedback(OVRInput.Controller.LTouch);
        }
        // Storing the current state makes the check above a rising-edge test: it fires on the
        // frame the press begins only.
        prevLeftIndex = OVRInput.Get(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Active);


        // left gun palm shooting
        if(!prevLeftMiddle && OVRInput.Get(OVRInput.RawButton.LHandTrigger, OVRInput.Controller.Active))
        {

            GameObject go = Instantiate(pf, new Vector3(0,0,0), Quaternion.identity);
            go.transform.position = OVRHandData.GetLeftHand().Palm.position;

            if(UsePalmVersion2)
            {
                // Tilts the hand's right axis by -10 degrees about the hand's forward axis and
                // looks along the result; the right hand mirrors this with +10 degrees and the
                // negated right axis.
                float angle = -10;
                go.transform.rotation = Quaternion.LookRotation(  Quaternion.AngleAxis(angle, OVRHandData.GetLeftHand().transform.forward ) *  OVRHandData.GetLeftHand().transform.right);
            } else {

                // Fires opposite to the Base transform's forward axis.
                go.transform.rotation = Quaternion.LookRotation(-OVRHandData.GetLeftHand().Base.forward);
            }

            go.GetComponent<Rigidbody>().velocity = go.transform.forward * bulletSpeed;


            // The palm shot uses the shared triangle clip instead of a pistol sound.
            OVRHaptics.LeftChannel.Mix(PalmAudioClip);
        }
        prevLeftMiddle = OVRInput.Get(OVRInput.RawButton.LHandTrigger, OVRInput.Controller.Active);


        
        // index finger shots for right gun
        if(!prevRightIndex && OVRInput.Get(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Active))
        {

            GameObject go = Instantiate(pf, new Vector3(0,0,0), Quaternion.identity);
            go.transform.position = OVRHandData.GetRightHand().GetWorldPosition();
            go.transform.rotation = OVRHandData.GetRightHand().transform.rotation;

            go.GetComponent<Rigidbody>().velocity = go.transform.forward * bulletSpeed;
            DoPistolFeedback(OVRInput.Controller.RTouch);
        }
        prevRightIndex = OVRInput.Get(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Active);


        // right gun palm shooting
        if(!prevRightMiddle && OVRInput.Get(OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Active))
        {

            GameObject go = Instantiate(pf, new Vector3(0,0,0), Quaternion.identity);
            go.transform.position = OVRHandData.GetRightHand().Palm.position;
            
            if(UsePalmVersion2)
            {
                float angle = 10;
                // The mirrored version of the left palm direction.
                go.transform.rotation = Quaternion.LookRotation(  Quaternion.AngleAxis(angle, OVRHandData.GetRightHand().transform.forward ) *  -OVRHandData.GetRightHand().transform.right);
            } else {

                go.transform.rotation = Quaternion.LookRotation(-OVRHandData.GetRightHand().Base.forward);

            }

            go.GetComponent<Rigidbody>().velocity = go.transform.forward * bulletSpeed;

            OVRHaptics.RightChannel.Mix(PalmAudioClip);
        }
        prevRightMiddle = OVRInput.Get(OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Active);
    }
}
