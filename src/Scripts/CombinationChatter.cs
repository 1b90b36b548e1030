using DG.Tweening;
using ExtensionMethods;
using System.Linq;
using UnityEngine;

/// <summary>
/// Chatter view texts at the player.
/// </summary>
public class CombinationChatter : MonoBehaviour
{
    /// <summary>
    /// Set by Init from the text the mesh holds at that point, then typed out one prefix at a time.
    /// </summary>
    private TextMesh ChatterTextMesh;
    private string ChatterText;

    private float CurrentAnimationTime;
    private float TotalAnimationTime;

    private float CurrentFadeAlpha;

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Restart the chatter's animation.
    /// </summary>
    /// <param name="chatterDuration">The duration of the animation.</param>
    public void RestartChatter(float chatterDuration)
    {
        TotalAnimationTime = chatterDuration;

        CurrentAnimationTime = 0f;
        gameObject.SetActive(true);
        ChatterTextMesh.text = string.Empty;
    }

    /// <summary>
    /// Stop and reset the chatter animation.
    /// </summary>
    public void StopChatter()
    {
        gameObject.SetActive(false);
        ChatterTextMesh.text = string.Empty;
    }

    /// <summary>
    /// Initialize chatter's settings.
    /// </summary>
    public void Init()
    {
        gameObject.SetActive(false);
        // Init has to run before RestartChatter, StopChatter or Update, because it assigns the
        // mesh they use.
        ChatterTextMesh = GetComponent<TextMesh>();
        ChatterText = ChatterTextMesh.text;
        ChatterTextMesh.text = string.Empty;
    }

    /// <summary>
    /// Detach chatter from it's current parent, make it free.
    /// </summary>
    public void DetachFromParent()
    {
        transform.parent = null;
    }

    /// <summary>
    /// Chatter's update, handle chatter's animation.
    /// </summary>
    void Update()
    {
        // Typing phase. With a 10-character text and a 2 s duration, 5 characters show after 1 s.
        if (CurrentAnimationTime < TotalAnimationTime)
        {
            CurrentAnimationTime += Time.deltaTime;
            float divideValue = CurrentAnimationTime / TotalAnimationTime;
            // Clamped so the Substring length never exceeds the text length on the last frame.
            divideValue = divideValue > 1f ? 1f : divideValue;

            ChatterTextMesh.text = ChatterText.Substring(0, (int)(ChatterText.Length * divideValue));
            if (divideValue >= 1f)
            {
                // This runs once, on the frame the time reaches the total; later frames take the
                // fade branch.
                StartFadeout();
            }
        }
        else
        {
            // Alpha falls by 3 per second, so the fade takes about a third of a second. The object
            // is then destroyed, before the 0.6 s rise ends.
            CurrentFadeAlpha += Time.deltaTime * 3f;
            CurrentFadeAlpha = CurrentFadeAlpha > 1f ? 1f : CurrentFadeAlpha;
            ChatterTextMesh.color = ChatterTextMesh.color.CopyAndSetAlpha(1f - CurrentFadeAlpha);

            if (CurrentFadeAlpha >= 1f)
            {
                Destroy(gameObject);
            }
        }

    }

    /// <summary>
    /// Starts the fadeout animation.
    /// </summary>
    private void StartFadeout()
    {
        // This stops earlier tweens on the transform, so they do not fight the rise.
        transform.DOKill();
        transform.DOMoveY(.2f, .6f).SetRelative(true);
        CurrentFadeAlpha = 0;
    }
}
