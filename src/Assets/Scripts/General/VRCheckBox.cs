/*
 * A push toggle with the same compression rule as VRButton, but driven by Unity trigger callbacks
 * and measured in world space from the position recorded at Start. A full press flips isChecked,
 * swaps the texture and fires onChecked or onUnChecked; leaving the trigger tweens it back and
 * re-arms.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(BoxCollider))]
public class VRCheckBox : MonoBehaviour
{
    private float _offset;
    private Vector3 _initPos;
    private Vector3 _maxPos;

    /// <summary>
    /// Starting state; Start picks the matching texture.
    /// </summary>
    public bool isChecked;

    public Texture uncheckedImage;
    public Texture checkedImage;

    private bool _pressed;

    public float value;
    private float prevValue;
    public float maxCompression = 1.0f;
    public UnityEvent onChecked;
    public UnityEvent onUnChecked;
    public UnityEvent onChange;

    // Start is called before the first frame update
    void Start()
    {
        _offset = gameObject.GetComponent<BoxCollider>().size.y * 0.45f * transform.localScale.y;
        _initPos = transform.position;
        // Full-press position, 1% beyond maxCompression along world-space up.
        _maxPos = _initPos + transform.up * (-maxCompression * 1.01f);
        _pressed = false;
        prevValue = 0;

        if(!isChecked)
        {
            GetComponent<MeshRenderer>().material.mainTexture = uncheckedImage;
        }
        else
        {
            GetComponent<MeshRenderer>().material.mainTexture = checkedImage;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnTriggerStay(Collider other)
    {
        if (!other.gameObject.GetComponent<SphereCollider>())
        {
            return;
        }

        //first check if finger behind the button
        var fingerTransform = other.gameObject.transform;

        var relativePos = fingerTransform.position - transform.position;

        // Negative when the finger sphere's surface has passed the box top along up.
        float dot = Vector3.Dot(relativePos, transform.up) - _offset - other.gameObject.GetComponent<SphereCollider>().radius* other.transform.localScale.y;
        if (dot < 0)
        {
            transform.DOKill();

            // World distance from the start position, so value is 0 at rest and 1 at
            // maxCompression.
            var dy = -(transform.position - _initPos).magnitude;
            value = Mathf.Clamp01(Mathf.Abs(dy) / maxCompression);

            if (prevValue != value)
            {
                onChange.Invoke();
            }

            prevValue = value;

            // _pressed makes the toggle flip once per press; it clears only in OnTriggerExit, so
            // holding the finger in keeps the state.
            if (dy <= -maxCompression)
            {
                transform.position = _maxPos;

                if (!_pressed)
                {
                    _pressed = true;
                    isChecked = !isChecked;
                    Debug.Log("Checkbox is activated!");
                    if(isChecked)
                    {
                        GetComponent<MeshRenderer>().material.mainTexture = checkedImage;
                        onChecked.Invoke();
                    }
                    else
                    {
                        GetComponent<MeshRenderer>().material.mainTexture = uncheckedImage;
                        onUnChecked.Invoke();
                    }
                }
            }
            else
            {
                // Eases 85% toward the finger each physics step.
                transform.position = Vector3.Lerp(transform.position, transform.position + transform.up * dot, 0.85f);
            }
        }
        else
        {
            value = Mathf.Clamp01((transform.position - _initPos). magnitude / maxCompression);
            if (prevValue != value)
            {
                onChange.Invoke();
            }
            prevValue = value;
        }
    }

    /// <summary>
    /// Any collider leaving the trigger, hand or not, tweens back and re-arms the toggle.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        transform.DOMove(_initPos, 0.1f).SetEase(Ease.InSine);
        _pressed = false;
    }

    public void ChangeValue(VRCheckBox b)
    {
        Debug.Log(b.value);
    }
}
