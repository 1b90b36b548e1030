/*
 * Shows a text label that fades in and rises 0.5 units, draws a line from the label toward a
 * target object that grows over the appear time, and fires a one-shot callback when the viewer
 * looks near the label. Start caches the TextMesh and LineRenderer and blanks the text, so it must
 * run before any Activate overload. Each Activate restores the text and starts tweens that drive
 * both the alpha and tweenTime, which Update reads to place the line's far end. Deactivate and
 * CloseLine shrink the line by tweening tweenTime back to zero; Deactivate also fades the text and
 * destroys the object.
 */
using DG.Tweening;
using ExtensionMethods;
using UnityEngine;

public class AttentionText : MonoBehaviour
{
	public GameObject TargetObject;
	public Vector3 TargetOffset;
	public Vector3 SelfOffset;
	public delegate void OnLookCallback();
    private OnLookCallback lookCallback;

	LineRenderer lineRenderer;

    const float AppearTime = .7f;
    const float FadeTime = .5f;
	/// <summary>
	/// Fraction of the line drawn toward the target, from 0 to 1, used by Update as the Lerp
	/// factor; tweened up over AppearTime and down over FadeTime.
	/// </summary>
	float tweenTime;

	TextMesh textMesh;
	public TextMesh Text => textMesh;

	Sequence activationSeq;
	public Sequence Seq => activationSeq;
	/// <summary>
	/// Held while the mesh shows nothing; a SetText call after Activate only shows on the next
	/// Activate.
	/// </summary>
	string originalText;

    public void SetText(string txt)
    {
		originalText = txt;
    }

	public Vector3 OriginalPosition { get; set; }

	void Start()
	{
		textMesh = GetComponent<TextMesh>();
		// Any text passed to SetText before Start runs is overwritten here by the authored mesh
		// text.
		originalText = textMesh.text;
		textMesh.text = string.Empty;
		
		lineRenderer = GetComponent<LineRenderer>();
	}

	public AttentionText Activate()
	{
		activationSeq = DOTween.Sequence();

		textMesh.text = originalText;
		// Alpha is zeroed first so the tween fades from invisible to opaque.
		textMesh.color = textMesh.color.CopyAndSetAlpha(0);
		activationSeq.Append(DOTween.ToAlpha(() => textMesh.color, 
											 x => textMesh.color = x,
											 1.0f, AppearTime));
		// This move is not part of activationSeq, so killing the sequence does not stop the rise.
		transform.DOMoveY(.5f, AppearTime).SetRelative();
		// The position the rise ends at, taken before the move starts: a label at y 1.2 gives y
		// 1.7.
		OriginalPosition = transform.position + new Vector3(0, .5f, 0); 

		tweenTime = 0.0f;
		activationSeq.Insert(0.0f, DOTween.To(() => tweenTime, 
											  x => tweenTime = x,
											  1.0f, AppearTime))
					 .OnComplete(() => 
							{
								// The callback is attached to the sequence, so the reference is
								// cleared once the whole sequence finishes.
								activationSeq = null;
							});
		
		lineRenderer.useWorldSpace = true;

		return this;
	}

	public AttentionText Activate( GameObject targetObj, bool TweenUpwards = true )
	{
		activationSeq = DOTween.Sequence();
		
		TargetObject = targetObj;

		textMesh.text = originalText;
		textMesh.color = textMesh.color.CopyAndSetAlpha(0);
		activationSeq.Append(DOTween.ToAlpha(() => textMesh.color,
		                                     x => textMesh.color = x,
		                                     1.0f, AppearTime));
		if (TweenUpwards)
			transform.DOMoveY(.5f, AppearTime).SetRelative();
		OriginalPosition = transform.position + new Vector3(0, .5f, 0); 

		tweenTime = 0.0f;
		activationSeq.Insert(0.0f, DOTween.To(() => tweenTime, 
		                                      x => tweenTime = x,
		                                      1.0f, AppearTime))
		             .OnComplete(() => 
		                         {
		                             activationSeq = null;
		                         });

		lineRenderer.useWorldSpace = true;

		return this;
	}

	public AttentionText Activate(GameObject targetObj, Vector3 targetOffset)
	{
		activationSeq = DOTween.Sequence();

		TargetObject = targetObj;
		TargetOffset = targetOffset;

		textMesh.text = originalText;
		textMesh.color = textMesh.color.CopyAndSetAlpha(0);
		// The sequence is still empty here, so inserting at 0 starts the fade at the same point as
		// Append would.
		activationSeq.Insert(0.0f, DOTween.ToAlpha(() => textMesh.color, 
											  x => textMesh.color = x,
											  1.0f, AppearTime))
					 .OnComplete(() => 
							{
								activationSeq = null;
							});
		transform.DOMoveY(.5f, AppearTime).SetRelative();
		OriginalPosition = transform.position + new Vector3(0, .5f, 0); 
		tweenTime = 0.0f;
		activationSeq.Insert(0.0f, DOTween.To(() => tweenTime, 
											  x => tweenTime = x,
											  1.0f, AppearTime));
		
		lineRenderer.useWorldSpace = true;

		return this;
	}

    public void Deactivate()
	{
		// Stops the appear tweens so they do not fight the fade tweens started below.
		activationSeq.Kill();

		DOTween.To(() => tweenTime,
				   x => tweenTime = x,
				   0.0f, FadeTime);

		DOTween.ToAlpha(() => textMesh.color,
						x => textMesh.color = x,
						0.0f, FadeTime)
		.OnComplete(() =>
					{
						Destroy(gameObject);
					});
	}

	/// <summary>
	/// Pulls the line back into the label but leaves the text visible and the object alive.
	/// </summary>
	public void CloseLine()
	{
		activationSeq.Kill();

		DOTween.To(() => tweenTime,
				   x => tweenTime = x,
				   0.0f, FadeTime);
	}

	public AttentionText OnLook(OnLookCallback callback)
	{
		// Only one callback is stored; a later call replaces the earlier one.
		lookCallback = callback;
		return this;
	}

	void Update()
	{
		if (!TargetObject) return;

		// SelfOffset is in the label's own axes, so the line's start turns with the label.
		Vector3 BasePos = transform.position
						+ transform.forward * SelfOffset.z
		                + transform.up * SelfOffset.y
		                + transform.right * SelfOffset.x;
		// With tweenTime at 0.5, the far end sits halfway between BasePos and the offset target.
		Vector3 TargetPos = Vector3.Lerp(BasePos,
										 TargetObject.transform.position + TargetOffset, 
                                         tweenTime);

		lineRenderer.SetPosition(0, BasePos);
		lineRenderer.SetPosition(1, TargetPos);

		Vector3 lookDir = OVRHandData.centerEye.position - transform.position;
		// Zeroing y keeps the label upright, turning it only about the vertical axis.
		lookDir.y = 0;
		transform.forward = -lookDir.normalized;

        // Angle between the eye's gaze and the direction to the label; under 20 degrees the
        // callback runs once and is cleared.
        float angle = Vector3.Angle(OVRHandData.centerEye.forward, transform.position - OVRHandData.centerEye.position);
		if (angle < 20)
		{
			lookCallback?.Invoke();
			lookCallback = null;
		}
	}
}
