/*
 * Arms a gesture when this object sits near the headset's horizontal view direction with its
 * -right axis pointing away from the eye: holding X there for 0.5 s arms it, and a sideways
 * left-controller flick then fires MaterializeGunEvent once.
 */
using UnityEngine;
using UnityEngine.Events;
public class ChangeEquip : MonoBehaviour
{
    public bool ChangeForLeftHand = true;
    public float MinAngle = 20f;
    public UnityEvent MaterializeGunEvent;


    GameObject CenterEyeAnchor;
    GameObject EquipText;
    float HoldTimer;
    bool ListeningToFlick;
    // Use this for initialization
    void Start()
    {
        CenterEyeAnchor = GameObject.Find("CenterEyeAnchor");
        EquipText = transform.Find("EquipText").gameObject;
        EquipText.SetActive(false);
        HoldTimer = 0f;
        ListeningToFlick = false;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 faceVec = transform.position - CenterEyeAnchor.transform.position;
        faceVec.y = 0f;
        Vector3 camForward = CenterEyeAnchor.transform.forward;
        camForward.y = 0f;
        if (Vector3.Angle(faceVec, camForward) < MinAngle)
        {
            // Angle between -right and the eye-to-object direction; at 25 degrees the text alpha
            // is 1 - 25/50 = 0.5.
            float angle = Vector3.Angle(-transform.right, faceVec);
            if (angle < 50f)
            {
                // Goes from 0 to 1 over the hold; green and blue drop with it, so the text shifts
                // from white to red.
                float time01 = HoldTimer / 0.5f;
                Color prevcol = EquipText.GetComponent<TextMesh>().color;
                EquipText.GetComponent<TextMesh>().color = new Color(1, 1f - time01, 1f - time01, 1 - (angle / 50f) * 1f);
                EquipText.SetActive(true);          
                if (OVRInput.Get(OVRInput.RawButton.X, OVRInput.Controller.Active))
                {
                    
                    HoldTimer += Time.deltaTime;
                    if (HoldTimer > 0.5) {
                        ListeningToFlick = true;
                        HoldTimer = 0.5f;
                    }
                        
                } else
                    HoldTimer = 0f;
            }
            else
            {
                EquipText.SetActive(false);
                HoldTimer = 0f;
            }
                
        }
        else
        {
            EquipText.SetActive(false);
            HoldTimer = 0f;
        }
        // Once armed, the flick is awaited even after looking away or releasing X; x acceleration
        // above 10 triggers it.
        if (ListeningToFlick)
        {
            if (OVRInput.GetLocalControllerAcceleration(OVRInput.Controller.LTouch).x > 10f)
            {
                MaterializeGunEvent.Invoke();
                ListeningToFlick = false;
                // Materialize!!
            }

        }

    }
}
