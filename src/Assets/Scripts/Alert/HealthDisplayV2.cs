/*
 * A health display that floats beside the Lower transform: each frame it turns its front panel
 * toward the OVRHandData.centerEye transform and, at low health, ripples the bracelet's 20 bar
 * segments. TakeDamage is the entry point: it clamps HealthValue to 0–100, rewrites the percentage
 * text and starts a heal, damage or death animation. All three animations share DamageSequence,
 * killing the running one before building the next, so a new hit replaces an unfinished animation.
 * Damage also starts a timed text-scramble chain through Invoke and spawns a floating alert in
 * front of the camera. Start must run before TakeDamage, because it finds the child transforms and
 * creates the first sequence.
 */
using DG.Tweening;
using ExtensionMethods;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HealthDisplayV2 : MonoBehaviour
{
	public AudioClip DamagedVibration;
	public GameObject HealthAlertPrefab;
	/// <summary>
	/// Spawned alerts; each one removes itself here when its last fade ends.
	/// </summary>
	List<GameObject> HealthAlertList = new List<GameObject>();
	Transform LeftHand;
	Transform FrontDisplay;
	Transform FrontText;
	/// <summary>
	/// Scramble frame counter that ChangeHealthText steps from 0 to 4; DoDamageAnimation resets it
	/// to 0.
	/// </summary>
	int FrontTextIndex;
	public float HealthValue;
	Transform LowerTransform;
	Transform BraceletTransform;
	float waveTimer;
	public float Percentage;

	private void Start()
	{
		// These lookups go by name, so the hierarchy needs DisplayFront (with Bracelet and Health
		// children) and Lower, or later frames throw null references.
		FrontDisplay = transform.Find("DisplayFront");
		BraceletTransform = FrontDisplay.Find("Bracelet");
		FrontText = FrontDisplay.Find("Health");
		LowerTransform = transform.Find("Lower");

		HealthValue = 100.0f;
		waveTimer = 0.0f;

		DamageSequence = DOTween.Sequence();
		// Rest depth of the first segment, used as the base depth for every segment when the heal
		// stretch springs back.
		BarOriginalZ = BraceletTransform.GetChild(0).localScale.z;
	}

	void SetHealthBarColor(int index, Color col)
	{
		Material m = BraceletTransform.GetChild(index).GetComponent<MeshRenderer>().material;
		m.color = col;
	}

	Color GetHealthColor(float healthPercentage)
	{
		// Clamps to 0–1.5 and maps that to hue degrees level*145: 0 gives hue 0, 0.5 gives 72.5°,
		// 1.0 gives 145° and 1.5 gives 217.5°.
		float HealthLevel = healthPercentage > 1.5f ? 1.5f : healthPercentage < 0.0f ? 0.0f : healthPercentage;
		return Color.HSVToRGB(HealthLevel * 145.0f / 360.0f, 0.62f, 0.9f);
	}

	private void Update()
	{
		//Front Update

		Vector3 playerDirection = (OVRHandData.centerEye.transform.position - LowerTransform.position).normalized;
		// Projecting onto Lower's up and right axes drops the forward part, so the panel only
		// turns about Lower.forward, which stays its up vector.
		Vector3 upDirection = Vector3.Project(playerDirection, LowerTransform.up);
		Vector3 rightDirection = Vector3.Project(playerDirection, LowerTransform.right);
		Vector3 lookDirection = (upDirection + rightDirection).normalized;

		FrontDisplay.rotation = Quaternion.LookRotation(-lookDirection, LowerTransform.forward);

		// Sits 3 cm out from Lower on the side facing the player.
		FrontDisplay.position = LowerTransform.position + (lookDirection * 0.03f);

		UpdateDamageAnimation();
		UpdateWave();
	}

	void UpdateDamageAnimation()
	{
	}

	void UpdateWave()
	{
		// Ripples only while health is above 0 and below 25. At health 10, aliveProgress is 0.9
		// and speed is 0.2 + 0.81*0.04 = 0.2324 radians per frame; each segment is 0.5 radians out
		// of phase with the one before it.
		if (HealthValue <= 0.0f)
			return;

		if (HealthValue >= 25.0f)
			return;

		float aliveProgress = 1.0f - HealthValue * 0.01f;
		float waveHeight		= 0.03f * 0.01f;
		float twistPerHelathBar		= 0.5f;
		float speed					= 0.2f + aliveProgress * aliveProgress * 0.04f;
		// Assumes Bracelet has at least 20 children; this holds for every 20-segment loop below.
		for (int i = 0; i < 20; ++i)
		{
			Transform child = BraceletTransform.GetChild(i);
			child.localPosition = child.localPosition.ChangeY(Mathf.Cos(waveTimer + i * twistPerHelathBar) * waveHeight);
		}
		waveTimer += speed;
	}

	private void UpdateAlerts()
	{
	}

	void ChangeHealthText()
	{
		// Each call shows one frame, bumps the index and calls itself again 0.075 s later. Started
		// 0.5 s after a hit, frames 0–3 appear at 0.5, 0.575, 0.65 and 0.725 s, and the real value
		// appears at 0.8 s, which ends the chain.
		if (FrontTextIndex == 0)
			FrontText.GetComponent<TextMesh>().text = "!" + HealthValue + @"\";
		if (FrontTextIndex == 1)
			FrontText.GetComponent<TextMesh>().text = "@%" + HealthValue;
		if (FrontTextIndex == 2)
			FrontText.GetComponent<TextMesh>().text = HealthValue + "#<";
		if (FrontTextIndex == 3)
			FrontText.GetComponent<TextMesh>().text = "#" + @"\" + "!%";
		if (FrontTextIndex == 4)
		{
			FrontText.GetComponent<TextMesh>().text = Mathf.CeilToInt(HealthValue).ToString() + "%";
			return;
		}
		FrontTextIndex++;

		Invoke("ChangeHealthText", 0.075f);
	}

	public void TakeDamage(float damage)
	{
		// Once health hits zero, every later call returns here, heals included.
		if (HealthValue <= 0.0f)
			return;

		// Negative damage heals: 90 - (-20) = 110, which is capped to 100.
		HealthValue -= damage;
		if (HealthValue > 100.0f)
			HealthValue = 100.0f;
		HealthValue = HealthValue < 0.0f ? 0.0f : HealthValue;

		FrontText.GetComponent<TextMesh>().text = Mathf.CeilToInt(HealthValue).ToString() + "%";

		// Zero damage also takes the heal path.
		if (damage <= 0.0f)
			DoHealAnimation();
		else if(HealthValue <= 0.0f)
			DoDeathAnimation();
		else
			DoDamageAnimation();
    }

	Sequence DamageSequence;
	float BarOriginalZ;
	void DoDeathAnimation()
	{
		float swingTime = 0.1f;
		float stopTime = 0.2f;
		float endTime = 2;
		FrontText.GetComponent<TextMesh>().text = "DEFEATED";
		// Stops a pending scramble frame from overwriting "DEFEATED".
		CancelInvoke("ChangeHealthText");

		DamageSequence.Kill();
		DamageSequence = DOTween.Sequence();
		DamageSequence.Append(
			BraceletTransform.DOScaleX(3.5f, swingTime)
			);

		// The bar springs to 3.5 wide in 0.1 s, then eases back to 2.5 over 2.3 s. Meanwhile each
		// segment turns the colour for level 0.05 and, from 0.3 s on, fades to alpha 0.
		DamageSequence.Append(
			BraceletTransform.DOScaleX(2.5f, endTime + swingTime + stopTime)
			);

		Color col = GetHealthColor(0.05f);
		for (int i = 0; i < 20; ++i)
		{
			Transform child = BraceletTransform.GetChild(i);
			Material m = child.GetComponent<MeshRenderer>().material;
			DamageSequence.Insert(0.0f,
				m.DOColor(col, swingTime)
				);
			DamageSequence.Insert(swingTime + stopTime,
				m.DOColor(col.CopyAndSetAlpha(0.0f), endTime)
				);
			// Flattens any ripple; UpdateWave returns early at zero health, so it stays flat.
			child.localPosition = child.localPosition.ChangeY(0.0f);
		}
		DamageSequence.Insert(0.0f,
			FrontText.DOLocalMoveZ(-0.065f, swingTime)
			);
		DamageSequence.Insert(swingTime,
			FrontText.DOScale(0.0f, endTime)
			);
		DamageSequence.Insert(swingTime,
			FrontText.DOLocalMoveZ(0.0f, endTime)
			);

		// This rotation runs outside DamageSequence, so killing that sequence does not stop it.
		BraceletTransform.DOLocalRotate(new Vector3(0, 200, 0), 2.0f, RotateMode.Fast).SetRelative().SetDelay(swingTime + stopTime);

		SFXManager.PlayDamaged(gameObject);
	}

	void DoHealAnimation()
	{
		float progress = HealthValue / 100.0f;
		// The count of fully lit segments, truncated: 47 health gives 0.47*20 = 9.4, so segments
		// 0–8 are lit.
		int ceilHealthBarAmount = (int)(progress * 20);
		float swingTime	 = 0.1f;
		float barStretch = 0.03f * 0.01f;
		float twistPerHelathBar = 0.3f;

		DamageSequence.Kill();
		DamageSequence = DOTween.Sequence();
		DamageSequence.Append(BraceletTransform.DOScaleX(2.7f, swingTime));
		DamageSequence.Append(BraceletTransform.DOScaleX(2.5f, swingTime));

		// The flash uses a colour one tenth of the range greener, capped at 1, then settles on the
		// colour for current health.
		float flashLevel = progress + 0.1f;
		flashLevel = flashLevel > 1.0f ? 1.0f : flashLevel;
		Color col = GetHealthColor(flashLevel);
		
		Color col2 = GetHealthColor(progress);
		// From 25 health up UpdateWave no longer runs, so leftover ripple offsets are cleared
		// here.
		bool repsetYByZero = progress >= 0.25f ? true : false;
		for (int i = 0; i < 20; ++i)
		{
			Transform child = BraceletTransform.GetChild(i);
			if (i < 10)
			{
				DamageSequence.Insert(0.0f,
					child.DOScaleZ(BarOriginalZ + barStretch, swingTime)
					);
			}
			else
			{
				DamageSequence.Insert(0.0f,
					child.DOScaleZ(BarOriginalZ + barStretch, swingTime)
					);
			}
			DamageSequence.Insert(swingTime,
				child.DOScaleZ(BarOriginalZ, swingTime)
				);
			Material m = child.GetComponent<MeshRenderer>().material;
			// Unlit segments dim with distance past the lit count. With 9 lit, segment 12 flashes
			// at 0.3 - 3*0.01 = 0.27 and settles at 0.3 - 3*0.015 = 0.255.
			DamageSequence.Insert(0.0f,
				m.DOColor(col.CopyAndSetAlpha(i < ceilHealthBarAmount ? 1.0f : 0.3f - (i - ceilHealthBarAmount) * 0.01f), swingTime)
				);
			DamageSequence.Insert(swingTime,
				m.DOColor(col2.CopyAndSetAlpha(i < ceilHealthBarAmount ? 1.0f : 0.3f - (i - ceilHealthBarAmount) * 0.015f), swingTime)
				);
			if(repsetYByZero)
			child.localPosition = child.localPosition.ChangeY(0);
		}
	}

	void DoDamageAnimation()
	{
		float progress = HealthValue / 100.0f;
		int ceilHealthBarAmount = (int)(progress * 20);
		float swingTime = 0.1f;
		float beforeSwingInterver = 0.2f;
		float afterSwingTime = 0.7f;

		DamageSequence.Kill();
		DamageSequence = DOTween.Sequence();
		DamageSequence.Append(
			BraceletTransform.DOScaleX(3.5f, swingTime)
			);
		DamageSequence.Append(
			BraceletTransform.DOScaleX(3.0f, swingTime)
			);
		// The delay is 0.2 - 0.1 = 0.1 s, so this last step runs from 0.3 s to 1.0 s.
		DamageSequence.Append(
			BraceletTransform.DOScaleX(2.5f, afterSwingTime).SetDelay(beforeSwingInterver - swingTime)
			);

		Color col = GetHealthColor(HealthValue / 100.0f);
		float atOncealpha = 0.3f;
		for (int i = 0; i < 20; ++i)
		{
			Transform child = BraceletTransform.GetChild(i);
			Material m = child.GetComponent<MeshRenderer>().material;
			DamageSequence.Insert(0.0f,
				m.DOColor(col.CopyAndSetAlpha(i < ceilHealthBarAmount ? 1.0f : (atOncealpha - (i - ceilHealthBarAmount) * 0.015f)), 0.1f)
				);
		}
		DamageSequence.Insert(0.0f,
			FrontText.DOLocalMoveZ(-0.065f, swingTime)
			);
		DamageSequence.Insert(swingTime,
			FrontText.DOLocalMoveZ(-0.022f, afterSwingTime + beforeSwingInterver)
			);
		// Cancelling first drops an unfinished chain, so repeated hits always restart at frame 0.
		FrontTextIndex = 0;
		CancelInvoke("ChangeHealthText");
		Invoke("ChangeHealthText", 0.5f);

		AddAlert();
	}

	void AddAlert()
	{
		// Without a prefab the bar animation still plays, but there is no alert or sound.
		if (HealthAlertPrefab == null)
			return;

		float swingTime = 0.2f;

		GameObject healthAlert = Instantiate(HealthAlertPrefab);

		healthAlert.transform.position = OVRHandData.centerEye.position + OVRHandData.centerEye.forward + OVRHandData.centerEye.up * -0.2f;
		healthAlert.transform.LookAt(OVRHandData.centerEye);
		// Children 2 and 3 are taken by index, so the prefab's child order matters; children 0 and
		// 1 are faded by index later on.
		Transform alertObject = healthAlert.transform.GetChild(2);
		Transform healthObject = healthAlert.transform.GetChild(3);

		TextMesh alertTM = alertObject.GetComponent<TextMesh>();
		alertTM.color = alertTM.color.CopyAndSetAlpha(0.0f);

		TextMesh healthTM = healthObject.GetComponent<TextMesh>();
		healthTM.color = healthTM.color.CopyAndSetAlpha(1.0f);
		healthTM.text = "HEALTH : " + ((int)HealthValue).ToString();

		Sequence alertseq = DOTween.Sequence();
		// The alert text blinks from 0 to 1 and back three times, then stays visible, 0.7 s in
		// all.
		DOTween.Sequence().Append(alertseq.Append(DOTween.ToAlpha(() => alertTM.color, x => alertTM.color = x, 1.0f, 0.1f))
										  .Append(DOTween.ToAlpha(() => alertTM.color, x => alertTM.color = x, 0.0f, 0.1f)).SetLoops(3))
							.Append(DOTween.ToAlpha(() => alertTM.color, x => alertTM.color = x, 1.0f, 0.1f));

		Sequence healthseq = DOTween.Sequence();
		// The health text doubles its RGB and returns to the colour captured here, three times,
		// then ends doubled.
		DOTween.Sequence().Append(healthseq.Append(DOTween.To(() => healthTM.color, x => healthTM.color = x, healthTM.color.MulRGB(2f), 0.1f))
										   .Append(DOTween.To(() => healthTM.color, x => healthTM.color = x, healthTM.color, 0.1f)).SetLoops(3))
							.Append(DOTween.To(() => healthTM.color, x => healthTM.color = x, healthTM.color.MulRGB(2f), 0.1f));

		healthAlert.transform.DOMove(healthAlert.transform.position + OVRHandData.centerEye.forward * -0.2f, swingTime).
			SetEase(Ease.InOutSine);

		healthAlert.transform.position = FrontDisplay.position;
		healthAlert.transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);
		// After the 0.2 s horizontal unfold, the alert waits 0.6 s, then rises 0.2 units while
		// children 0 and 1 and both texts fade out over 0.1 s.
		healthAlert.transform.DOScale(1.0f, swingTime).SetEase(Ease.OutSine)
			.OnComplete(() =>
			{
				float rightInterval = 0.1f;
				float delay = 0.6f;
				healthAlert.transform.
					DOMoveY(0.2f, rightInterval).SetRelative().SetEase(Ease.OutSine).SetDelay(delay);
				Material bgm = healthAlert.transform.GetChild(0).GetComponent<MeshRenderer>().material;
				bgm.DOColor(bgm.color.CopyAndSetAlpha(0.0f), rightInterval).SetDelay(delay);
				Material lgm = healthAlert.transform.GetChild(1).GetComponent<MeshRenderer>().material;
				lgm.DOColor(lgm.color.CopyAndSetAlpha(0.0f), rightInterval).SetDelay(delay);
				DOTween.ToAlpha(() => alertTM.color, x => alertTM.color = x, 0.0f, rightInterval).SetDelay(delay);
				// A zero relative move that serves only as a 0.6 s timer for its callback.
				healthAlert.transform.
					DOMoveY(0.0f, delay).SetRelative()
					.OnComplete(() =>
					{
						alertObject.parent = healthAlert.transform;
						healthObject.parent = healthAlert.transform;
					});
				DOTween.ToAlpha(() => healthTM.color, x => healthTM.color = x, 0.0f, rightInterval).SetDelay(delay).
					OnComplete(() =>
					{
						// Runs when the health text finishes fading, about 0.9 s after the alert
						// spawns.
						HealthAlertList.Remove(healthAlert);
						Destroy(healthAlert);
					});
			});

		Transform leftTrans = healthAlert.transform.Find("Left");
		leftTrans.localScale = Vector3.zero;
		// Grows over the same 0.2 s as the unfold, then stretches to 2 after the 0.6 s hold.
		leftTrans.DOScaleZ(1.0f, swingTime).OnComplete(() =>
		{
			leftTrans.DOScaleZ(2.0f, 0.1f).SetDelay(0.6f);
		});
		HealthAlertList.Add(healthAlert);

		SFXManager.PlayDamaged(healthAlert);
	}
}
