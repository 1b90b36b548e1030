using UnityEngine;

public class SpellShadowProjector : MonoBehaviour
{
    /// <summary>
    /// Target object
    /// </summary>
    public GameObject target;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (!target)
        {
            Destroy(gameObject);
            return;
        }

        // Keeps the shadow below the target by its own y scale and removes it once the target is
        // gone.
        gameObject.transform.position = target.transform.position - new Vector3(0.0f, gameObject.transform.localScale.y, 0.0f);
    }
}
