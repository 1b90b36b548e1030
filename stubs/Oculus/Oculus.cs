// Stand-in for the Oculus device and SDK (OVRInput, OVRHaptics, OVRHapticsClip, OVRGrabbable, OVRGrabber, OvrAvatar),
// written from the scripts' calls: the device answers from a state that the host or a test sets.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class OVRInput
{
    [Flags] public enum Button
    {
        None = 0, One = 1 << 0, Two = 1 << 1, Three = 1 << 2, Four = 1 << 3, Start = 1 << 4,
        PrimaryIndexTrigger = 1 << 5, PrimaryHandTrigger = 1 << 6, PrimaryThumbstick = 1 << 7,
        PrimaryThumbstickUp = 1 << 8, PrimaryThumbstickDown = 1 << 9, PrimaryThumbstickLeft = 1 << 10, PrimaryThumbstickRight = 1 << 11,
        SecondaryIndexTrigger = 1 << 12, SecondaryHandTrigger = 1 << 13, SecondaryThumbstick = 1 << 14,
        SecondaryThumbstickUp = 1 << 15, SecondaryThumbstickDown = 1 << 16, SecondaryThumbstickLeft = 1 << 17, SecondaryThumbstickRight = 1 << 18,
        Any = ~None,
    }

    [Flags] public enum RawButton
    {
        None = 0, A = 1 << 0, B = 1 << 1, RIndexTrigger = 1 << 2, RHandTrigger = 1 << 3, RThumbstick = 1 << 4,
        RThumbstickUp = 1 << 5, RThumbstickDown = 1 << 6, RThumbstickLeft = 1 << 7, RThumbstickRight = 1 << 8,
        X = 1 << 16, Y = 1 << 17, Start = 1 << 18, LIndexTrigger = 1 << 19, LHandTrigger = 1 << 20, LThumbstick = 1 << 21,
        LThumbstickUp = 1 << 22, LThumbstickDown = 1 << 23, LThumbstickLeft = 1 << 24, LThumbstickRight = 1 << 25,
        Any = ~None,
    }

    [Flags] public enum RawAxis1D { None = 0, LIndexTrigger = 1 << 0, RIndexTrigger = 1 << 1, LHandTrigger = 1 << 2, RHandTrigger = 1 << 3, Any = ~None }

    // Both Touch controllers are always connected, so Active means Touch.
    [Flags] public enum Controller { None = 0, LTouch = 1, RTouch = 2, Touch = LTouch | RTouch, Active = 1 << 30, All = ~None }

    const RawButton RightButtons = (RawButton)0xFFFF, LeftButtons = ~RightButtons;
    const float AxisAsButton = 0.5f;
    static readonly (RawAxis1D axis, RawButton button)[] Triggers =
    {
        (RawAxis1D.LIndexTrigger, RawButton.LIndexTrigger), (RawAxis1D.RIndexTrigger, RawButton.RIndexTrigger),
        (RawAxis1D.LHandTrigger, RawButton.LHandTrigger), (RawAxis1D.RHandTrigger, RawButton.RHandTrigger),
    };
    // The virtual buttons of the two Touch controllers as one (Primary = left) and of each alone.
    static readonly (Button button, RawButton touch, RawButton left, RawButton right)[] Virtual =
    {
        (Button.One, RawButton.A, RawButton.X, RawButton.A), (Button.Two, RawButton.B, RawButton.Y, RawButton.B),
        (Button.Three, RawButton.X, 0, 0), (Button.Four, RawButton.Y, 0, 0), (Button.Start, RawButton.Start, RawButton.Start, 0),
        (Button.PrimaryIndexTrigger, RawButton.LIndexTrigger, RawButton.LIndexTrigger, RawButton.RIndexTrigger),
        (Button.PrimaryHandTrigger, RawButton.LHandTrigger, RawButton.LHandTrigger, RawButton.RHandTrigger),
        (Button.PrimaryThumbstick, RawButton.LThumbstick, RawButton.LThumbstick, RawButton.RThumbstick),
        (Button.PrimaryThumbstickUp, RawButton.LThumbstickUp, RawButton.LThumbstickUp, RawButton.RThumbstickUp),
        (Button.PrimaryThumbstickDown, RawButton.LThumbstickDown, RawButton.LThumbstickDown, RawButton.RThumbstickDown),
        (Button.PrimaryThumbstickLeft, RawButton.LThumbstickLeft, RawButton.LThumbstickLeft, RawButton.RThumbstickLeft),
        (Button.PrimaryThumbstickRight, RawButton.LThumbstickRight, RawButton.LThumbstickRight, RawButton.RThumbstickRight),
        (Button.SecondaryIndexTrigger, RawButton.RIndexTrigger, 0, 0), (Button.SecondaryHandTrigger, RawButton.RHandTrigger, 0, 0),
        (Button.SecondaryThumbstick, RawButton.RThumbstick, 0, 0), (Button.SecondaryThumbstickUp, RawButton.RThumbstickUp, 0, 0),
        (Button.SecondaryThumbstickDown, RawButton.RThumbstickDown, 0, 0), (Button.SecondaryThumbstickLeft, RawButton.RThumbstickLeft, 0, 0),
        (Button.SecondaryThumbstickRight, RawButton.RThumbstickRight, 0, 0),
    };

    sealed class Pose { public Vector3 velocity, acceleration, angularVelocity; }

    static RawButton buttons, before;
    static int changedInFrame;
    static readonly Dictionary<RawAxis1D, float> axes = new Dictionary<RawAxis1D, float>();
    static Pose left = new Pose(), right = new Pose();

    static OVRInput()
    {
        Reset();
        Engine.ResetHooks += Reset;
    }

    /// <summary>Releases every button and trigger and stops both controllers.</summary>
    public static void Reset()
    {
        buttons = before = RawButton.None;
        changedInFrame = int.MinValue;
        axes.Clear();
        left = new Pose(); right = new Pose();
    }

    // ---- The host's or a test's part: the device state. A change made between two frames is seen by the next frame
    // (GetDown/GetUp on that frame only); a trigger's button and axis move together (button = axis above 0.5).
    public static void SetButton(RawButton button, bool pressed)
    {
        if (changedInFrame != Time.frameCount) { before = buttons; changedInFrame = Time.frameCount; }
        buttons = pressed ? buttons | button : buttons & ~button;
        foreach (var (axis, b) in Triggers)
            if ((button & b) != 0) axes[axis] = pressed ? 1f : 0f;
    }
    public static void SetAxis(RawAxis1D axis, float value)
    {
        foreach (var (a, b) in Triggers)
            if ((axis & a) != 0) { SetButton(b, value > AxisAsButton); axes[a] = value; }
    }
    /// <summary>Sets what is given of a Touch controller's motion (in tracking space); the rest stays. Its pose is the
    /// rig's hand anchor, which the host or a test moves.</summary>
    public static void SetController(Controller controller, Vector3? velocity = null, Vector3? acceleration = null, Vector3? angularVelocity = null)
    {
        foreach (var p in Poses(controller))
        {
            p.velocity = velocity ?? p.velocity;
            p.acceleration = acceleration ?? p.acceleration; p.angularVelocity = angularVelocity ?? p.angularVelocity;
        }
    }

    // ---- What the scripts ask.
    static RawButton Previous => changedInFrame >= Time.frameCount - 1 ? before : buttons;
    static RawButton Of(Controller c) =>
        (c & Controller.Active) != 0 || (c & Controller.Touch) == Controller.Touch ? RawButton.Any
        : (c & Controller.LTouch) != 0 ? LeftButtons : (c & Controller.RTouch) != 0 ? RightButtons : RawButton.None;
    static RawButton Raw(Button mask, Controller c)
    {
        RawButton raw = RawButton.None;
        bool both = Of(c) == RawButton.Any, isLeft = (c & Controller.LTouch) != 0;
        foreach (var v in Virtual)
            if ((mask & v.button) != 0) raw |= both ? v.touch : isLeft ? v.left : v.right;
        return raw;
    }
    static IEnumerable<Pose> Poses(Controller c)
    {
        if ((c & Controller.LTouch) != 0) yield return left;
        if ((c & Controller.RTouch) != 0) yield return right;
    }
    static Pose PoseOf(Controller c) => c == Controller.LTouch ? left : c == Controller.RTouch ? right : new Pose();

    public static bool Get(RawButton rawMask, Controller controllerMask = Controller.Active) => (buttons & rawMask & Of(controllerMask)) != 0;
    public static bool GetDown(RawButton rawMask, Controller controllerMask = Controller.Active) => (buttons & ~Previous & rawMask & Of(controllerMask)) != 0;
    public static bool GetUp(RawButton rawMask, Controller controllerMask = Controller.Active) => (~buttons & Previous & rawMask & Of(controllerMask)) != 0;
    public static bool Get(Button virtualMask, Controller controllerMask = Controller.Active) => Get(Raw(virtualMask, controllerMask), controllerMask);
    public static bool GetDown(Button virtualMask, Controller controllerMask = Controller.Active) => GetDown(Raw(virtualMask, controllerMask), controllerMask);
    public static bool GetUp(Button virtualMask, Controller controllerMask = Controller.Active) => GetUp(Raw(virtualMask, controllerMask), controllerMask);
    public static float Get(RawAxis1D rawMask, Controller controllerMask = Controller.Active)
    {
        float value = 0f;
        var allowed = Of(controllerMask);
        foreach (var (axis, b) in Triggers)
            if ((rawMask & axis) != 0 && (allowed & b) != 0 && axes.TryGetValue(axis, out var v)) value = Math.Max(value, v);
        return value;
    }

    public static Vector3 GetLocalControllerVelocity(Controller controllerType) => PoseOf(controllerType).velocity;
    public static Vector3 GetLocalControllerAcceleration(Controller controllerType) => PoseOf(controllerType).acceleration;
    public static Vector3 GetLocalControllerAngularVelocity(Controller controllerType) => PoseOf(controllerType).angularVelocity;
}

