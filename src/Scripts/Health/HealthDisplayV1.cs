/*
 * Shows a health readout that floats next to the left palm and faces the same way as the head
 * camera. TakeDamage lowers the value, clamps it at zero and shows it rounded up. It then plays
 * either a hit animation or a defeat animation, both built from DOTween sequences. Each animation
 * kills the previous sequences first, so a new hit restarts from wherever the elements currently
 * are.
 */
using UnityEngine;
using ExtensionMethods;
using DG.Tweening;

public class HealthDisplayV1 : MonoBehaviour
{
    public AudioClip DamagedVibration;
    private float HealthValue = 100.0f;
    public float ForwardMul = 1.0f;
    public float RightMul = 1.0f;
    public float UpMul = 1.0f;

    public float TweenOutTime = 0.05f;
    public float TweenShakeTime = 0.02f;
    public float TweenShakeCount = 2.0f;

    public Color OriginalColor = Color.white;
    public Color DamagedColor = Color.red;

    private Transform LeftHand;
    private Transform LeftBorder;
    private Transform RightBorder;
    private Transform Header;
    private Transform Text;

    /// <summary>
    /// Kept so the next animation can kill the previous one.
    /// </summary>
    private Sequence LeftSeq;
    private Sequence RightSeq;
    private Sequence HeaderSeq;

    private float LeftOriginPos;
    private float RightOriginPos;

    /// <summary>
    /// Local x targets the borders spread out to on a hit.
    /// </summary>
    private float LeftFinalPos;
    private float RightFinalPos;

    // Start is called before the first frame update
    void Start()
    {
        LeftHand = null;

        // Get all the elements
        Header = transform.FindRecurse("Header");
        LeftBorder = transform.FindRecurse("LBorder");
        RightBorder = transform.FindRecurse("RBorder");
        Text = transform.FindRecurse("Health");

        LeftSeq = DOTween.Sequence();
        RightSeq = DOTween.Sequence();
        HeaderSeq = DOTween.Sequence();

        // Rest x positions read at Start; the hit animation returns the borders here.
        LeftOriginPos = LeftBorder.transform.localPosition.x;
        LeftFinalPos = -0.047f;
        RightOriginPos = RightBorder.transform.localPosition.x;
        RightFinalPos = 0.0536f;
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing updates until left-hand tracking data exists.
        if (!OVRHandData.GetLeftHand().HasHandData())
        {
            return;
        }

        if (LeftHand == null)
        {
            // Looked up once, by its hierarchy name, on the first tracked frame.
            LeftHand = GameObject.Find("hands:b_l_hand").transform;
        }

        // Keep rotated towards center
        transform.forward = OVRHandData.centerEye.forward;

        // Keep positioned towards sides
        this.transform.position = OVRHandData.GetLeftHand().Palm.position + OVRHandData.centerEye.right * ForwardMul + OVRHandData.centerEye.up * UpMul;
    }

    private void TakeDamage(float damage)
    {
        // Example: 100 - 30.5 = 69.5 shows "70"; 100 - 150 clamps to 0, shows "0" and triggers the
        // defeat animation.
        HealthValue -= damage;
        HealthValue = HealthValue < 0 ? 0 : HealthValue;
        Text.GetComponent<TextMesh>().text = Mathf.CeilToInt(HealthValue).ToString();

        if (HealthValue <= 0)
        {
            // Player defeated
            DoDefeatedAnimation();
        }
        else
        {
            // Player got damages
            DoDamagedAnimation();
        }
    }

    // Animation to be done when player gets defeated
    private void DoDefeatedAnimation()
    {
        // Left animation
        LeftSeq.Kill();
        LeftSeq = DOTween.Sequence();
        LeftSeq.Append(LeftBorder.DOLocalMoveX(LeftFinalPos, TweenOutTime));
        // The loop compares an int with a float. With the default count of 2 it runs one cycle,
        // one fewer than the hit animation, before the border settles at -0.009.
        for (int i = 0; i < TweenShakeCount - 1; ++i)
        {
            LeftSeq.Append(LeftBorder.DOLocalMoveX(LeftFinalPos + 0.004f, TweenShakeTime));
            LeftSeq.Append(LeftBorder.DOLocalMoveX(LeftFinalPos - 0.004f, TweenShakeTime));
        }
        LeftSeq.Append(LeftBorder.DOLocalMoveX(-0.009f, TweenOutTime));
        // .material gives this renderer its own material instance, so the flash doesn't tint other
        // objects that share the asset.
        Material LBorderMaterial = LeftBorder.GetComponent<MeshRenderer>().material;
        Sequence LHoloFlashSeq = DOTween.Sequence();
        LHoloFlashSeq.Append(LBorderMaterial.DOColor(DamagedColor, TweenOutTime));
        LHoloFlashSeq.Append(LBorderMaterial.DOColor(DamagedColor.CopyAndSetAlpha(0), 1.0f));
        // Inserted at time 0, so the flash runs alongside the movement. It ends fully transparent
        // instead of returning to OriginalColor.
        LeftSeq.Insert(0, LHoloFlashSeq);

        // Right animation
        RightSeq.Kill();
        RightSeq = DOTween.Sequence();
        RightSeq.Append(RightBorder.DOLocalMoveX(RightFinalPos, TweenOutTime));
        for (int i = 0; i < TweenShakeCount - 1; ++i)
        {
            RightSeq.Append(RightBorder.DOLocalMoveX(RightFinalPos - 0.004f, TweenShakeTime));
            RightSeq.Append(RightBorder.DOLocalMoveX(RightFinalPos + 0.004f, TweenShakeTime));
        }
        RightSeq.Append(RightBorder.DOLocalMoveX(0.009f, TweenOutTime));
        Material RBorderMaterial = RightBorder.GetComponent<MeshRenderer>().material;
        Sequence RHoloFlashSeq = DOTween.Sequence();
        RHoloFlashSeq.Append(RBorderMaterial.DOColor(DamagedColor, TweenOutTime));
        RHoloFlashSeq.Append(RBorderMaterial.DOColor(DamagedColor.CopyAndSetAlpha(0), 1.0f));
        RightSeq.Insert(0, RHoloFlashSeq);

        // Other elements
        HeaderSeq.Kill();
        HeaderSeq = DOTween.Sequence();
        // This step takes as long as the border spread plus one shake pair (0.05 + 0.04 = 0.09 s
        // with defaults). After it, header and text shrink to nothing over 2 s following a 0.2 s
        // delay.
        HeaderSeq.Append(Header.DOLocalMoveZ(-0.05f, TweenOutTime + TweenShakeTime * 2.0f));
        HeaderSeq.Append(Header.DOScale(0, 2.0f).SetDelay(0.2f));

        Sequence TextSeq = DOTween.Sequence();
        TextSeq.Append(Text.DOLocalMoveZ(-0.05f, TweenOutTime + TweenShakeTime * 2.0f));
        TextSeq.Append(Text.DOScale(0, 2.0f).SetDelay(0.2f));

        HeaderSeq.Insert(0, TextSeq);
    }

