// Stand-in for DOTween's shortcut extension methods (DG.Tweening), written from the game's scripts' calls: tweens on
// Transform, Material, Light, LineRenderer, AudioSource and UI Image, each made with its object as target (for DOKill).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static TweenerCore<Vector3, Vector3, VectorOptions> V3(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, float duration, Func<Vector3, bool, Func<float, Vector3>> plugin) =>
            new TweenerCore<Vector3, Vector3, VectorOptions>(target, get, set, duration, plugin);

        /// <summary>
        /// The snapping argument is ignored here and in the other move shortcuts, whereas DOTween
        /// rounds the tweened values to whole numbers when it is true.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            V3(target, () => target.position, v => target.position = v, duration, Plug.Vector3(endValue));
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Plug.Axis(target, () => target.position, v => target.position = v, 0, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Plug.Axis(target, () => target.position, v => target.position = v, 1, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false) =>
            Plug.Axis(target, () => target.position, v => target.position = v, 2, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            V3(target, () => target.localPosition, v => target.localPosition = v, duration, Plug.Vector3(endValue));
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Plug.Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Plug.Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false) =>
            Plug.Axis(target, () => target.localPosition, v => target.localPosition = v, 2, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            V3(target, () => target.localScale, v => target.localScale = v, duration, Plug.Vector3(endValue));
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration) =>
            Plug.Axis(target, () => target.localScale, v => target.localScale = v, 0, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration) =>
            Plug.Axis(target, () => target.localScale, v => target.localScale = v, 1, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleZ(this Transform target, float endValue, float duration) =>
            Plug.Axis(target, () => target.localScale, v => target.localScale = v, 2, endValue, duration);

        // Fast: the shortest way to the rotation of the given euler angles (relative: the start's angles plus them).
        // LocalAxisAdd: turns by the given euler angles around the object's own axes.
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);
        static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotate(Transform target, DOGetter<Quaternion> get, DOSetter<Quaternion> set, Vector3 end, float duration, RotateMode mode) =>
            new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, get, set, duration, (s, rel) =>
            {
                if (mode == RotateMode.LocalAxisAdd) return x => s * Quaternion.Euler(end * x);
                // Every mode except LocalAxisAdd lands here, so FastBeyond360 and WorldAxisAdd
                // also take the shortest way to the end rotation. In DOTween, FastBeyond360 keeps
                // turns of more than 360 degrees, and WorldAxisAdd adds the angles around world
                // axes.
                var e = Quaternion.Euler(rel ? s.eulerAngles + end : end);
                return x => Quaternion.SlerpUnclamped(s, e, x);
            });

        // Turns by the given euler angles (world axes) step by step, so that it adds up with other rotations.
        public static Tweener DOBlendableRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var applied = Quaternion.identity;
            return new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, () => applied,
                q => { target.rotation = q * Quaternion.Inverse(applied) * target.rotation; applied = q; },
                duration, (s, rel) => x => Quaternion.Euler(byValue * x));
        }

        // Punch: the scale springs out to start+punch and back, swinging past the start by elasticity, ending at the start.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var keys = new Vector3[n + 2];
            for (int i = 0; i < n; i++) keys[i + 1] = punch * (1f - (float)i / n) * (i % 2 == 0 ? 1f : -Mathf.Clamp01(elasticity));
            return V3(target, () => target.localScale, v => target.localScale = v, duration, (s, rel) => x => s + Path(keys, x)).SetEase(Ease.Linear);
        }

        // Shake: the local position jumps between random offsets (UnityEngine.Random) that fade out, ending at the start.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            V3(target, () => target.localPosition, v => target.localPosition = v, duration, (s, rel) =>
            {
                int n = Math.Max(2, (int)(vibrato * duration));
                var keys = new Vector3[n + 2];
                for (int i = 0; i < n; i++) keys[i + 1] = UnityEngine.Random.onUnitSphere * strength * (fadeOut ? 1f - (float)i / n : 1f);
                return x => s + Path(keys, x);
            }).SetEase(Ease.Linear);

        // Piecewise-linear path through keys at equal steps of x (0..1).
        static Vector3 Path(Vector3[] keys, float x)
        {
            float f = Mathf.Clamp01(x) * (keys.Length - 1);
            int i = Math.Min((int)f, keys.Length - 2);
            return Vector3.LerpUnclamped(keys[i], keys[i + 1], f - i);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, float duration) =>
            new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, duration, Plug.Color(endValue));
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, string property, float duration) =>
            new TweenerCore<Color, Color, ColorOptions>(target, () => target.GetColor(property), c => target.SetColor(property, c), duration, Plug.Color(endValue));
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration) =>
            Plug.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, string property, float duration) =>
            new TweenerCore<float, float, FloatOptions>(target, () => target.GetFloat(property), f => target.SetFloat(property, f), duration, Plug.Float(endValue));
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOOffset(this Material target, Vector2 endValue, float duration) =>
            new TweenerCore<Vector2, Vector2, VectorOptions>(target, () => target.mainTextureOffset, v => target.mainTextureOffset = v, duration, Plug.Vector2(endValue));

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Light target, Color endValue, float duration) =>
            new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, duration, Plug.Color(endValue));
        public static TweenerCore<float, float, FloatOptions> DOIntensity(this Light target, float endValue, float duration) =>
            new TweenerCore<float, float, FloatOptions>(target, () => target.intensity, f => target.intensity = f, duration, Plug.Float(endValue));

        // From the given start colours (not the renderer's current ones) to the end colours.
        public static Tweener DOColor(this LineRenderer target, Color2 startValue, Color2 endValue, float duration) =>
            new TweenerCore<Color2, Color2, ColorOptions>(target, () => new Color2(target.startColor, target.endColor),
                c => { target.startColor = c.ca; target.endColor = c.cb; }, duration,
                (s, rel) => x => new Color2(Color.LerpUnclamped(startValue.ca, endValue.ca, x), Color.LerpUnclamped(startValue.cb, endValue.cb, x)));

        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration) =>
            new TweenerCore<float, float, FloatOptions>(target, () => target.volume, f => target.volume = f, duration, Plug.Float(endValue));

        /// <summary>Kills the tweens made on this object (completing them first if asked); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => TweenManager.Kill(target, complete);
        public static int DOKill(this Material target, bool complete = false) => TweenManager.Kill(target, complete);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration) =>
            Plug.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
    }
}
