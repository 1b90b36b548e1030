/*
 * Slides a panel toward the viewer while it is hovered or forced open, and back to where it stood
 * at Start otherwise. Both flags are set from outside, and the two events fire once per change of
 * state, not every frame.
 */
using UnityEngine;
using UnityEngine.Events;

public class MenuHoverPanel : MonoBehaviour
{
    [HideInInspector]
    public bool hovered;
    [HideInInspector]
    public bool overrideHover;
    [HideInInspector]
    public Vector3 overridePosition = Vector3.zero;
    public float hoverDistance = 1f;
    public float moveSpeed = 5f;
    public UnityEvent onHovered = new UnityEvent();
    public UnityEvent onUnHovered = new UnityEvent();

    Vector3 startPosition;
    bool isOpen;

    void Start()
    {
        startPosition = transform.position;
    }

    void Update()
    {
        bool open = hovered || overrideHover;

        if (open != isOpen)
        {
            isOpen = open;

            if (isOpen)
            {
                onHovered.Invoke();
            }
            else
            {
                onUnHovered.Invoke();
            }
        }

        Vector3 target = startPosition;

        if (isOpen)
        {
            // A zero overridePosition means no override, so the world origin itself can never be
            // used as a target.
            if (overridePosition != Vector3.zero)
            {
                target = overridePosition;
            }
            else
            {
                Vector3 eye = Camera.main.transform.position;
                // The open spot lies hoverDistance from the camera on the line toward the panel's
                // home, e.g. a home 3 units away with hoverDistance 1 puts it 1 unit from the eye.
                target = eye + (startPosition - eye).normalized * hoverDistance;
            }
        }

        // Moving a fraction deltaTime*moveSpeed of the remaining gap each frame eases out; at 60
        // fps with moveSpeed 5 that is about 8% per frame.
        transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * moveSpeed);
    }
}
