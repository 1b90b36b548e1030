/*
 * Awake makes the component the static instance, turns each assigned rumble AudioClip into a
 * static haptics clip, null when none is assigned, and loads the saved level clamped to 0..1. The
 * static Rumble calls then copy a clip scaled by that level and mix it into the left, right or
 * both controller channels.
 */
using UnityEngine;

// Rumble FX: the controllers' haptics beside SFXManager's sounds. Each clip is built from its sound, and every rumble
// is scaled by the saved "Vibration Level".
public class RFXManager : MonoBehaviour
{
    public static RFXManager instance {get; private set; }

    public AudioClip HoverBallRumble;
    public AudioClip GrabBallRumble;
    public AudioClip FlickReturnBallRumble;
    public AudioClip GoalRumble;
    public AudioClip CombineRumble;
    public AudioClip ShieldLargeRumble;
    public AudioClip ShieldMiniRumble;
    public AudioClip SnatchRumble;

    public static OVRHapticsClip OnHoverBallClip;
    public static OVRHapticsClip OnGrabBallClip;
    public static OVRHapticsClip OnFlickReturnBallClip;
    public static OVRHapticsClip OnGoalClip;
    public static OVRHapticsClip OnCombineClip;
    public static OVRHapticsClip OnShieldLargeClip;
    public static OVRHapticsClip OnShieldMiniClip;
    public static OVRHapticsClip OnSnatchClip;

    float rumblePower = 1f;

    void Awake()
    {
        instance = this;
        OnHoverBallClip = MakeClip(HoverBallRumble);
        OnGrabBallClip = MakeClip(GrabBallRumble);
        OnFlickReturnBallClip = MakeClip(FlickReturnBallRumble);
        OnGoalClip = MakeClip(GoalRumble);
        OnCombineClip = MakeClip(CombineRumble);
        OnShieldLargeClip = MakeClip(ShieldLargeRumble);
        OnShieldMiniClip = MakeClip(ShieldMiniRumble);
        OnSnatchClip = MakeClip(SnatchRumble);
        SetRumblePower(PlayerPrefs.GetFloat("Vibration Level", 1f));
    }

    static OVRHapticsClip MakeClip(AudioClip clip)
    {
        return clip ? new OVRHapticsClip(clip) : null;
    }

    public void SetRumblePower(float power)
    {
        rumblePower = Mathf.Clamp01(power);
    }

    // The clip with each sample scaled by the rumble power; null when there is nothing to feel.
    static OVRHapticsClip Scaled(OVRHapticsClip clip)
    {
        // Nothing plays for a missing clip, before any instance has woken, or at level 0, so
        // callers need no checks of their own.
        if (clip == null || !instance || instance.rumblePower <= 0f)
            return null;
        byte[] samples = new byte[clip.Samples.Length];
        // Each sample byte is multiplied and truncated: at level 0.5 a sample of 255 becomes 127,
        // and as the level is at most 1 no sample can exceed a byte.
        for (int i = 0; i < samples.Length; i++)
            samples[i] = (byte)(clip.Samples[i] * instance.rumblePower);
        // A new clip is built on every call, leaving the static clip unscaled for the next rumble.
        return new OVRHapticsClip(samples, samples.Length);
    }

    public static void Rumble(OVRHapticsClip clip)
    {
        RumbleLeft(clip);
        RumbleRight(clip);
    }

    public static void RumbleLeft(OVRHapticsClip clip)
    {
        OVRHapticsClip scaled = Scaled(clip);
        if (scaled != null)
            OVRHaptics.LeftChannel.Mix(scaled);
    }

    public static void RumbleRight(OVRHapticsClip clip)
    {
        OVRHapticsClip scaled = Scaled(clip);
        if (scaled != null)
            OVRHaptics.RightChannel.Mix(scaled);
    }
}
