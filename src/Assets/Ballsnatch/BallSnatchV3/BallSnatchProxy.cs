using UnityEngine;
public class BallSnatchProxy : MonoBehaviour {
    private BallSnatch ParentSnatchScript;
	// Use this for initialization
	void Start () {
        // The BallSnatch script is expected two levels up. This child only forwards its trigger
        // events to it.
        ParentSnatchScript = transform.parent.parent.GetComponent<BallSnatch>();
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    void OnTriggerEnter(Collider other) {
        ParentSnatchScript.OnChildTriggerEnter(gameObject, other);
    }

    void OnTriggerExit(Collider other) {
        ParentSnatchScript.OnChildTriggerExit(gameObject, other);
    }
}
