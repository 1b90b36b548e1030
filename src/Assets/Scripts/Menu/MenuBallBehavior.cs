/*
 * Drives one selectable menu orb: the player grabs it, drags it to a shared confirm ring, and
 * confirms by turning it upright inside the ring. Follow starts the drag and Return undoes it.
 * Update makes the orb chase the followed transform, snaps it into the ring as it gets close, and
 * runs the lock and confirmation animations. When the confirmation shrink finishes, HandleSelected
 * acts on `type`: it spawns two more orbs, plays the monolith transition and loads a scene, or
 * quits. The static AI/VS sphere references are shared by every instance, so a later confirmation
 * on any orb can also shrink them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using DG.Tweening;


public class MenuBallBehavior : MonoBehaviour {
	public Renderer myRenderer;
	public Transform confirmRing;
	public MeshRenderer eyeFade;
	/// <summary>
	/// Selects what a confirmation does in HandleSelected: 1 spawns the AI/VS orbs, 2, 3 and 4 load
	/// a scene, and any other value quits. Type 1 also gets a looping bounce, and it is the only
	/// value that skips the whole-menu shrink in Update.
	/// </summary>
	public int type = 0;
	
	/// <summary>
	/// Home position and scale recorded in Start; Return tweens back to them and Update scales
	/// toward 30% of startScale inside the ring.
	/// </summary>
	Vector3 startPosition;
	Vector3 startScale;
	
	/// <summary>
	/// Vector3.zero means "no override", so an override cannot place or scale an orb exactly at
	/// zero.
	/// </summary>
	[HideInInspector]
	public Vector3 overrideStartPosition = Vector3.zero;
	[HideInInspector]
	public Vector3 overrideStartScale = Vector3.zero;
	
	public Color normalColor;
	public Transform followObject;
	/// <summary>
	/// Lerp factor for following; it rises from 0 to 1 in 0.5 s (deltaTime * 2), and Follow resets
	/// it.
	/// </summary>
	float followValue;
	
	bool isHovering;
	/// <summary>
	/// Once true, Update stops following and only holds the ring's rotation at zero.
	/// </summary>
	[HideInInspector]
	public bool withinRange;
	
	/// <summary>
	/// Static so that a confirmation on any instance can shrink the orbs spawned by the type 1 orb.
	/// </summary>
	static GameObject aiSphere;
	static GameObject vsSphere;

	/// <summary>
	/// The ring is created in Update when the orb comes close. The arrow is looked up by name in
	/// Follow or Return before Update uses it.
	/// </summary>
	GameObject ring;
	GameObject arrow;
	/// <summary>
	/// Looping pulse of the confirm ring's quad; it starts on lock and is killed on unlock, on
	/// Return, and when type 1 is selected.
	/// </summary>
	Sequence cfmQuadSeq;
	float arrowTimer;
	/// <summary>
	/// Makes the lock animation and its sounds play once per entry instead of every frame.
	/// </summary>
	bool locked;
	Sequence bounceSequence;
	
	void Reset() {
		myRenderer = GetComponent<Renderer>();
	}
	
	// Use this for initialization
	void Start () {
		followValue = 0;
		arrowTimer = 0;
		
		isHovering = false;
		// Copies the values because an override may have been assigned right after Instantiate,
		// before this Start ran.
		if (overrideStartPosition == Vector3.zero) {
			startPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
		} else {
			startPosition = overrideStartPosition;
		}
		
		if (overrideStartScale == Vector3.zero) {
			startScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
		} else {
			startScale = overrideStartScale;
		}
		
		withinRange = false;
		
		locked = false;
		
		if (!confirmRing) {
			confirmRing = GameObject.Find("ConfirmRing").transform;
		}
		
		if (!eyeFade) {
			eyeFade = Camera.main.transform.Find("EyeFade").GetComponent<MeshRenderer>();
		}
		
		// Bounces between scale 0.65 and 0.75, one second each way, forever.
		if (type == 1) {
			bounceSequence = DOTween.Sequence();
			bounceSequence.Append(transform.DOScale(0.65f, 1f));
			bounceSequence.Append(transform.DOScale(0.75f, 1f));
			bounceSequence.SetLoops(-1, LoopType.Restart);
			bounceSequence.SetEase(Ease.InOutSine);
		}
	}
	
	void ChangeToGame() {
		SceneManager.LoadScene("Network 2");
	}
	
	void ChangeToAIGame() {
		SceneManager.LoadScene("The Arena");
	}
	
	void ChangeToTutorial() {
		SceneManager.LoadScene("TutorialV2");
	}
	
	/// <summary>
	/// Runs as the onComplete of the confirmation shrink sequence built in Update.
	/// </summary>
	void HandleSelected() {
		if (type == 1) { // Start Game Spheres
			// Instantiate
			aiSphere = Instantiate(Resources.Load("Prefabs/Menu/AISphere")) as GameObject;
			vsSphere = Instantiate(Resources.Load("Prefabs/Menu/VSSphere")) as GameObject;
			aiSphere.GetComponent<MenuBallBehavior>().overrideStartScale = new Vector3(0.75f, 0.75f, 0.75f);
			vsSphere.GetComponent<MenuBallBehavior>().overrideStartScale = new Vector3(0.75f, 0.75f, 0.75f);
			aiSphere.GetComponent<MenuBallBehavior>().overrideStartPosition = new Vector3(0.66f, 2.5f, 2.5f);
			vsSphere.GetComponent<MenuBallBehavior>().overrideStartPosition = new Vector3(-0.29f, 2.5f, 2.5f);
			SFXManager.PlayShieldActivated(aiSphere);
			SFXManager.PlayShieldActivated(vsSphere);

			// Make 2 more find their place
			aiSphere.transform.position = new Vector3(0.66f, 2f, 2.5f);
			vsSphere.transform.position = new Vector3(-0.29f, 2f, 2.5f);

			aiSphere.transform.DOMoveY(2.5f, 0.5f);
			aiSphere.transform.DOScale(0.75f, 0.5f);
			vsSphere.transform.DOMoveY(2.5f, 0.5f);
			vsSphere.transform.DOScale(0.75f, 0.5f);

			// Update turned the hand off on confirmation; it is turned back on here so the player
			// can pick one of the two new orbs.
			MenuHandBehavior.Enable = true;

			// Spreads the locks back to ±0.5 at 0.3 alpha and settles the quad at 0.2, so the ring
			// is ready for the next pick.
			GameObject confirmRing = GameObject.Find("ConfirmRing");
			Transform quad = confirmRing.transform.Find("Quad");
			Transform locks = confirmRing.transform.Find("Locks");
			locks.Find("Lock1")	.DOLocalMoveY(0.5f, 0.1f);
			locks.Find("Lock2")	.DOLocalMoveY(-0.5f, 0.1f);
			locks.Find("Lock3")	.DOLocalMoveX(-0.5f, 0.1f);
			locks.Find("Lock4")	.DOLocalMoveX(0.5f, 0.1f);
			locks.Find("Lock1").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);
			locks.Find("Lock2").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);
			locks.Find("Lock3").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);
			locks.Find("Lock4").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);

			cfmQuadSeq.Kill();
			quad.DOKill();
			quad.DOScale(0.2f, 0.5f).SetEase(Ease.InOutSine);
		} else if (type == 2) { // Online Game
			Transform monolith = GameObject.Find("Monolith").transform;
			Transform monoLeft = monolith.Find("Monolith_left");
			Transform monoRight = monolith.Find("Monolith_right");
			Transform monoPanel = monolith.Find("Monolith_panel");
			monolith.Find("Player_Light1").GetComponent<MeshRenderer>().material.DOFade(0.0f, 0.5f);
			monolith.Find("Firefly").GetComponent<ParticleSystem>().Stop();
			monolith.Find("Energy").GetComponent<ParticleSystem>().Stop();
			GameObject.Find("EnvironmentSmoke").GetComponent<ParticleSystem>().Stop();
			
			// Timeline: the two 0.05 s nudges end at 0.1 s. The inserted slide-outs run 0.5–2.0 s
			// and 0.525–2.025 s. Append then starts the dissolve at 2.025 s, and the move-towards
			// sound and Z move follow at 3.025–5.025 s. The eye fades in during 3.5–4.0 s and
			// darkens to black during 4.0–4.5 s. The scene loads when the sequence completes at
			// about 5.025 s.
			Sequence mySeq = DOTween.Sequence();
			mySeq.AppendCallback(() => 
				{
					MenuSounds.PlayMenuSFX(monoLeft.gameObject, MenuSounds.instance.MonolithMoveOut);
					MenuSounds.PlayMenuSFX(monoRight.gameObject, MenuSounds.instance.MonolithMoveOut);
				}
			);
			mySeq.Append(monoLeft.DOLocalMoveX(-0.005f, 0.05f).SetEase(Ease.InOutSine));
			mySeq.Append(monoRight.DOLocalMoveX(0.005f, 0.05f).SetEase(Ease.InOutSine));
			mySeq.Insert(0.5f, monoLeft.DOLocalMoveX(-1.5f, 1.5f).SetEase(Ease.InOutSine));
			mySeq.Insert(0.525f, monoRight.DOLocalMoveX(1.5f, 1.5f).SetEase(Ease.InOutSine));
			mySeq.Append(monoPanel.GetComponent<MeshRenderer>().material.DOFloat(0f, "_DissolveAmount", 1f));
			mySeq.AppendCallback(() => 
				{
					MenuSounds.PlayMenuSFX(monoLeft.gameObject, MenuSounds.instance.MonolithMoveTowards);
					MenuSounds.PlayMenuSFX(monoRight.gameObject, MenuSounds.instance.MonolithMoveTowards);
				}
			);
			mySeq.Append(monolith.DOLocalMoveZ(-2f, 2f).SetEase(Ease.InOutSine));
			// Move it closer to the eye
			mySeq.Insert(3.5f, eyeFade.material.DOFade(1.0f, 0.5f));
			mySeq.Insert(4f, eyeFade.material.DOColor(new Color(0f, 0f, 0f, 1f), 0.5f));
			
			mySeq.onComplete = ChangeToGame;
		} else if (type == 3) {// Arena
			Transform monolith = GameObject.Find("Monolith").transform;
			Transform monoLeft = monolith.Find("Monolith_left");
			Transform monoRight = monolith.Find("Monolith_right");
			Transform monoPanel = monolith.Find("Monolith_panel");
			monolith.Find("Player_Light1").GetComponent<MeshRenderer>().material.DOFade(0.0f, 0.5f);
			monolith.Find("Firefly").GetComponent<ParticleSystem>().Stop();
			monolith.Find("Energy").GetComponent<ParticleSystem>().Stop();
			GameObject.Find("EnvironmentSmoke").GetComponent<ParticleSystem>().Stop();
			
			// Same monolith timeline as the online branch; only the scene loaded on completion
			// differs.
			Sequence mySeq = DOTween.Sequence();
			mySeq.AppendCallback(() => 
				{
					MenuSounds.PlayMenuSFX(monoLeft.gameObject, MenuSounds.instance.MonolithMoveOut);
					MenuSounds.PlayMenuSFX(monoRight.gameObject, MenuSounds.instance.MonolithMoveOut);
				}
			);
			mySeq.Append(monoLeft.DOLocalMoveX(-0.005f, 0.05f).SetEase(Ease.InOutSine));
			mySeq.Append(monoRight.DOLocalMoveX(0.005f, 0.05f).SetEase(Ease.InOutSine));
			mySeq.Insert(0.5f, monoLeft.DOLocalMoveX(-1.5f, 1.5f).SetEase(Ease.InOutSine));
			mySeq.Insert(0.525f, monoRight.DOLocalMoveX(1.5f, 1.5f).SetEase(Ease.InOutSine));
			mySeq.Append(monoPanel.GetComponent<MeshRenderer>().material.DOFloat(0f, "_DissolveAmount", 1f));
			mySeq.AppendCallback(() => 
				{
					MenuSounds.PlayMenuSFX(monoLeft.gameObject, MenuSounds.instance.MonolithMoveTowards);
					MenuSounds.PlayMenuSFX(monoRight.gameObject, MenuSounds.instance.MonolithMoveTowards);
				}
			);
			mySeq.Append(monolith.DOLocalMoveZ(-2f, 2f).SetEase(Ease.InOutSine));
			// Move it closer to the eye
			mySeq.Insert(3.5f, eyeFade.material.DOFade(1.0f, 0.5f));
			mySeq.Insert(4f, eyeFade.material.DOColor(new Color(0f, 0f, 0f, 1f), 0.5f));
			
			mySeq.onComplete = ChangeToAIGame;
		} else if (type == 4) { // Tutorial
			Transform monolith = GameObject.Find("Monolith").transform;
			Transform monoLeft = monolith.Find("Monolith_left");
			Transform monoRight = monolith.Find("Monolith_right");
			Transform monoPanel = monolith.Find("Monolith_panel");
			monolith.Find("Player_Light1").GetComponent<MeshRenderer>().material.DOFade(0.0f, 0.5f);
			monolith.Find("Firefly").GetComponent<ParticleSystem>().Stop();
			monolith.Find("Energy").GetComponent<ParticleSystem>().Stop();
			GameObject.Find("EnvironmentSmoke").GetComponent<ParticleSystem>().Stop();
			
			// Same monolith timeline again, ending in the tutorial scene.
			Sequence mySeq = DOTween.Sequence();
			mySeq.AppendCallback(() => 
				{
					MenuSounds.PlayMenuSFX(monoLeft.gameObject, MenuSounds.instance.MonolithMoveOut);
					MenuSounds.PlayMenuSFX(monoRight.gameObject, MenuSounds.instance.MonolithMoveOut);
				}
			);
			mySeq.Append(monoLeft.DOLocalMoveX(-0.005f, 0.05f).SetEase(Ease.InOutSine));
			mySeq.Append(monoRight.DOLocalMoveX(0.005f, 0.05f).SetEase(Ease.InOutSine));
			mySeq.Insert(0.5f, monoLeft.DOLocalMoveX(-1.5f, 1.5f).SetEase(Ease.InOutSine));
			mySeq.Insert(0.525f, monoRight.DOLocalMoveX(1.5f, 1.5f).SetEase(Ease.InOutSine));
			mySeq.Append(monoPanel.GetComponent<MeshRenderer>().material.DOFloat(0f, "_DissolveAmount", 1f));
			mySeq.AppendCallback(() => 
				{
					MenuSounds.PlayMenuSFX(monoLeft.gameObject, MenuSounds.instance.MonolithMoveTowards);
					MenuSounds.PlayMenuSFX(monoRight.gameObject, MenuSounds.instance.MonolithMoveTowards);
				}
			);
			mySeq.Append(monolith.DOLocalMoveZ(-2f, 2f).SetEase(Ease.InOutSine));
			// Move it closer to the eye
			mySeq.Insert(3.5f, eyeFade.material.DOFade(1.0f, 0.5f));
			mySeq.Insert(4f, eyeFade.material.DOColor(new Color(0f, 0f, 0f, 1f), 0.5f));
			
			mySeq.onComplete = ChangeToTutorial;
		} else {
			Application.Quit();
		}
	}
	
	// Update is called once per frame
	void Update () {
		// After confirmation the orb no longer follows; only the ring's rotation is held.
		if (withinRange) {
			ring.transform.eulerAngles = new Vector3(0, 0, 0);
		} else if (followObject != null) {
			// The factor grows each frame. For example, after 0.25 s it is 0.5, and from 0.5 s on
			// the orb sits exactly on the followed transform.
			transform.position = Vector3.Lerp(transform.position, followObject.position, followValue);
			// Only the roll (z) is copied. The alignment check below reads it back.
			transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, followObject.eulerAngles.z);
			followValue = Mathf.Min(1, followValue + Time.deltaTime * 2);

			GameObject confirmRing = GameObject.Find("ConfirmRing");
			// Ring proximity is only checked once the orb has fully caught up with the hand.
			if (followValue >= 1) {
				// Squared distance, so the 0.8 threshold is a real distance of about 0.89.
				float dist = (this.confirmRing.position - transform.position).sqrMagnitude;
				if (dist <= 0.8f) {
					if (ring == null) {
						ring = Instantiate(Resources.Load("Prefabs/Menu/OrbRing")) as GameObject;
						ring.transform.DOScale(0.5f, 0.5f).SetEase(Ease.OutSine);
					}
					
					// Maps squared distance to 0..1. At 0.8 it gives 0, at 0.6 it gives 0.5, and
					// at 0.4 or closer it gives 1.
					float alpha = Mathf.Min(1, (0.8f-dist)*2.5f);
					GameObject cfmText = GameObject.Find("CfmText");
					cfmText.GetComponent<TextMesh>().color = new Color(1f, 1f, 1f, alpha);
					cfmText.transform.position = Vector3.Lerp(new Vector3(0.5f, 2.055f, cfmText.transform.position.z), new Vector3(0.55f, 2.055f, cfmText.transform.position.z), alpha);
					gameObject.transform.localScale = Vector3.Lerp(new Vector3(0.1f, 0.1f, 0.1f), startScale*0.3f, alpha);
					// With alpha at 1 the orb snaps to the ring's centre; in between it is pulled
					// part of the way.
					transform.position = Vector3.Lerp(transform.position, this.confirmRing.position, alpha);
					ring.transform.position = transform.position;
					ring.transform.eulerAngles = new Vector3(0, 0, transform.eulerAngles.z);

					// Cosine of the roll, clamped: 1 when upright and 0 from 90° to 270°. The
					// later > 0.99 test needs the roll within about 8° of zero. The quad's tint
					// alpha goes from 0.2 to 0.6.
					float tintAlpha = Mathf.Clamp01(Mathf.Cos((transform.eulerAngles.z)/180*Mathf.PI));
					Transform quad = confirmRing.transform.Find("Quad");
					quad.GetComponent<MeshRenderer>().material.SetVector("_TintColor", new Vector4(1, 1, 1, 0.2f + tintAlpha*0.4f));

					ring.transform.Find("Quad").localPosition = Vector3.Lerp(new Vector3(0.5f, 0f, 0f), new Vector3(0.75f, 0f, 0f), alpha);
					if (alpha >= 1) {
						Transform locks = confirmRing.transform.Find("Locks");
						if (!locked) {
							MenuSounds.PlayMenuSFX(gameObject, MenuSounds.instance.OrbEnteredCircle);
							locked = true;
							// Lock timeline: Lock1, Lock3, Lock2 and Lock4 slide to ±0.25 at 0,
							// 0.1, 0.2 and 0.3 s, each with a lock sound. The append then lands at
							// 0.4 s, so all four fade to full opacity together over 0.4–0.5 s.
							Sequence mySeq = DOTween.Sequence();
							mySeq.Append(locks.Find("Lock1").DOLocalMoveY(0.25f, 0.1f));
							mySeq.AppendCallback(() =>
								{
									MenuSFXManager.instance.PlayLockSound(gameObject);
								}
							);
							mySeq.Insert(0.1f, locks.Find("Lock3").DOLocalMoveX(-0.25f, 0.1f));
							mySeq.InsertCallback(0.1f, () =>
								{
									MenuSFXManager.instance.PlayLockSound(gameObject);
								}
							);
							mySeq.Insert(0.2f, locks.Find("Lock2").DOLocalMoveY(-0.25f, 0.1f));
							mySeq.InsertCallback(0.2f, () =>
								{
									MenuSFXManager.instance.PlayLockSound(gameObject);
								}
							);
							mySeq.Insert(0.3f, locks.Find("Lock4").DOLocalMoveX(0.25f, 0.1f));
							mySeq.InsertCallback(0.3f, () =>
								{
									MenuSFXManager.instance.PlayLockSound(gameObject);
								}
							);
							mySeq.Append(locks.Find("Lock1").GetComponent<MeshRenderer>().material.DOFade(1.0f, 0.1f));
							mySeq.Insert(0.4f, locks.Find("Lock2").GetComponent<MeshRenderer>().material.DOFade(1.0f, 0.1f));
							mySeq.Insert(0.4f, locks.Find("Lock3").GetComponent<MeshRenderer>().material.DOFade(1.0f, 0.1f));
							mySeq.Insert(0.4f, locks.Find("Lock4").GetComponent<MeshRenderer>().material.DOFade(1.0f, 0.1f));
							cfmQuadSeq = DOTween.Sequence();
							cfmQuadSeq.Append(quad.DOScale(0.3f, 0.5f).SetEase(Ease.InOutSine));
							cfmQuadSeq.Append(quad.DOScale(0.2f, 0.5f).SetEase(Ease.InOutSine));
							cfmQuadSeq.SetLoops(-1, LoopType.Restart);
						}
					} else if (locked) {
						Transform locks = confirmRing.transform.Find("Locks");
						locks.Find("Lock1")	.DOLocalMoveY(0.5f, 0.1f);
						locks.Find("Lock2")	.DOLocalMoveY(-0.5f, 0.1f);
						locks.Find("Lock3")	.DOLocalMoveX(-0.5f, 0.1f);
						locks.Find("Lock4")	.DOLocalMoveX(0.5f, 0.1f);
						locks.Find("Lock1").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);
						locks.Find("Lock2").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);
						locks.Find("Lock3").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);
						locks.Find("Lock4").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);
						cfmQuadSeq.Kill();
						quad.DOKill();
						quad.DOScale(0.2f, 0.5f).SetEase(Ease.InOutSine);
						 
						locked = false;
					}

					// Confirmation needs both full alignment (alpha 1) and an upright roll.
					withinRange = tintAlpha > 0.99f && alpha >= 1;

					// This block runs only in the frame withinRange becomes true; from then on
					// Update takes the first branch.
					if (withinRange) {
						// Disable Menu Hand
						MenuHandBehavior.Enable = false;
						MenuHandBehavior.orb = null;
						MenuSounds.PlayMenuSFX(gameObject, MenuSounds.instance.MenuConfirmation);

						// Within shrinkSeq, after its 1.5 s delay, the base quad shrinks over 0–1
						// s and the ring over 1–2 s. The orb and its ring shrink over 2.5–3.5 s.
						// When the menu-wide shrink is added, it ends at 4.5 s, so HandleSelected
						// runs about 6 s after confirmation.
						const float FADE_TIME = 1f;
						Transform confirmQuad = ring.transform.Find("Quad");
						Sequence mySeq = DOTween.Sequence();
						mySeq.Append(confirmQuad.DOScale(1f, FADE_TIME));
						mySeq.Append(confirmQuad.DOScale(0f, FADE_TIME));
						mySeq.SetEase(Ease.InOutSine);

						Sequence shrinkSeq = DOTween.Sequence();
						shrinkSeq.SetDelay(1.5f);
						shrinkSeq.Append(quad.DOScale(0, FADE_TIME));
						shrinkSeq.Append(confirmRing.transform.DOScale(0, FADE_TIME));

						shrinkSeq.Insert(2.5f, gameObject.transform.DOScale(0, FADE_TIME));
						shrinkSeq.Insert(2.5f, ring.transform.DOScale(0, FADE_TIME));

						// Type 1 keeps the rest of the menu up so one of the spawned orbs can be
						// picked.
						if (type > 1 || type == 0) { // 1 is play, 0 is back
							// Stops the play orb's bounce so it cannot keep setting that orb's
							// scale while it shrinks.
							GameObject.Find("PlaySphere").GetComponent<MenuBallBehavior>().bounceSequence.Kill();
							shrinkSeq.InsertCallback(2.5f, () => 
								{
									MenuSounds.PlayMenuSFX(gameObject, MenuSounds.instance.OrbsShrink);
								}
							);
							shrinkSeq.Insert(2.5f, GameObject.Find("ExitSphere").transform.DOScale(0, FADE_TIME*2));
							shrinkSeq.Insert(2.5f, GameObject.Find("TutorialSphere").transform.DOScale(0, FADE_TIME*2));
							shrinkSeq.Insert(2.5f, GameObject.Find("PlaySphere").transform.DOScale(0, FADE_TIME*2));
							// These only exist if the type 1 orb was confirmed earlier.
							if (aiSphere) {
								shrinkSeq.Insert(2.5f, aiSphere.transform.DOScale(0, FADE_TIME*2));
							}
							if (vsSphere) {
								shrinkSeq.Insert(2.5f, vsSphere.transform.DOScale(0, FADE_TIME*2));
							}
							shrinkSeq.Insert(2.5f, cfmText.GetComponent<MeshRenderer>().material.DOFade(0, FADE_TIME));
							shrinkSeq.Insert(2.5f, GameObject.Find("StatsPanelBillboard").transform.DOScale(0, FADE_TIME));
							shrinkSeq.Insert(2.5f, GameObject.Find("HelpPanelBillboard").transform.DOScale(0, FADE_TIME));
							shrinkSeq.Insert(2.5f, GameObject.Find("SettingsPanel").transform.DOScale(0, FADE_TIME));
							shrinkSeq.Insert(2.5f, GameObject.Find("CreditsPanelBillboard").transform.DOScale(0, FADE_TIME));
						}

						// The getter and setter re-read the TextMesh colour each step, so only
						// alpha is tweened, from its current colour to 0.
						DOTween.ToAlpha(
							() => cfmText.GetComponent<TextMesh>().color,
							x => cfmText.GetComponent<TextMesh>().color = x,
							0f, 0.5f);
						DOTween.ToAlpha(
							() => GameObject.Find("CfmTextShadow").GetComponent<TextMesh>().color,
							x => GameObject.Find("CfmTextShadow").GetComponent<TextMesh>().color = x,
							0f, 0.5f);
						
						shrinkSeq.SetEase(Ease.InOutSine);

						shrinkSeq.onComplete = HandleSelected;

						GameObject.Find("MenuConfirmEffect").GetComponent<ParticleSystem>().Play();

					}
				} else if (ring != null) {
					ring.transform.DOKill();
					ring.transform.DOScale(0f, 0.1f).SetEase(Ease.InSine);
					Destroy(ring, 1.1f);
					ring = null;
					
					GameObject cfmText = GameObject.Find("CfmText");
					cfmText.GetComponent<TextMesh>().color = new Color(1f, 1f, 1f, 0f);
					cfmText.transform.position = new Vector3(0.2f, 1.5f, cfmText.transform.position.z);
				}
			}
			
			// The arrow sits between the orb and the ring, 0.2 to 0.3 from the orb, pulsing as
			// sin²(π·t) with a 1 s period. For example, at t = 0.5 it is at 0.3. Its alpha is half
			// the squared distance, so it fades as the orb nears the ring.
			Vector3 direction = confirmRing.transform.position - transform.position;
			arrow.transform.position = transform.position + direction.normalized*(Mathf.Pow(Mathf.Sin(arrowTimer*Mathf.PI), 2f)*0.1f+0.2f);
			arrow.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, direction.sqrMagnitude/2f);
			// Removing the component along the pointing direction leaves an up vector toward the
			// eye, so the arrow faces the viewer while aiming at the ring.
			Vector3 to = OVRHandData.centerEye.transform.position - arrow.transform.position;
			to.Normalize();
			to -= Vector3.Project(to, direction.normalized);
			arrow.transform.LookAt(confirmRing.transform.position, to);
			arrowTimer += Time.deltaTime;
			// Wraps the timer to keep it in [0, 1).
			if (arrowTimer > 1) {
				arrowTimer -= 1;
			}
			// Stretches the join line from the ring to the orb every frame.
			LineRenderer line = confirmRing.transform.Find("JoinLine").GetComponent<LineRenderer>();
			line.SetPosition(0, confirmRing.transform.position);
			line.SetPosition(1, transform.position);
		}
	}
	
	/// <summary>
	/// Rim colour feedback only; UnHover restores normalColor.
	/// </summary>
	public void Hover() {
		isHovering = true;
		myRenderer.material.SetVector("_RimColor", new Vector4(1, 0.86f, 0, 1));
	}
	public void UnHover() {
		isHovering = false;
		myRenderer.material.SetVector("_RimColor", normalColor);
	}
	
	/// <summary>
	/// Reverses Follow. The orb flies home, the ring, prompt, line and arrow are hidden, and any
	/// lock is released.
	/// </summary>
	public void Return() {
		followObject = null;
		transform.DOMove(startPosition, 0.5f).SetEase(Ease.OutQuad);
		gameObject.layer = LayerMask.NameToLayer("Blue Orbs");
			
		if (ring != null) {
			ring.transform.DOScale(0f, 0.1f).SetEase(Ease.InSine);
			Destroy(ring, 1.1f);
			ring = null;
		}
		
		GameObject cfmText = GameObject.Find("CfmText");
		cfmText.GetComponent<TextMesh>().color = new Color(1f, 1f, 1f, 0f);
		cfmText.transform.position = new Vector3(0.2f, 1.5f, cfmText.transform.position.z);

		GameObject confirmRing = GameObject.Find("ConfirmRing");
		confirmRing.transform.DOScale(0f, 1f).SetEase(Ease.OutSine);
		confirmRing.GetComponent<MeshRenderer>().material.DOFade(0f, 1f);

		LineRenderer line = confirmRing.transform.Find("JoinLine").GetComponent<LineRenderer>();
		line.SetPosition(0, Vector3.zero);
		line.SetPosition(1, Vector3.zero);

		GameObject cfmTextShadow = GameObject.Find("CfmTextShadow");
		cfmTextShadow.GetComponent<TextMesh>().color = new Color(0.25f, 0.25f, 0.25f, 0f);

		// Follow killed the bounce, so the type 1 orb restarts it after its scale is back.
		gameObject.transform.DOScale(startScale, 0.2f).onComplete =
			() =>
			{
				if (type == 1) {
					bounceSequence = DOTween.Sequence();
					bounceSequence.Append(transform.DOScale(0.65f, 1f));
					bounceSequence.Append(transform.DOScale(0.75f, 1f));
					bounceSequence.SetLoops(-1, LoopType.Restart);
					bounceSequence.SetEase(Ease.InOutSine);
				}
			};
			
		if (!arrow) {
			arrow = GameObject.Find("DirectedArrow");
		}
		
		arrow.GetComponent<MeshRenderer>().enabled = false;
		
		// Same unlock as in Update, so the ring is left unlocked for the next grab.
		if (locked) {
			Transform locks = confirmRing.transform.Find("Locks");
			locks.Find("Lock1")	.DOLocalMoveY(0.5f, 0.1f);
			locks.Find("Lock2")	.DOLocalMoveY(-0.5f, 0.1f);
			locks.Find("Lock3")	.DOLocalMoveX(-0.5f, 0.1f);
			locks.Find("Lock4")	.DOLocalMoveX(0.5f, 0.1f);
			locks.Find("Lock1").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);
			locks.Find("Lock2").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);
			locks.Find("Lock3").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);
			locks.Find("Lock4").GetComponent<MeshRenderer>().material.DOFade(0.3f, 0.1f);
			cfmQuadSeq.Kill();
			locked = false;
		}
		SFXManager.PlayDiscard(gameObject);
	}
	
	/// <summary>
	/// Starts a drag; Update does the actual following while followObject is set.
	/// </summary>
	public void Follow(Transform other) {
		followObject = other;
		// Clears running tweens on this transform so bounce or return tweens don't fight Update's
		// per-frame positioning.
		transform.DOKill();
		gameObject.layer = LayerMask.NameToLayer("Mergable Element Orbs");
		followValue = 0;

		GameObject confirmRing = GameObject.Find("ConfirmRing");
		confirmRing.transform.DOScale(0.75f, 1f).SetEase(Ease.OutSine);
		confirmRing.GetComponent<MeshRenderer>().material.DOFade(1f, 1f);

		GameObject cfmTextShadow = GameObject.Find("CfmTextShadow");
		cfmTextShadow.GetComponent<TextMesh>().color = new Color(0.25f, 0.25f, 0.25f, 0.5f);
		// 0.1 matches the scale Update uses at zero alpha, so entering ring range does not make
		// the orb jump in size.
		gameObject.transform.DOScale(0.1f, 0.2f);
		
		if (!arrow) {
			arrow = GameObject.Find("DirectedArrow");
		}
		
		arrow.GetComponent<MeshRenderer>().enabled = true;
		
		SFXManager.PlayGrab(gameObject);

		// Only the type 1 orb creates this sequence, so it is null for the other orbs.
		if (bounceSequence != null) {
			bounceSequence.Kill(true);
		}
	}
}
