/*
 * Fades two child text meshes according to the angle between the viewer's line of sight and a side
 * axis of this object. The outward text is opaque when viewed straight along that axis and fades
 * to zero at 90°. The inward text fades in from 90° to fully opaque at 180°. The public setters
 * set an alpha directly, but Update overwrites it on the next frame while the matching Show flag
 * is on.
 */
using UnityEngine;
using ExtensionMethods;

public class ShowTextOn1Side : MonoBehaviour {
    public bool IsLeft;
    public bool ShowOutward;
    public bool ShowInward;
    public TextMesh OutTextObj;
    public TextMesh InTextObj;

    // Use this for initialization
    void Start() {
        // Start replaces any references set in the inspector with children 0 and 1, which must
        // hold TextMesh components.
        OutTextObj = transform.GetChild(0).GetComponent<TextMesh>();
        InTextObj = transform.GetChild(1).GetComponent<TextMesh>();

    }

    // Update is called once per frame
    void Update() {
        Vector3 directionVector = transform.position - OVRHandData.centerEye.position;
        // With an angle of 45°, the outward alpha is 0.5 and the inward alpha is 0. With 135°, the
        // inward alpha is 0.5. At exactly 90°, both are 0.
        float angle = Vector3.Angle(directionVector, IsLeft ? transform.right : -transform.right);

        float alpha = 0f;
        if (angle < 90f) {
            alpha = 1f - angle / 90f;
        }
        if (ShowOutward) {
            OutTextObj.color = OutTextObj.color.CopyAndSetAlpha(alpha);
        }


        alpha = 0f;
        if (angle > 90f) {
            alpha = (angle - 90f) / 90f;
        }
        if (ShowInward) {
            InTextObj.color = InTextObj.color.CopyAndSetAlpha(alpha);
        }
            
    }

    public void SetInwardAlpha(float a) {
        InTextObj.color = InTextObj.color.CopyAndSetAlpha(a);
    }

    public void SetOutwardAlpha(float a) {
        OutTextObj.color = OutTextObj.color.CopyAndSetAlpha(a);
    }
}
