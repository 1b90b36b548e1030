// Stand-in for Unity's Animator (with StateMachineBehaviour) and legacy Animation, written from the scripts' calls: the
// controller assets are not in the repository, so the host builds each animator's state machine in code (AddParameter,
// AddState, AddTransition); both run once a frame after Update while their component is active and enabled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        readonly string stateName;
        public float normalizedTime { get; }
        public float length { get; }
        internal AnimatorStateInfo(string name, float normalizedTime, float length) { stateName = name; this.normalizedTime = normalizedTime; this.length = length; }
        public bool IsName(string name) => stateName != null && (name == stateName || name == "Base Layer." + stateName);
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimatorConditionMode { If = 1, IfNot = 2, Greater = 3, Less = 4, Equals = 6, NotEqual = 7 }

    /// <summary>A condition of a transition: a trigger set or bool true (If), bool false (IfNot), a number compared with threshold.</summary>
    public readonly struct AnimatorCondition
    {
        public readonly AnimatorConditionMode mode;
        public readonly string parameter;
        public readonly float threshold;
        public AnimatorCondition(AnimatorConditionMode mode, string parameter, float threshold = 0f) { this.mode = mode; this.parameter = parameter; this.threshold = threshold; }
        public static AnimatorCondition If(string parameter) => new AnimatorCondition(AnimatorConditionMode.If, parameter);
        public static AnimatorCondition IfNot(string parameter) => new AnimatorCondition(AnimatorConditionMode.IfNot, parameter);
        public static AnimatorCondition Greater(string parameter, float value) => new AnimatorCondition(AnimatorConditionMode.Greater, parameter, value);
        public static AnimatorCondition Less(string parameter, float value) => new AnimatorCondition(AnimatorConditionMode.Less, parameter, value);
        public static AnimatorCondition Equal(string parameter, float value) => new AnimatorCondition(AnimatorConditionMode.Equals, parameter, value);
        public static AnimatorCondition NotEqual(string parameter, float value) => new AnimatorCondition(AnimatorConditionMode.NotEqual, parameter, value);
    }

    public sealed class AnimatorState
    {
        public string name { get; }
        public float length { get; }
        public StateMachineBehaviour[] behaviours { get; internal set; }
        internal List<AnimatorStateTransition> transitions = new List<AnimatorStateTransition>();
        internal AnimatorState(string name, float length, StateMachineBehaviour[] behaviours) { this.name = name; this.length = length; this.behaviours = behaviours; }
    }

    /// <summary>An instant transition: taken when all conditions hold and, with hasExitTime, once normalizedTime ≥ exitTime.</summary>
    public sealed class AnimatorStateTransition
    {
        public AnimatorState destinationState { get; internal set; }
        public AnimatorCondition[] conditions { get; internal set; }
        public bool hasExitTime;
        public float exitTime = 1f;
    }

    public class Animator : Behaviour
    {
        // The controller: shared by reference when Instantiate copies the fields, so AfterCopy gives the copy its own.
        sealed class Controller
        {
            public List<AnimatorState> states = new List<AnimatorState>();
            public List<AnimatorStateTransition> anyState = new List<AnimatorStateTransition>();
            public Dictionary<string, (AnimatorControllerParameterType type, float value)> parameters = new Dictionary<string, (AnimatorControllerParameterType, float)>();
            public AnimatorState defaultState;

            public Controller Clone()
            {
                var copy = new Controller { parameters = new Dictionary<string, (AnimatorControllerParameterType, float)>(parameters) };
                var map = states.ToDictionary(s => s, s => new AnimatorState(s.name, s.length,
                    s.behaviours.Select(b => (StateMachineBehaviour)b?.CloneAsset()).ToArray()));
                AnimatorStateTransition Map(AnimatorStateTransition t) => new AnimatorStateTransition
                    { destinationState = map[t.destinationState], conditions = t.conditions, hasExitTime = t.hasExitTime, exitTime = t.exitTime };
                foreach (var s in states) { map[s].transitions = s.transitions.Select(Map).ToList(); copy.states.Add(map[s]); }
                copy.anyState = anyState.Select(Map).ToList();
                copy.defaultState = defaultState == null ? null : map[defaultState];
                return copy;
            }
        }

        Controller controller = new Controller();
        [NonSerialized] Dictionary<string, float> values;
        [NonSerialized] readonly HashSet<string> warned = new HashSet<string>();
        [NonSerialized] AnimatorState current;
        [NonSerialized] float stateTime;
        [NonSerialized] int epoch;

        internal override void AfterCopy() => controller = controller.Clone();
        internal override void OnLive(bool live)
        {
            AnimationLoop.Set(this, live);
            if (live) return;
            // As Unity does on disable: back to the entry state and the default parameter values (no OnStateExit).
            epoch++; current = null; values = null; stateTime = 0f;
        }

        // ---- The host's part: builds the state machine that the missing controller asset holds.
        public void AddParameter(string name, AnimatorControllerParameterType type, float defaultValue = 0f)
        {
            controller.parameters[name] = (type, defaultValue);
            if (values != null) values[name] = defaultValue;
        }
        /// <summary>Adds a state; the first one added is the default (entry) state. The behaviours belong to this animator.</summary>
        public AnimatorState AddState(string name, float length = 1f, params StateMachineBehaviour[] behaviours)
        {
            var s = new AnimatorState(name, length, behaviours ?? new StateMachineBehaviour[0]);
            controller.states.Add(s);
            controller.defaultState ??= s;
            return s;
        }
        public AnimatorState defaultState { get => controller.defaultState; set => controller.defaultState = value; }
        /// <summary>A transition from a state (from == null: from any state) to another, on all the conditions; triggers
        /// used in If conditions are consumed when it is taken. Transitions are checked in the order they were added.</summary>
        public AnimatorStateTransition AddTransition(AnimatorState from, AnimatorState to, params AnimatorCondition[] conditions)
        {
            var t = new AnimatorStateTransition { destinationState = to ?? throw new ArgumentNullException(nameof(to)), conditions = conditions ?? new AnimatorCondition[0] };
            (from == null ? controller.anyState : from.transitions).Add(t);
            return t;
        }
        public AnimatorStateTransition AddAnyStateTransition(AnimatorState to, params AnimatorCondition[] conditions) => AddTransition(null, to, conditions);

        // ---- Parameters, as the scripts use them.
        Dictionary<string, float> Values => values ??= controller.parameters.ToDictionary(p => p.Key, p => p.Value.value);
        bool Has(string name)
        {
            if (Values.ContainsKey(name)) return true;
            var message = controller.states.Count == 0 ? "Animator is not playing an AnimatorController" : $"Parameter '{name}' does not exist.";
            if (warned.Add(message)) Debug.LogWarning(message);
            return false;
        }
        void Set(string name, float value) { if (Has(name)) Values[name] = value; }
        float Get(string name) => Has(name) ? Values[name] : 0f;

        public void SetBool(string name, bool value) => Set(name, value ? 1f : 0f);
        public bool GetBool(string name) => Get(name) != 0f;
        public void SetInteger(string name, int value) => Set(name, value);
        public int GetInteger(string name) => (int)Get(name);
        public void SetFloat(string name, float value) => Set(name, value);
        public float GetFloat(string name) => Get(name);
        public void SetTrigger(string name) => Set(name, 1f);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var s = current ?? controller.defaultState;
            return s == null ? default : Info(s, current == null ? 0f : stateTime);
        }
        // Transitions are instant, so an animator is never between two states.
        public bool IsInTransition(int layerIndex) => false;

        static AnimatorStateInfo Info(AnimatorState s, float time) => new AnimatorStateInfo(s.name, s.length > 0f ? time / s.length : 1f, s.length);

        bool Holds(AnimatorCondition c)
        {
            if (!Values.TryGetValue(c.parameter ?? "", out var v)) return false;
            switch (c.mode)
            {
                case AnimatorConditionMode.If: return v != 0f;
                case AnimatorConditionMode.IfNot: return v == 0f;
                case AnimatorConditionMode.Greater: return v > c.threshold;
                case AnimatorConditionMode.Less: return v < c.threshold;
                case AnimatorConditionMode.Equals: return v == c.threshold;
                default: return v != c.threshold;
            }
        }
        bool Ready(AnimatorStateTransition t) =>
            (!t.hasExitTime || Info(current, stateTime).normalizedTime >= t.exitTime) && t.conditions.All(Holds);

        // One frame: the entry state on the first, then at most one transition (checked before this frame's callbacks,
        // so what the behaviours set is seen on the next frame), else OnStateUpdate and OnStateMove.
        internal void Tick(float dt)
        {
            int run = epoch;
            if (controller.defaultState == null) return;
            if (current == null) { Enter(controller.defaultState, run); return; }
            stateTime += dt;
            var t = controller.anyState.FirstOrDefault(Ready) ?? current.transitions.FirstOrDefault(Ready);
            if (t == null)
            {
                Call(current, (b, i) => b.OnStateUpdate(this, i, 0), run);
                Call(current, (b, i) => b.OnStateMove(this, i, 0), run);
                return;
            }
            foreach (var c in t.conditions)
                if (c.mode == AnimatorConditionMode.If && controller.parameters.TryGetValue(c.parameter, out var p) && p.type == AnimatorControllerParameterType.Trigger)
                    Values[c.parameter] = 0f;
            if (Call(current, (b, i) => b.OnStateExit(this, i, 0), run)) Enter(t.destinationState, run);
        }
        void Enter(AnimatorState s, int run)
        {
            current = s;
            stateTime = 0f;
            Call(s, (b, i) => b.OnStateEnter(this, i, 0), run);
        }
        // Calls each behaviour of the state; false once the animator was destroyed, disabled or reset by a callback.
        bool Call(AnimatorState s, Action<StateMachineBehaviour, AnimatorStateInfo> callback, int run)
        {
            foreach (var b in s.behaviours)
            {
                if (destroyed || !live || epoch != run) return false;
                if (b == null) continue;
                try { callback(b, Info(s, stateTime)); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return !destroyed && live && epoch == run;
        }
    }

    public sealed class AnimationState
    {
        public string name { get; }
        public float length { get; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
        public bool enabled { get; internal set; }
        internal readonly bool loop;
        internal AnimationState(string name, float length, bool loop) { this.name = name; this.length = length; this.loop = loop; }
        internal AnimationState Copy() => new AnimationState(name, length, loop) { speed = speed };
    }

    /// <summary>The legacy Animation: named clips of a given length; Play plays the first (default) clip.</summary>
    public sealed class Animation : Behaviour, IEnumerable<AnimationState>
    {
        List<AnimationState> clips = new List<AnimationState>();
        public bool playAutomatically = true;

        /// <summary>The host's part: adds a clip; a looping one plays until stopped, its normalizedTime going past 1.</summary>
        public AnimationState AddClip(string name, float length, bool loop = false)
        {
            var s = new AnimationState(name, length, loop);
            clips.RemoveAll(c => c.name == name);
            clips.Add(s);
            return s;
        }

        public AnimationState this[string name] => clips.FirstOrDefault(c => c.name == name);
        public bool isPlaying => clips.Any(c => c.enabled);
        public bool Play()
        {
            if (clips.Count == 0) return false;
            foreach (var c in clips) c.enabled = false;
            clips[0].enabled = true;
            clips[0].time = 0f;
            return true;
        }
        public void Stop() { foreach (var c in clips) { c.enabled = false; c.time = 0f; } }

        public IEnumerator<AnimationState> GetEnumerator() => clips.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void AfterCopy() => clips = clips.Select(c => c.Copy()).ToList();
        internal override void OnLive(bool live)
        {
            AnimationLoop.Set(this, live);
            if (!live) Stop();
            else if (playAutomatically) Play();
        }
        internal void Tick(float dt)
        {
            foreach (var c in clips.Where(c => c.enabled))
            {
                c.time += dt * c.speed;
                if (!c.loop && c.time >= c.length) { c.enabled = false; c.time = 0f; }
            }
        }
    }

    // Runs the live animators and animations once a frame, after Update.
    static class AnimationLoop
    {
        static readonly List<Behaviour> running = new List<Behaviour>();
        static AnimationLoop()
        {
            Engine.AfterUpdate += Tick;
            Engine.ResetHooks += running.Clear;
        }
        internal static void Set(Behaviour b, bool live) { running.Remove(b); if (live) running.Add(b); }
        static void Tick()
        {
            float dt = Time.deltaTime;
            foreach (var b in running.ToArray())
            {
                if (b.destroyed || !b.live) continue;
                if (b is Animator a) a.Tick(dt);
                else ((Animation)b).Tick(dt);
            }
        }
    }
}
