// Stand-in for DOTween (DG.Tweening), written from the game's scripts' calls: tweens, their eases and the loop that runs
// them once per frame after Update (tweens start on the frame after they are made; a destroyed target stops them silently).
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    /// <summary>
    /// Only these eases exist here, numbered from Linear = 0; DOTween's Ease has many more and
    /// starts with Unset, so the numeric value of an ease differs from DOTween's.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InOutSine, OutQuad, OutQuint, OutBack, InBounce, OutBounce, InOutBounce, InOutElastic }
    /// <summary>
    /// DOTween's LoopType also has Incremental, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    /// <summary>
    /// DOTween's RotateMode also has FastBeyond360 and WorldAxisAdd, so LocalAxisAdd is 1 here but
    /// 3 in DOTween.
    /// </summary>
    public enum RotateMode { Fast, LocalAxisAdd }

    public struct Color2
    {
        public Color ca, cb;
        public Color2(Color ca, Color cb) { this.ca = ca; this.cb = cb; }
    }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal object target;
        internal float delay, duration;
        internal int loops = 1, loop;              // loops < 0: forever; loop: the current one
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool isRelative, unscaled;
        internal Sequence parent;                   // a nested tween is driven by its sequence only
        internal bool active = true, started, completed;
        bool rendering, completeAfterRender;        // a Kill(true) from its own callback waits for the render to end
        internal double elapsed;                    // time since its start, its delay included (top-level tweens)
        internal readonly int bornFrame = Time.frameCount;

        internal Tween() => TweenManager.Add(this);

        internal double Length => delay + (double)duration * Math.Max(1, loops);
        internal bool TargetDead => target is UnityEngine.Object o && !o;

        internal abstract void Startup();
        internal abstract void Goto(double position, int loopIndex);   // position within one loop, 0..duration
        internal abstract void Rewind();

        // Puts the tween at time t since its own start (delay included); toEnd jumps to its very end (Complete).
        internal void Render(double t, bool toEnd = false)
        {
            rendering = true;
            try { RenderNow(t, toEnd); }
            finally { rendering = false; }
            if (completeAfterRender) { completeAfterRender = false; Stop(true); }
        }

        void RenderNow(double t, bool toEnd)
        {
            if (!toEnd && t < delay) { if (started) Rewind(); return; }
            if (!started) { started = true; Startup(); }
            bool finite = loops > 0;
            double local = t - delay;
            int index; double pos; bool done;
            if (toEnd) { index = finite ? loops - 1 : loop; pos = duration; done = true; }
            else if (duration <= 0 || (finite && local >= (double)duration * loops - 1e-5)) { index = finite ? loops - 1 : 0; pos = duration; done = finite; }
            else { index = (int)(local / duration); pos = local - index * (double)duration; done = false; }
            Goto(loopType == LoopType.Yoyo && index % 2 == 1 ? duration - pos : pos, index);
            if (done && !completed && active) { completed = true; Fire(onComplete); }
        }

        internal void Stop(bool complete)
        {
            if (!active || parent != null) return;   // as in DOTween, a nested tween is killed with its sequence only
            if (rendering && complete) { completeAfterRender = true; return; }
            if (complete && !TargetDead && !completed) { Render(0, true); if (!active) return; }
            Die();
        }

        internal virtual void Die() { active = false; TweenManager.Remove(this); }

        // Callbacks run as Unity messages do: an exception is logged and the frame goes on.
        internal static void Fire(TweenCallback callback)
        {
            try { callback?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static float Eval(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            double x = t, pi = Math.PI;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return (float)(1 - Math.Cos(x * pi / 2));
                case Ease.OutSine: return (float)Math.Sin(x * pi / 2);
                case Ease.InOutSine: return (float)((1 - Math.Cos(x * pi)) / 2);
                case Ease.OutQuint: return (float)(1 - Math.Pow(1 - x, 5));
                case Ease.OutBack: { const double s = 1.70158; x -= 1; return (float)(x * x * ((s + 1) * x + s) + 1); }
                case Ease.InBounce: return (float)(1 - Bounce(1 - x));
                case Ease.OutBounce: return (float)Bounce(x);
                case Ease.InOutBounce: return (float)(x < 0.5 ? (1 - Bounce(1 - 2 * x)) / 2 : (1 + Bounce(2 * x - 1)) / 2);
                case Ease.InOutElastic:
                    {
                        double w = Math.Sin((20 * x - 11.125) * 2 * pi / 4.5);
                        return (float)(x < 0.5 ? -Math.Pow(2, 20 * x - 10) * w / 2 : Math.Pow(2, 10 - 20 * x) * w / 2 + 1);
                    }
                default: return (float)(1 - (1 - x) * (1 - x));   // OutQuad, DOTween's default
            }
        }

        static double Bounce(double x)
        {
            const double n = 7.5625, d = 2.75;
            if (x < 1 / d) return n * x * x;
            if (x < 2 / d) { x -= 1.5 / d; return n * x * x + 0.75; }
            if (x < 2.5 / d) { x -= 2.25 / d; return n * x * x + 0.9375; }
            x -= 2.625 / d; return n * x * x + 0.984375;
        }
    }

    public abstract class Tweener : Tween
    {
        internal override void Goto(double position, int loopIndex) => Apply(duration > 0 ? Eval(ease, (float)(position / duration)) : 1f);
        internal override void Rewind() { Apply(0f); completed = false; }
        internal abstract void Apply(float eased);
    }

    // Runs every top-level tween once per frame, after the scripts' Update; Engine.Reset kills them all.
    static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.AfterUpdate += Update;
            Engine.ResetHooks += () => { foreach (var t in tweens.ToArray()) t.Die(); tweens.Clear(); };
        }

        internal static void Add(Tween t) => tweens.Add(t);
        internal static void Remove(Tween t) => tweens.Remove(t);

        internal static int Kill(object target, bool complete)
        {
            if (target == null) return 0;
            var found = tweens.Where(t => t.active && ReferenceEquals(t.target, target)).ToArray();
            foreach (var t in found) t.Stop(complete);
            return found.Length;
        }

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.parent != null || t.bornFrame == Time.frameCount) continue;   // made this frame: starts next
                if (t.TargetDead) { t.Die(); continue; }
                t.elapsed += t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                t.Render(t.elapsed);
                if (t.completed && t.active) t.Die();
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // A tweener of a value of type T1: its plugin, given the value read when the tween starts and whether it is
    // relative, gives the value at each eased position (0..1). T2 and the options only name the kind, as in DOTween.
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
    {
        readonly DOGetter<T1> getter;
        readonly DOSetter<T1> setter;
        readonly Func<T1, bool, Func<float, T1>> plugin;
        Func<float, T1> valueAt;
        bool broken;

        internal TweenerCore(object target, DOGetter<T1> getter, DOSetter<T1> setter, float duration, Func<T1, bool, Func<float, T1>> plugin)
        {
            this.target = target; this.getter = getter; this.setter = setter; this.duration = duration; this.plugin = plugin;
        }

        internal override void Startup() => Safely(() => valueAt = plugin(getter(), isRelative));
        internal override void Apply(float eased) { if (valueAt != null) Safely(() => setter(valueAt(eased))); }

        // DOTween's safe mode: a missing target or a failing getter/setter stops the tween instead of throwing.
        void Safely(Action action)
        {
            if (broken || TargetDead) return;
            try { action(); }
            catch (Exception e)
            {
                broken = true;
                Debug.LogWarning("DOTween: a tween's getter or setter failed and the tween was stopped (safe mode): " + e.Message);
                if (parent == null) Die();
            }
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions { }
    public struct FloatOptions : IPlugOptions { }
    public struct NoOptions : IPlugOptions { }
    public struct ColorOptions : IPlugOptions { }
    public struct VectorOptions : IPlugOptions { }
    public struct QuaternionOptions : IPlugOptions { }
}
