using DG.Tweening;
using UnityEngine;

public class WallHealthBarV2 : MonoBehaviour
{
	public float Health = 100.0f;
	Transform[] Markings;
	Vector3[] MarkingScales;
	TextMesh PointNumber;
	Transform InnerRings;
	Transform OuterRings;

	private void Awake()
	{
		Transform markingsTransform = transform.Find("Markings");
		Markings = new Transform[40];
		MarkingScales = new Vector3[40];
		for (int i = 0; i < 40; ++i)
		{
			Markings[i] = markingsTransform.Find((i + 1).ToString());
			MarkingScales[i] = Markings[i].localScale;
		}
		PointNumber = markingsTransform.Find("PointNumber").GetComponent<TextMesh>();
		PointNumber.text = Mathf.CeilToInt(Health).ToString();

		InnerRings = transform.Find("Rings/Inner");
		OuterRings = transform.Find("Rings/Outer");
	}

	public void TakeDamage(float damage)
	{
		// Same clamp as ArenaLogic's own copy of the health
		Health = Mathf.Clamp(Health - damage, 0.0f, 100.0f);
		PointNumber.text = Mathf.CeilToInt(Health).ToString();
		ShowMarkings(0.2f, 0.0f);

		if (damage <= 0.0f)
			SpinRings(-45.0f, 0.5f);
		else if (Health <= 0.0f)
			SpinRings(720.0f, 2.0f);
		else
			SpinRings(90.0f, 0.5f);
	}

	// The red wall's read-out appearing in the tutorial: markings grow in one by one while the number counts up
	public void TutorialStartTakeDamage()
	{
		foreach (Transform marking in Markings)
			marking.localScale = Vector3.zero;
		ShowMarkings(0.2f, 0.025f);

		float shownHealth = 0.0f;
		PointNumber.text = "0";
		DOTween.To(() => shownHealth, x =>
		{
			shownHealth = x;
			PointNumber.text = Mathf.CeilToInt(Mathf.Min(x, Health)).ToString();
		}, Health, 1.0f);

		SpinRings(360.0f, 1.0f);
	}

	// One marking per 2.5 health: the ones above the current health shrink away, healed ones grow back
	void ShowMarkings(float duration, float interval)
	{
		int shown = Mathf.CeilToInt(Health / 100.0f * Markings.Length);
		for (int i = 0; i < Markings.Length; ++i)
		{
			Markings[i].DOKill(false);
			Markings[i].DOScale(i < shown ? MarkingScales[i] : Vector3.zero, duration).SetDelay(i * interval);
		}
	}

	void SpinRings(float angle, float duration)
	{
		InnerRings.DOKill(true);
		OuterRings.DOKill(true);
		InnerRings.DOLocalRotate(new Vector3(angle, 0, 0), duration, RotateMode.LocalAxisAdd);
		OuterRings.DOLocalRotate(new Vector3(-angle, 0, 0), duration, RotateMode.LocalAxisAdd);
	}
}
