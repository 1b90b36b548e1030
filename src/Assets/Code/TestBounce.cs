using UnityEngine;

public class TestBounce : MonoBehaviour
{
    public GameObject TargetObject;

    public float kValue = 100f;
    public float bValue = 1f;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (!TargetObject)
        {
            return;
        }

        var difference = TargetObject.transform.position - transform.position;

        // Damped spring: kValue times the offset, minus bValue times velocity; an offset of 0.5
        // with k = 100 gives 50.
        GetComponent<Rigidbody>().AddForce(kValue * difference - bValue * GetComponent<Rigidbody>().velocity);
    }
}
