// Stand-in for Unity's MonoBehaviour with Invoke/InvokeRepeating and coroutines (yield null, WaitForSeconds,
// AsyncOperation, Coroutine), run by the Engine's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] readonly List<(string method, float time, float rate)> invokes = new List<(string, float, float)>();
        [NonSerialized] readonly List<Coroutine> coroutines = new List<Coroutine>();

        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time, -1f));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => invokes.Add((methodName, Time.time + time, repeatRate));
        public void CancelInvoke() => invokes.Clear();
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);

        /// <summary>
        /// The routine starts even on an inactive object in this stub, unlike Unity, which logs an
        /// error and starts no coroutine there.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(routine);
            coroutines.Add(c);
            c.Advance();
            return c;
        }
        public void StopAllCoroutines() { foreach (var c in coroutines) c.isDone = true; coroutines.Clear(); }

        public static void print(object message) => Debug.Log(message);

        // Called once a frame after Update: due invokes, then the coroutines whose wait is over.
        internal void RunTimers()
        {
            for (int i = 0; i < invokes.Count && !destroyed; i++)
            {
                var inv = invokes[i];
                if (inv.time > Time.time) continue;
                if (inv.rate >= 0f) invokes[i] = (inv.method, inv.time + Math.Max(inv.rate, 0.0001f), inv.rate);
                else invokes.RemoveAt(i--);
                if (!Engine.HasMessage(this, inv.method)) Debug.LogError($"Trying to Invoke method: {GetType().Name}.{inv.method} couldn't be called.");
                else Engine.Send(this, inv.method);
            }
            if (!gameObject.activeInHierarchy) return;
            foreach (var c in coroutines.ToArray())
            {
                if (destroyed) return;
                if (c.Ready) c.Advance();
                if (c.isDone) coroutines.Remove(c);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly IEnumerator routine;
        object waitingFor;
        float resumeAt;
        int frame;
        internal bool isDone;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        /// <summary>
        /// A yielded IEnumerator counts as a one-frame wait in this stub, unlike Unity, which runs
        /// it as a nested coroutine.
        /// </summary>
        internal bool Ready => !isDone && Time.frameCount > frame && (waitingFor switch
        {
            WaitForSeconds _ => Time.time >= resumeAt,
            Coroutine c => c.isDone,
            AsyncOperation op => op.isDone,
            _ => true,
        });

        internal void Advance()
        {
            frame = Time.frameCount;
            try
            {
                if (!routine.MoveNext()) { isDone = true; return; }
            }
            catch (Exception e) { isDone = true; Debug.LogException(e); return; }
            waitingFor = routine.Current;
            if (waitingFor is WaitForSeconds w) resumeAt = Time.time + w.seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress is fixed at 0.9 until the load is done in this stub, unlike Unity, which
        /// reports the load's real progress.
        /// </summary>
        public float progress => isDone ? 1f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
    }
}
