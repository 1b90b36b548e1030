/*
 * Fires volleys of homing projectiles at a box of target points. After the first second it fires
 * again every four seconds, and each volley is three projectiles spawned at this object.
 */
using UnityEngine;

public class EnemyAI : MonoBehaviour
{
    // Targets
    public GameObject ProjectilePrefab;
    /// <summary>
    /// Min and max z are both -11.5, so every target lies on one plane.
    /// </summary>
    private Vector3 TargetBoxMin;
    private Vector3 TargetBoxMax;

    // Start is called before the first frame update
    void Start()
    {
        TargetBoxMin = new Vector3(-1.0f, 0.5f, -11.5f);
        TargetBoxMax = new Vector3(2.0f, 2.5f, -11.5f);

        // Calls by method name, so renaming LaunchProj silently stops firing.
        InvokeRepeating("LaunchProj", 1.0f, 4.0f);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void LaunchProj()
    {
        for (int i = 0; i < 3; ++i)
        {
            Vector3 launchDirection = new Vector3(1.0f, 6.0f, 1.0f);
            if (Random.value < 0.5)
            {
                // Random.value is in [0, 1], so |x| falls in [2, 4] with a random sign. Example: x
                // = 3 gives (3, 6, 1), which normalizes to about (0.44, 0.88, 0.15).
                launchDirection.x = (Random.value + 1.0f) * 2.0f;
            }
            else
            {
                launchDirection.x = -(Random.value + 1.0f) * 2.0f;
            }
            launchDirection = launchDirection.normalized;

            Vector3 target = new Vector3();
            target.x = Random.Range(TargetBoxMin.x, TargetBoxMax.x);
            target.y = Random.Range(TargetBoxMin.y, TargetBoxMax.y);
            target.z = Random.Range(TargetBoxMin.z, TargetBoxMax.z);

            GameObject currProj = Instantiate(ProjectilePrefab);
            currProj.transform.position = this.transform.position;
            currProj.GetComponent<HomingMissile>().StartHoming(launchDirection, target);
        }
    }
}
