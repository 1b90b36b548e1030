// Stand-in for Unity's Keyframe, AnimationCurve: written from what the game's scripts call; real maths.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keyframes with tangents, and a curve that keeps its keys sorted by time, recomputes smooth
    /// tangents for keys added by time and value, and evaluates each segment between keys as a
    /// cubic Hermite spline.
    /// </summary>
    public struct Keyframe
    {
        float m_Time, m_Value, m_InTangent, m_OutTangent;
        internal bool autoTangents;

        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; autoTangents = false;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set { m_InTangent = value; autoTangents = false; } }
        public float outTangent { get => m_OutTangent; set { m_OutTangent = value; autoTangents = false; } }

        internal void SetAutoTangent(float slope) { m_InTangent = slope; m_OutTangent = slope; }
    }

    // Keys are kept sorted by time; segments are cubic Hermite splines using the keys' tangents (slopes, value per time).
    public class AnimationCurve
    {
        readonly List<Keyframe> list = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => list.ToArray();
            set
            {
                list.Clear();
                if (value != null) list.AddRange(value.OrderBy(k => k.time));
                UpdateAutoTangents();
            }
        }

        public int length => list.Count;
        public Keyframe this[int index] => list[index];

        public int AddKey(float time, float value)
        {
            var k = new Keyframe(time, value) { autoTangents = true };
            return AddKey(k);
        }

        // Returns the index the key was inserted at, or -1 if a key already exists at that time.
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < list.Count && list[i].time < key.time) i++;
            if (i < list.Count && list[i].time == key.time) return -1;
            list.Insert(i, key);
            UpdateAutoTangents();
            return i;
        }

        public void RemoveKey(int index)
        {
            if (index < 0 || index >= list.Count) throw new ArgumentOutOfRangeException(nameof(index));
            list.RemoveAt(index);
            UpdateAutoTangents();
        }

        // Catmull-Rom-like slope: through the two neighbours for inner keys, towards the only neighbour at the ends.
        float SmoothSlope(int i)
        {
            if (list.Count < 2) return 0;
            int a = Math.Max(i - 1, 0), b = Math.Min(i + 1, list.Count - 1);
            float dt = list[b].time - list[a].time;
            return dt == 0 ? 0 : (list[b].value - list[a].value) / dt;
        }

        void UpdateAutoTangents()
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].autoTangents) continue;
                var k = list[i];
                k.SetAutoTangent(SmoothSlope(i));
                list[i] = k;
            }
        }

        public float Evaluate(float time)
        {
            int n = list.Count;
            if (n == 0) return 0;
            // Before the first key and after the last one, the end values hold, as with Unity's
            // default clamp wrap mode; this stub's curve has no pre- or post-wrap setting to
            // change that.
            if (time <= list[0].time) return list[0].value;
            if (time >= list[n - 1].time) return list[n - 1].value;
            int i = 1;
            while (list[i].time < time) i++;
            Keyframe k0 = list[i - 1], k1 = list[i];
            float dt = k1.time - k0.time;
            if (dt <= 0) return k1.value;
            float m0 = k0.outTangent, m1 = k1.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;
            float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float s = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, s), new Keyframe(timeEnd, valueEnd, s, 0));
        }

    }
}
