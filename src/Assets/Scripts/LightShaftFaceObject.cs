using UnityEngine;

public class LightShaftFaceObject : MonoBehaviour
{
	public Transform target;

	// After Update, so the shaft faces where the target was moved to this frame
	void LateUpdate() {
		if (target) {
			transform.LookAt(target);
		}
	}
}