public static class OVRHaptics
{
    public static readonly OVRHapticsChannel LeftChannel = new OVRHapticsChannel(), RightChannel = new OVRHapticsChannel();

    static OVRHaptics() => Engine.ResetHooks += () => { LeftChannel.Given.Clear(); RightChannel.Given.Clear(); };

    /// <summary>A controller's rumble: it records the clips it was given (by Mix, Preempt or Queue), in order.</summary>
    public class OVRHapticsChannel
    {
        public readonly List<OVRHapticsClip> Given = new List<OVRHapticsClip>();
        public OVRHapticsClip Last => Given.Count == 0 ? null : Given[Given.Count - 1];
        /// <summary>
        /// Mix, Preempt and Queue only record the clip here. In the SDK, Mix blends the clip into
        /// what is playing, Preempt replaces it, and Queue plays it afterwards.
        /// </summary>
        public void Mix(OVRHapticsClip clip) => Given.Add(clip);
        public void Preempt(OVRHapticsClip clip) => Given.Add(clip);
        public void Queue(OVRHapticsClip clip) => Given.Add(clip);
        /// <summary>
        /// Clear does nothing here, so Given keeps every clip, whereas the SDK's Clear cancels the
        /// clips still queued or playing.
        /// </summary>
        public void Clear() { }
    }
}

