/*
 * Plays the appear and disappear animations of a panel button built from a plane, several border
 * meshes, a wing, a header panel and a button object, using DOTween sequences. FadeIn dissolves
 * the plane and its border in, then slides the side borders back to their rest positions and fades
 * in the trims. When the top/bottom fade ends, it places and shows the button and runs the
 * caller's callback. FadeOut runs roughly the reverse. Both can run on unscaled time so they play
 * while the game is paused, and both play a sound half a second in.
 */
using UnityEngine;
using DG.Tweening;

public class GameButtonUI : MonoBehaviour
{

    public float yOffset = .5f;
    public float zOffset = 2f;

	public bool FadeOnStart = false;

	public GameObject Button_Pos;
    /// <summary>
    /// Plane, border
    /// </summary>
    public GameObject plane, planeBorder;
    public GameObject leftBorder, rightBorder, buttonBorder;
    public GameObject wing;

    public GameObject topBottomBorder;

	public GameObject headerPanel;

    public GameObject Button;
    // Use this for initialization
    void Start()
    {
        // fade in
        
           if(FadeOnStart) FadeIn(()=> { }, 2);
        
        // When a Follow component is attached, its vertical offset is set to -0.5.
        if (GetComponent<Follow>())
        {
            GetComponent<Follow>().OffsetYBy = -0.5f;
        }

    }

    // Update is called once per frame
    void Update()
    {

    }

	public void FadeIn(TweenCallback fn, float dur = 1f, bool tweenInPauseMode = false)
	{

		Vector3 leftBorderPos = leftBorder.transform.localPosition, rightBorderPos = rightBorder.transform.localPosition;
		// The rest positions were saved above so the borders can tween back to them. Each border
		// now starts at the opposite edge, e.g. plane scale x 2 puts the left border at 1 and the
		// right at -1, so the two cross over as they move home.
		Vector3 planeScale = plane.transform.localScale;

		// move borders to the edge from center
        leftBorder.transform.localPosition = new Vector3(planeScale.x*0.5f, leftBorder.transform.localPosition.y, leftBorder.transform.localPosition.z);
        rightBorder.transform.localPosition = new Vector3(planeScale.x*-0.5f, rightBorder.transform.localPosition.y, rightBorder.transform.localPosition.z);

        Sequence s = DOTween.Sequence();

        // fade in plane
        s.Append((plane.GetComponent<MeshRenderer>().material.DOFloat(0, "_DissolveAmount", dur)).SetUpdate(tweenInPauseMode));
        // The plane and border materials run their dissolve and glow tweens together from time 0
        // to dur.
        s.Insert(0, (plane.GetComponent<MeshRenderer>().material.DOFloat(0,"_GlowSize", dur).SetUpdate(tweenInPauseMode)));
        
		s.Insert(0, (planeBorder.GetComponent<MeshRenderer>().material.DOFloat(0, "_DissolveAmount", dur).SetUpdate(tweenInPauseMode)));
        s.Insert(0, (planeBorder.GetComponent<MeshRenderer>().material.DOFloat(0, "_GlowSize", dur).SetUpdate(tweenInPauseMode)));

        // fade in borders
        s.Insert(dur, leftBorder.transform.DOLocalMove(leftBorderPos, dur * 0.5f).SetUpdate(tweenInPauseMode));
        // The border phase starts at dur, once the dissolve ends, and lasts dur/2; with dur 2 it
        // runs from 2s to 3s.
        s.Insert(dur, leftBorder.GetComponent<MeshRenderer>().material.DOFade(1, dur * 0.5f).SetUpdate(tweenInPauseMode));

        s.Insert(dur, rightBorder.transform.DOLocalMove(rightBorderPos, dur * 0.5f).SetUpdate(tweenInPauseMode));
        s.Insert(dur, rightBorder.GetComponent<MeshRenderer>().material.DOFade(1, dur * 0.5f).SetUpdate(tweenInPauseMode));

        // The wing starts later, at 1.25 dur, so with dur 2 it fades from 2.5s to 3.5s.
        s.Insert(dur*1.25f,wing.GetComponent<MeshRenderer>().material.DOFade(1, dur*0.5f).SetUpdate(tweenInPauseMode));
        s.Insert(dur, topBottomBorder.GetComponent<MeshRenderer>().material.DOFade(1, dur * 0.5f).SetUpdate(tweenInPauseMode));
        // The button is revealed and fn runs when this fade ends at 1.5 dur, before the sequence
        // as a whole finishes.
        s.Insert(dur, topBottomBorder.GetComponent<MeshRenderer>().material.DOFade(1, dur * 0.5f).SetUpdate(tweenInPauseMode).OnComplete(delegate()
        {
            // enable button
            Button.SetActive(true);
            Button.GetComponent<VRButton>().Reset();
            // move button to pos
            Button.transform.position = Button_Pos.transform.position;
            // rotate to same as plane
            Vector3 eulerAngles = plane.transform.rotation.eulerAngles;
            Button.transform.rotation = Quaternion.Euler(eulerAngles);
            // fade in button
            Button.GetComponent<MeshRenderer>().material.DOFade(1, dur/4f).SetUpdate(tweenInPauseMode);

            fn();
        }));

		// The button border starts fading at 1.1 dur, slightly after the side borders.
		s.Insert(dur * 1.1f, buttonBorder.GetComponent<MeshRenderer>().material.DOFade(1, dur/4f).SetUpdate(tweenInPauseMode));
        // Append places this after everything before it, which ends at 1.75 dur with the wing, so
        // with dur 2 the header scales from 3.5s.
        s.Append(headerPanel.transform.DOScaleY(0.4f, 0.4f));
        if (tweenInPauseMode)
            s.SetUpdate(true);

		// An empty nested sequence on unscaled time fires at 0.5s, whatever dur is, and plays the
		// appear sound.
		s.Insert(0.5f, DOTween.Sequence().SetDelay(0.01f).SetUpdate(true).OnComplete(delegate (){
			
			SFXManager.PlaySFX(this.gameObject, SFXManager.instance.ButtonAppearSFX);
		}));
    }

