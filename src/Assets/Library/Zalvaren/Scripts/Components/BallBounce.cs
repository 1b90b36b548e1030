/*
 * Pulls a ball toward a target with a damped spring force. MakeBallBounce records the target and
 * tweens the "Holder" child to its local origin after a 0.3 second delay; on completion,
 * MakeBallBounceProxy detaches the ball, enables Update and releases the Rigidbody. Start disables
 * the component so no force is applied before that, and StopBouncing freezes the body and clears
 * the target.
 */
using UnityEngine;
using DG.Tweening;

public class BallBounce : MonoBehaviour {

	Transform TargetObject;
	Transform HolderObject;

	/// <summary>
	/// Spring stiffness and damping in the force k times the offset to the target minus b times the
	/// velocity.
	/// </summary>
	public float kValue = 800.0f;
	public float bValue = 10.0f;

	public Transform GetTarget()
	{
		return TargetObject;
	}

	void Start()
	{
		enabled = false;
	}

	public void MakeBallBounce(GameObject target)
	{
		TargetObject = target.transform;
		HolderObject = transform.Find("Holder");
		// Kills earlier tweens on the holder without completing them, so a repeated call does not
		// run the proxy twice.
		HolderObject.transform.DOKill(false);
		HolderObject.transform.DOLocalMove(Vector3.zero, 0.1f).OnComplete(MakeBallBounceProxy).SetDelay(0.3f);
	}

	void MakeBallBounceProxy()
	{
		// Free from parent object
		transform.parent = null;

		// Start attraction update
		enabled = true;

		// Free self constraint
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		GetComponent<Rigidbody>().isKinematic = false;
	}

	public void StopBouncing()
	{
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
		GetComponent<Rigidbody>().isKinematic = false;
		TargetObject = null;
		enabled = false;
	}

	void Update()
	{
		if (!TargetObject)
			return;

		Rigidbody rigidbody = GetComponent<Rigidbody>();
		Vector3 vec = TargetObject.transform.position - transform.position;
		// A ball at rest 0.1 units from the target gets 80 units of force toward it.
		rigidbody.AddForce( kValue * vec - bValue * rigidbody.velocity );
	}

}