    private void DoDamagedAnimation()
    {
        // Left animation
        LeftSeq.Kill();
        LeftSeq = DOTween.Sequence();
        LeftSeq.Append(LeftBorder.DOLocalMoveX(LeftFinalPos, TweenOutTime));
        // With defaults the left sequence lasts 0.05 + 4 × 0.02 + 0.05 = 0.18 s before returning
        // to LeftOriginPos.
        for (int i = 0; i < TweenShakeCount; ++i)
        {
            LeftSeq.Append(LeftBorder.DOLocalMoveX(LeftFinalPos + 0.004f, TweenShakeTime));
            LeftSeq.Append(LeftBorder.DOLocalMoveX(LeftFinalPos - 0.004f, TweenShakeTime));
        }
        LeftSeq.Append(LeftBorder.DOLocalMoveX(LeftOriginPos, TweenOutTime));
        Material LBorderMaterial = LeftBorder.GetComponent<MeshRenderer>().material;
        Sequence LHoloFlashSeq = DOTween.Sequence();
        LHoloFlashSeq.Append(LBorderMaterial.DOColor(DamagedColor, TweenOutTime));
        LHoloFlashSeq.Append(LBorderMaterial.DOColor(OriginalColor, 1.0f));
        LeftSeq.Insert(0, LHoloFlashSeq);

        // Right animation
        RightSeq.Kill();
        RightSeq = DOTween.Sequence();
        RightSeq.Append(RightBorder.DOLocalMoveX(RightFinalPos, TweenOutTime));
        for (int i = 0; i < TweenShakeCount; ++i)
        {
            RightSeq.Append(RightBorder.DOLocalMoveX(RightFinalPos - 0.004f, TweenShakeTime));
            RightSeq.Append(RightBorder.DOLocalMoveX(RightFinalPos + 0.004f, TweenShakeTime));
        }
        RightSeq.Append(RightBorder.DOLocalMoveX(RightOriginPos, TweenOutTime));
        Material RBorderMaterial = RightBorder.GetComponent<MeshRenderer>().material;
        Sequence RHoloFlashSeq = DOTween.Sequence();
        RHoloFlashSeq.Append(RBorderMaterial.DOColor(DamagedColor, TweenOutTime));
        RHoloFlashSeq.Append(RBorderMaterial.DOColor(OriginalColor, 1.0f));
        RightSeq.Insert(0, RHoloFlashSeq);

        // Other elements
        HeaderSeq.Kill();
        HeaderSeq = DOTween.Sequence();
        HeaderSeq.Append(Header.DOLocalMoveZ(0.01f, TweenOutTime));
        // Each middle step lasts TweenShakeTime × TweenShakeCount, so the header also totals 0.18
        // s with defaults and ends in time with the borders.
        HeaderSeq.Append(Header.DOLocalMoveZ(0.005f, TweenShakeTime * TweenShakeCount));
        HeaderSeq.Append(Header.DOLocalMoveZ(0.01f, TweenShakeTime * TweenShakeCount));
        HeaderSeq.Append(Header.DOLocalMoveZ(0.0f, TweenOutTime));

        Sequence TextSeq = DOTween.Sequence();
        // The text moves on the opposite z side from the header, so the two separate and then
        // close again.
        TextSeq.Append(Text.DOLocalMoveZ(-0.01f, TweenOutTime));
        TextSeq.Append(Text.DOLocalMoveZ(-0.005f, TweenShakeTime * TweenShakeCount));
        TextSeq.Append(Text.DOLocalMoveZ(-0.01f, TweenShakeTime * TweenShakeCount));
        TextSeq.Append(Text.DOLocalMoveZ(0.0f, TweenOutTime));
        HeaderSeq.Insert(0, TextSeq);

        // Vibration
        OVRHaptics.LeftChannel.Mix(new OVRHapticsClip(DamagedVibration));
        OVRHaptics.RightChannel.Mix(new OVRHapticsClip(DamagedVibration));
    }
}
