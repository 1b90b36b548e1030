/*
 * Each frame, the locked Euler axes of tform are overwritten with the LockRotation values, and
 * unlocked axes keep their current angle. With all locks off, the same angles are written back
 * unchanged.
 */
using UnityEngine;

public class RotationLocker : MonoBehaviour
{

    public Transform tform;
    public bool LockX = false;
    public bool LockY = false;
    public bool LockZ = false;
    public Vector3 LockRotation;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 tmp;
        tmp = new Vector3();
        tmp.x = LockX ? LockRotation.x : tform.eulerAngles.x;
        tmp.y = LockY ? LockRotation.y : tform.eulerAngles.y;
        tmp.z = LockZ ? LockRotation.z : tform.eulerAngles.z;
        tform.eulerAngles = tmp;
    }
}