	/// <summary>
	/// The trims fade over the first half of duration, then the borders, wing and button fade over
	/// a quarter while the plane dissolves back to 1 over the full duration, ending at 1.5
	/// duration.
	/// </summary>
	public void FadeOut(float duration, bool tweenInPauseMode = false, TweenCallback onTweenFinish = null)
	{

        Vector3 planeScale = plane.transform.localScale;
        // sequence of fade out
        Sequence s = DOTween.Sequence();
        s.Insert(0, topBottomBorder.GetComponent<MeshRenderer>().material.DOFade(0, duration * 0.5f).SetUpdate(tweenInPauseMode));
		s.Insert(0, topBottomBorder.GetComponent<MeshRenderer>().material.DOFade(0, duration * 0.5f).SetUpdate(tweenInPauseMode));

		s.Insert(duration * 0.5f, buttonBorder.GetComponent<MeshRenderer>().material.DOFade(0, duration / 4f).SetUpdate(tweenInPauseMode));

		s.Insert(duration * 0.5f, leftBorder.GetComponent<MeshRenderer>().material.DOFade(0, duration / 4f).SetUpdate(tweenInPauseMode));
		s.Insert(duration * 0.5f, rightBorder.GetComponent<MeshRenderer>().material.DOFade(0, duration / 4f).SetUpdate(tweenInPauseMode));

		s.Insert(duration * 0.5f, wing.GetComponent<MeshRenderer>().material.DOFade(0,  duration / 4f).SetUpdate(tweenInPauseMode));

		s.Insert(duration * 0.5f, Button.GetComponent<MeshRenderer>().material.DOFade(0, duration / 4f).SetUpdate(tweenInPauseMode));
		// This runs as soon as the sequence is built, not when the button's fade ends.
		Button.SetActive(false);

        s.Insert(duration * 0.5f, (plane.GetComponent<MeshRenderer>().material.DOFloat(1, "_DissolveAmount", duration).SetUpdate(tweenInPauseMode)));
        s.Insert(duration * 0.5f, (plane.GetComponent<MeshRenderer>().material.DOFloat(1, "_GlowSize", duration).SetUpdate(tweenInPauseMode)));

		s.Insert(duration * 0.5f, (planeBorder.GetComponent<MeshRenderer>().material.DOFloat(1, "_DissolveAmount", duration).SetUpdate(tweenInPauseMode)));
        // Insert returns the sequence, so this OnComplete belongs to the whole sequence; a null
        // onTweenFinish is skipped.
        s.Insert(duration * 0.5f, (planeBorder.GetComponent<MeshRenderer>().material.DOFloat(1, "_GlowSize", duration).SetUpdate(tweenInPauseMode))).OnComplete(delegate ()
            {
                if (onTweenFinish != null)
                    onTweenFinish();
            });

		// The header shrinks over a fixed 0.4s starting at time 0, whatever duration is.
		s.Insert(0, headerPanel.transform.DOScaleY(0f, 0.4f));

        if (tweenInPauseMode)
			s.SetUpdate(true);

		s.Insert(0.5f, DOTween.Sequence().SetDelay(0.01f).SetUpdate(true).OnComplete(delegate (){
			SFXManager.PlaySFX(this.gameObject, SFXManager.instance.ButtonDisappearSFX);
		}));
	}

	public void HideModel(){
		// Deactivates the child named "EnemyVari_04" under the header panel.
		headerPanel.transform.Find("EnemyVari_04").gameObject.SetActive(false);
	}

}
