// Stand-in for DOTween (DG.Tweening), written from the game's scripts' calls: Sequence, the DOTween entry points and the
// settings/control extension methods (SetDelay, SetEase, SetLoops, SetRelative, SetUpdate, OnComplete, Kill, ...).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    // A timeline of nested tweens and callbacks, each at a start time; its duration is the latest end among them.
    public sealed class Sequence : Tween
    {
        struct Item { public float at; public Tween tween; public TweenCallback callback; }
        readonly List<Item> items = new List<Item>();   // kept in order of start time (ties: order of adding)
        double last = -1;                                // timeline position last rendered; -1: before the start

        internal Sequence() => ease = Ease.Linear;

        internal void Add(float at, Tween tween, TweenCallback callback)
        {
            if (tween != null)
            {
                if (!tween.active || tween.parent != null || tween == this) return;
                tween.parent = this;
                if (tween.loops < 0) tween.loops = 1;   // no infinite loops inside a sequence, as in DOTween
                TweenManager.Remove(tween);
            }
            int i = items.Count;
            while (i > 0 && items[i - 1].at > at) i--;
            items.Insert(i, new Item { at = at, tween = tween, callback = callback });
            duration = Math.Max(duration, (float)(at + (tween?.Length ?? 0)));
        }

        internal void Prepend(float interval)
        {
            for (int i = 0; i < items.Count; i++) { var it = items[i]; it.at += interval; items[i] = it; }
            duration += interval;
        }

        internal override void Startup() { }

        internal override void Goto(double position, int loopIndex)
        {
            double p = duration > 0 ? duration * Mathf.Clamp01(Eval(ease, (float)(position / duration))) : 0;
            if (loopIndex != loop)
            {
                bool wasBackwards = loopType == LoopType.Yoyo && loop % 2 == 1;
                Move(last, wasBackwards ? 0 : duration);   // finish the loop that was playing
                if (loopType == LoopType.Restart) { RewindChildren(); last = -1; }
                else last = wasBackwards ? 0 : duration;
                loop = loopIndex;
            }
            Move(last, p);
            last = p;
        }

        internal override void Rewind() { RewindChildren(); last = -1; loop = 0; completed = false; }

        void RewindChildren()
        {
            for (int i = items.Count - 1; i >= 0; i--) if (items[i].tween is Tween t && t.started) t.Rewind();
        }

        // Renders the children whose time span meets the move from..to, and fires the callbacks passed.
        void Move(double from, double to)
        {
            bool forward = to >= from;
            for (int n = 0; n < items.Count && active; n++)
            {
                var it = items[forward ? n : items.Count - 1 - n];
                if (it.callback != null)
                {
                    if (forward ? it.at > from && it.at <= to : it.at >= to && it.at < from) Fire(it.callback);
                }
                else if (forward ? it.at <= to && it.at + it.tween.Length > from : it.at < from && it.at + it.tween.Length >= to)
                    it.tween.Render(to - it.at);
            }
        }

        internal override void Die()
        {
            base.Die();
            foreach (var it in items) if (it.tween != null && it.tween.active) it.tween.Die();
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new TweenerCore<float, float, FloatOptions>(null, getter, setter, duration, Plug.Float(endValue));

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            new TweenerCore<int, int, NoOptions>(null, getter, setter, duration, (s, rel) =>
            {
                int e = rel ? s + endValue : endValue;
                return x => (int)Math.Round(s + (e - s) * (double)x);
            });

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            new TweenerCore<Color, Color, ColorOptions>(null, getter, setter, duration, Plug.Color(endValue));

        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) =>
            Plug.Alpha(null, getter, setter, endValue, duration);
    }

    // The value plugins: given the start value and whether the tween is relative, the value at each eased position.
    static class Plug
    {
        internal static Func<float, bool, Func<float, float>> Float(float end) =>
            (s, rel) => { float e = rel ? s + end : end; return x => s + (e - s) * x; };
        internal static Func<Color, bool, Func<float, Color>> Color(Color end) =>
            (s, rel) => { var e = rel ? s + end : end; return x => UnityEngine.Color.LerpUnclamped(s, e, x); };
        internal static Func<Vector2, bool, Func<float, Vector2>> Vector2(Vector2 end) =>
            (s, rel) => { var e = rel ? s + end : end; return x => UnityEngine.Vector2.LerpUnclamped(s, e, x); };
        internal static Func<Vector3, bool, Func<float, Vector3>> Vector3(Vector3 end) =>
            (s, rel) => { var e = rel ? s + end : end; return x => UnityEngine.Vector3.LerpUnclamped(s, e, x); };

        // Only the alpha moves; the colour's other channels are read live, so that other tweens may change them.
        internal static TweenerCore<Color, Color, ColorOptions> Alpha(object target, DOGetter<Color> get, DOSetter<Color> set, float end, float duration) =>
            new TweenerCore<Color, Color, ColorOptions>(target, get, set, duration, (s, rel) =>
            {
                float a = s.a, e = rel ? a + end : end;
                return x => { var c = get(); c.a = a + (e - a) * x; return c; };
            });

        // One axis of a vector moves; the other two are read live (DOMoveX and DOMoveY may run together).
        internal static TweenerCore<Vector3, Vector3, VectorOptions> Axis(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, int axis, float end, float duration) =>
            new TweenerCore<Vector3, Vector3, VectorOptions>(target, get, set, duration, (s, rel) =>
            {
                float a = s[axis], e = rel ? a + end : end;
                return x => { var v = get(); v[axis] = a + (e - a) * x; return v; };
            });
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t) { s?.Add(s.duration, t, null); return s; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s?.Add(atPosition, t, null); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s?.Add(s.duration, null, callback); return s; }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { s?.Add(atPosition, null, callback); return s; }
        public static Sequence PrependInterval(this Sequence s, float interval) { s?.Prepend(interval); return s; }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null) t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null) t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null) t.loopType = loopType;
            return t.SetLoops(loops);
        }
        public static T SetRelative<T>(this T t) where T : Tween => t.SetRelative(true);
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween { if (t != null) t.isRelative = isRelative; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.unscaled = isIndependentUpdate; return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// Play does nothing here beyond returning the tween, whereas DOTween's Play also resumes a
        /// paused tween.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween => t;   // tweens play as soon as they are made
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static void Kill(this Tween t, bool complete = false) => t?.Stop(complete);
        public static void Complete(this Tween t) => t?.Stop(true);   // a completed tween is killed (DOTween's autoKill)
    }
}
