/*
 * Loads four stored preferences into VR sliders at startup, fades the sliders and labels in or out
 * as the panel is hovered, and writes each slider change back to PlayerPrefs and the matching
 * audio or rumble manager. The started flag keeps the slide callbacks from acting until Start has
 * pushed stored values into the sliders. This way loading does not rewrite prefs or fire a rumble.
 * Holding a slider keeps the hover panel open until it is released.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class GameSettings : MonoBehaviour {
	public GameObject[] sliders;
	public TextMesh[] texts;
	public MenuHoverPanel hoverPanel;
	public MenuSpellHandBehavior leftHand;
	public MenuSpellHandBehavior rightHand;

	bool started;

	// Use this for initialization
	void Start () {
		// Keys are matched to sliders by index, so the sliders array must follow this order.
		string[] names = new string[4] {
			"BGM Volume", "SFX Volume", "Vibration Level", "Throw Threshold"
		};
		int i = 0;
		float defaultThreshold = PlayerPrefs.GetFloat ("Throw Threshold", 0.65f);
		foreach (var slider in sliders) {
			// The first argument reads names[i] before names[i++] advances the index, so the key
			// and the default check use the same entry. The threshold falls back to 0.65 when
			// unset; every other setting falls back to 1.
			slider.GetComponent<VRSlider> ().UpdateValue (PlayerPrefs.GetFloat (names [i], names [i++] == "Throw Threshold" ? defaultThreshold : 1f));
		}

		started = true;
	}
	
	// Update is called once per frame
	void Update () {
		// Update hoverpanel's position
		hoverPanel.overridePosition = Camera.main.transform.position + (transform.position - Camera.main.transform.position).normalized * 0.75f;
	}

	public void OnHovered() {
		foreach(var slider in sliders) {
			FadeInSlider (slider);
		}

		foreach(var text in texts) {
			DOTween.ToAlpha (() => text.color, x => text.color = x, 1f, 0.25f);
		}
	}

	public void OnUnHovered() {
		foreach(var slider in sliders) {
			FadeOutSlider (slider);
		}

		foreach(var text in texts) {
			DOTween.ToAlpha (() => text.color, x => text.color = x, 0f, 0.25f);
		}
	}

	void FadeInSlider(GameObject slider) {
		slider.GetComponent<BoxCollider> ().enabled = true;
		slider.transform.Find ("Bar").GetComponent<MeshRenderer> ().material.DOFade (1f, 0.25f);
		slider.transform.Find ("Meter").GetComponent<MeshRenderer> ().material.DOFade (1f, 0.25f);
		slider.transform.Find ("LeftArrow").GetComponent<MeshRenderer> ().material.DOFade (1f, 0.25f);
		// The VRSlider is enabled only when this last fade completes, so a slider cannot be
		// dragged while still fading in.
		slider.transform.Find ("RightArrow").GetComponent<MeshRenderer> ().material.DOFade (1f, 0.25f).onComplete = delegate {
			slider.GetComponent<VRSlider> ().enabled = true;
		};
	}

	void FadeOutSlider(GameObject slider) {
		// Input is disabled before the fade starts so it stops at once, and ForceUnhover clears
		// any hover still active.
		slider.GetComponent<VRSlider> ().enabled = false;
		slider.GetComponent<BoxCollider> ().enabled = false;
		slider.GetComponent<VRSlider> ().ForceUnhover ();
		slider.transform.Find ("Bar").GetComponent<MeshRenderer> ().material.DOFade (0f, 0.25f);
		slider.transform.Find ("Meter").GetComponent<MeshRenderer> ().material.DOFade (0f, 0.25f);
		slider.transform.Find ("LeftArrow").GetComponent<MeshRenderer> ().material.DOFade (0f, 0.25f);
		slider.transform.Find ("RightArrow").GetComponent<MeshRenderer> ().material.DOFade (0f, 0.25f);
	}

	public void OnBGMSlide(VRSlider slider) {
		if (!started)
			return;

		PlayerPrefs.SetFloat ("BGM Volume", slider.value);
		BGMManager.UpdateBGMVolume (slider.value);
	}

	public void OnSFXSlider(VRSlider slider) {
		if (!started)
			return;

		PlayerPrefs.SetFloat ("SFX Volume", slider.value);
		SFXManager.instance.SFXVolume = PlayerPrefs.GetFloat ("SFX Volume");
	}

	public void OnVibrationSlide(VRSlider slider) {
		if (!started)
			return;

		PlayerPrefs.SetFloat ("Vibration Level", slider.value);
		// A test rumble plays right away so the player feels the new strength.
		RFXManager.instance.SetRumblePower (slider.value);
		RFXManager.Rumble (RFXManager.OnHoverBallClip);
	}

	public void OnThresholdSlide(VRSlider slider) {
		if (!started)
			return;
		
		PlayerPrefs.SetFloat ("Throw Threshold", slider.value);
	}

	public void onSliderHeld() {
		hoverPanel.overrideHover = true;
	}

	public void onSliderReleased() {
		hoverPanel.overrideHover = false;
	}

	public void onThresholdSliderReleased(VRSlider slider) {
		hoverPanel.overrideHover = false;
		// A random spell goes to the hand opposite the one holding the slider, and that hand's
		// UpdateHand is set to false.
		if (slider.isLeftHand) {
			rightHand.AddRandomSpell();
			rightHand.GetComponent<MenuHandBehavior> ().UpdateHand = false;
		} else {
			leftHand.AddRandomSpell ();
			leftHand.GetComponent<MenuHandBehavior> ().UpdateHand = false;
		}
	}
}
