/*
 * Makes an object rise to local height 1, then bob between 0.825 and 1 forever while its size
 * jitters each frame. A dissolve value animates it in over about a second, holds for 7 seconds,
 * then animates it back out.
 */
using UnityEngine;
using DG.Tweening;

public class OverloadHoverBall : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // The endless bob loop starts only after this first rise completes.
        transform.DOLocalMoveY(1, 1).SetEase(Ease.InOutSine).onComplete = RepeatMovement;
        _renderer = GetComponent<MeshRenderer>();
    }

    void RepeatMovement()
    {
        Sequence s = DOTween.Sequence();
        s.Append(transform.DOLocalMoveY(0.825f, 1));
        s.Append(transform.DOLocalMoveY(1f, 1));
        s.SetEase(Ease.InOutSine).SetLoops(-1);
    }

    // Update is called once per frame
    void Update()
    {
        if (!_appeared)
        {
            if (_appearValue > 0)
            {
                // The dissolve falls from 1 to 0 over about one second; the 7 s timer does not run
                // during this phase.
                _appearValue = Mathf.Clamp01(_appearValue - Time.deltaTime);
            }
            else
            {
                _appeared = true;
            }
        }
        else if (_timer <= 0 && _appearValue < 1)
        {
            _appearValue = Mathf.Clamp01(_appearValue + Time.deltaTime);
        }
        else
            _timer -= Time.deltaTime;

        // A new random uniform scale between 0.4 and 0.5 is set every frame.
        float size = Random.Range(0.4f, 0.5f);
        transform.localScale = new Vector3(size, size, size);

        // Using `material` rather than `sharedMaterial` gives this renderer its own instance, so
        // other objects using the asset keep their value.
        _renderer.material.SetFloat("_DissolveAmount", _appearValue);
    }

    bool _appeared = false;
    MeshRenderer _renderer;
    float _timer = 7.0f;
    float _appearValue = 1.0f;
}
