/*
 * Makes a physical push button for tracked hands. Each frame it looks for a hand collider inside
 * its box, pushes itself along local up by how far the finger sinks in, reports compression as
 * value through onChange, and fires onPress once when fully compressed. When no hand overlaps
 * anymore it tweens back to rest and re-arms.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(BoxCollider))]
public class VRButton : MonoBehaviour
{
    private float _offset;
    private Vector3 _initPos;
    private Vector3 _maxPos;
    private bool _pressed;

    public GameObject effect;
    public bool IsPressed { get { return _pressed; } }
    public float value;
    private float prevValue;
    public float maxCompression = 1.0f;
    public UnityEvent onPress;
    public UnityEvent onChange;
    private BoxCollider triggerBox;
    // Start is called before the first frame update
    void Start()
    {
        triggerBox = GetComponent<BoxCollider>();
        // 45% of the scaled box height: the distance from center to the surface the fingertip must
        // pass.
        _offset = triggerBox.size.y * 0.45f * transform.localScale.y;
        _initPos = transform.localPosition;
        // Stretched 1% past maxCompression so the snapped position lies beyond the press
        // threshold.
        _maxPos = _initPos + transform.localRotation * Vector3.up * (-maxCompression * 1.01f);
        _pressed = false;
        prevValue = 0;
    }

    bool hasPressPreviousFrame;

    void Update()
    {
        // Only colliders on the button's own layer are tested; the first carrying a hand movement
        // component counts as the press.
        var cols = Physics.OverlapBox(transform.TransformPoint(triggerBox.center), Vector3.Scale(transform.lossyScale, triggerBox.size) * 0.5f, transform.rotation, 1 << gameObject.layer);

        bool isPress = false;

        foreach (var c in cols)
        {
            if (!c.GetComponent<L_HandMovementV2>() && !c.GetComponent<R_HandMovementV2>())
            {
                continue;
            }

            isPress = true;
            hasPressPreviousFrame = true;

            OnTriggerStayCustom(c);
            break;
        }

        if (!isPress && hasPressPreviousFrame)
        {
            OnTriggerExitCustom(null);
            hasPressPreviousFrame = false;
        }
    }

    private void OnTriggerStayCustom(Collider other)
    {
        if (!other.gameObject.GetComponent<SphereCollider>())
        {
            return;
        }

        //first check if finger behind the button
        var fingerTransform = other.gameObject.transform;

        var relativePos = fingerTransform.position - transform.position;

        // Fingertip height above the button top along up, minus the sphere's scaled radius;
        // negative means the finger sinks in.
        float dot = Vector3.Dot(relativePos, transform.up) - _offset - other.gameObject.GetComponent<SphereCollider>().radius* other.transform.localScale.y;

        if (dot < 0)
        {
            transform.DOKill();

            // Compression is the distance from rest, so value runs from 0 at rest to 1 at
            // maxCompression.
            var dy = -(transform.localPosition - _initPos).magnitude;
            value = Mathf.Clamp01(Mathf.Abs(dy) / maxCompression);

            if(prevValue != value)
            {
                onChange.Invoke();
            }

            prevValue = value;

            if (dy <= -maxCompression)
            {
                transform.localPosition = _maxPos;

                if (!_pressed)
                {
                    _pressed = true;
                    Debug.Log("Button \"" + this.gameObject.name + "\" is activated!");
                    SFXManager.PlayButtonPress(this.gameObject);
                    onPress.Invoke();
                    Instantiate(effect, transform.position, transform.rotation);
                }
            }
            else
            {
                // Moves 85% of the way toward the fingertip each frame: dot = -0.02 pushes the
                // button 0.017 down.
                transform.localPosition = Vector3.Lerp(transform.localPosition, transform.localPosition + transform.localRotation * Vector3.up * dot, 0.85f);
            }
        }
        else
        {
            value = Mathf.Clamp01((transform.localPosition - _initPos).magnitude / maxCompression);
            if(prevValue != value)
            {
                onChange.Invoke();
            }
            prevValue = value;
        }
    }

    private void OnTriggerExitCustom(Collider other)
    {
        transform.DOLocalMove(_initPos, 0.1f).SetEase(Ease.InSine);
        _pressed = false;
    }

    public void ChangeValue(VRButton b)
    {
        Debug.Log(b.value);
    }

    public void Reset()
    {
        _pressed = false;
        transform.DOKill();
        transform.localPosition = _initPos;
    }
}
