/*
 * A slider pressed by a menu hand: each frame it looks for a MenuHandBehavior collider inside its
 * own box and holds the first one found as the finger. The finger's place along the bar becomes a
 * value rounded to step. Holding tints both arrows and rumbles that hand, leaving restores them
 * and fires onRelease, and each new value moves the meter, beeps and fires onChange.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using ExtensionMethods;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(BoxCollider))]
public class VRSlider : MonoBehaviour
{
    public float value;
    public float step = 0.05f;
    [HideInInspector]
    public bool isLeftHand;
    public Color hoveredColor = new Color(1f, 0.86f, 0f, 1f);
    public UnityEvent onHold = new UnityEvent();
    public UnityEvent onRelease = new UnityEvent();
    public UnityEvent onChange = new UnityEvent();

    private BoxCollider triggerBox;
    private Transform bar;
    private Transform meter;
    private Material leftArrow;
    private Material rightArrow;
    private Color leftArrowColor;
    private Color rightArrowColor;
    private Collider finger;

    void Awake()
    {
        triggerBox = GetComponent<BoxCollider>();
        bar = transform.Find("Bar");
        meter = transform.Find("Meter");
        leftArrow = transform.Find("LeftArrow").GetComponent<MeshRenderer>().material;
        rightArrow = transform.Find("RightArrow").GetComponent<MeshRenderer>().material;
        leftArrowColor = leftArrow.color;
        rightArrowColor = rightArrow.color;
    }

    void Update()
    {
        // The overlap box mirrors the BoxCollider in world space, its half extents being the size
        // scaled by lossyScale and halved, and it only sees colliders on the slider's own layer.
        var cols = Physics.OverlapBox(transform.TransformPoint(triggerBox.center), Vector3.Scale(transform.lossyScale, triggerBox.size) / 2, transform.rotation, 1 << gameObject.layer);

        if (finger != null && System.Array.IndexOf(cols, finger) < 0)
        {
            ForceUnhover();
            onRelease.Invoke();
        }

        if (finger == null)
        {
            foreach (var c in cols)
            {
                MenuHandBehavior hand = c.GetComponent<MenuHandBehavior>();
                if (!hand)
                {
                    continue;
                }

                finger = c;
                isLeftHand = hand.isLeftHand;
                leftArrow.color = hoveredColor.CopyAndSetAlpha(leftArrow.color.a);
                rightArrow.color = hoveredColor.CopyAndSetAlpha(rightArrow.color.a);

                if (isLeftHand)
                {
                    RFXManager.RumbleLeft(RFXManager.OnHoverBallClip);
                }
                else
                {
                    RFXManager.RumbleRight(RFXManager.OnHoverBallClip);
                }

                onHold.Invoke();
                break;
            }
        }

        if (finger != null)
        {
            // Bar-local x from -0.5 to 0.5 maps to 0..1 and is rounded to step; e.g. x 0.13 gives
            // 0.63, which is 12.6 steps, rounded to 13, so 0.65.
            float v = bar.InverseTransformPoint(finger.transform.position).x + 0.5f;
            v = Mathf.Clamp01(Mathf.Round(v / step) * step);

            if (v != value)
            {
                UpdateValue(v);
                MenuSFXManager.instance.PlaySliderBeepSound(gameObject);
                onChange.Invoke();
            }
        }
    }

    /// <summary>
    /// Sets and draws the value without invoking onChange, so code can place the slider.
    /// </summary>
    public void UpdateValue(float v)
    {
        value = Mathf.Clamp01(v);

        meter.DOKill();
        // The meter keeps its left edge on the bar's: with bar width 2 at x 0 and value 0.5, a
        // unit-wide meter scales to 1 and centres at -0.5, spanning -1 to 0.
        meter.DOScaleX(value * bar.localScale.x, 0.1f).SetEase(Ease.OutSine);
        meter.DOLocalMoveX(bar.localPosition.x + (value - 1f) * 0.5f * bar.localScale.x, 0.1f).SetEase(Ease.OutSine);
    }

    public void ForceUnhover()
    {
        // Drops the finger and restores the arrows' colours, keeping their current alpha; this
        // does not invoke onRelease.
        finger = null;
        leftArrow.color = leftArrowColor.CopyAndSetAlpha(leftArrow.color.a);
        rightArrow.color = rightArrowColor.CopyAndSetAlpha(rightArrow.color.a);
    }
}