public class OVRHapticsClip
{
    // The rate at which the controller plays haptic samples.
    const int SampleRate = 320;

    public byte[] Samples { get; private set; }
    public int Count { get; private set; }
    public int Capacity { get; private set; }

    public OVRHapticsClip(int capacity) { Capacity = Math.Max(capacity, 0); Samples = new byte[Capacity]; }
    public OVRHapticsClip(byte[] samples, int samplesCount) : this(samplesCount)
    {
        Array.Copy(samples, Samples, Math.Min(samples.Length, Capacity));
        Count = Capacity;
    }
    /// <summary>One sample per 1/320 s of the clip's channel: the loudest |amplitude| in that span, scaled to 0-255.</summary>
    public OVRHapticsClip(AudioClip audioClip, int channel = 0)
        : this(audioClip.frequency <= 0 ? 0 : (int)Math.Ceiling((double)audioClip.samples * SampleRate / audioClip.frequency))
    {
        var data = new float[audioClip.samples * audioClip.channels];
        audioClip.GetData(data, 0);
        for (int i = 0; i < audioClip.samples; i++)
        {
            var level = (byte)Math.Min(255f, Math.Abs(data[i * audioClip.channels + channel]) * 255f);
            int at = (int)((long)i * SampleRate / audioClip.frequency);
            if (level > Samples[at]) Samples[at] = level;
        }
        Count = Capacity;
    }

}

/// <summary>
/// Empty here, so nothing in this class ever grabs or releases an OVRGrabbable. In the SDK,
/// OVRGrabber picks up nearby grabbables when the grip is squeezed and calls their GrabBegin and
/// GrabEnd.
/// </summary>
public class OVRGrabber : MonoBehaviour { }

public class OVRGrabbable : MonoBehaviour
{
    [NonSerialized] protected OVRGrabber m_grabbedBy;
    [NonSerialized] protected Collider m_grabbedCollider;

    public OVRGrabber grabbedBy => m_grabbedBy;

    protected virtual void Start() { }
    /// <summary>
    /// Only the grabber and collider are recorded. The SDK's GrabBegin also makes the rigidbody
    /// kinematic, and its GrabEnd restores that and applies the given velocities, which this
    /// GrabEnd ignores.
    /// </summary>
    public virtual void GrabBegin(OVRGrabber hand, Collider grabPoint) { m_grabbedBy = hand; m_grabbedCollider = grabPoint; }
    public virtual void GrabEnd(Vector3 linearVelocity, Vector3 angularVelocity) { m_grabbedBy = null; m_grabbedCollider = null; }
}

/// <summary>
/// Only records the flags, whereas the SDK's ShowLeftController and ShowRightController switch
/// whether the controller models are drawn.
/// </summary>
public class OvrAvatar : MonoBehaviour
{
    public bool LeftControllerShown { get; private set; }
    public bool RightControllerShown { get; private set; }
    public void ShowLeftController(bool show) => LeftControllerShown = show;
    public void ShowRightController(bool show) => RightControllerShown = show;
}

// Imported by a script (using OVR;) though nothing in it is used; a namespace exists for other assemblies only with a type in it.
namespace OVR { static class NamespaceMarker { } }
