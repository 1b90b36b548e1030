// Stand-in for Unity's GameObject, Component and Behaviour: written from what the game's scripts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool asset, dontDestroy;
        [NonSerialized] bool active = true;
        [NonSerialized] string gameObjectTag = "Untagged";
        [NonSerialized] int gameObjectLayer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponentUninitialized(typeof(Transform));
            Engine.Register(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is stored as the tag in this stub, unlike Unity, whose tag setter throws for
        /// a tag not defined in the project's tag list.
        /// </summary>
        public string tag { get => gameObjectTag; set => gameObjectTag = value; }
        /// <summary>
        /// Any number is stored as the layer in this stub, unlike Unity, which rejects a layer
        /// outside 0 to 31.
        /// </summary>
        public int layer { get => gameObjectLayer; set => gameObjectLayer = value; }
        public bool CompareTag(string tag) => gameObjectTag == tag;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool InScene => !transform.root.gameObject.asset && !destroyed;

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.RefreshHierarchy(this);
        }
        internal void SetActiveSilently(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = AddComponentUninitialized(type);
            Engine.Refresh(c);
            return c;
        }
        internal Component AddComponentUninitialized(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Register(c);
            return c;
        }

        internal IEnumerable<Component> Alive => components.Where(c => !c.destroyed);
        public T GetComponent<T>() => Alive.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => Alive.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => Alive.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            void Walk(GameObject go)
            {
                if (!includeInactive && !go.activeInHierarchy) return;
                found.AddRange(go.Alive.OfType<T>());
                foreach (Transform child in go.transform) Walk(child.gameObject);
            }
            Walk(this);
            return found.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains('/') ? ("/" + PathOf(go)).EndsWith("/" + name.TrimStart('/')) : go.name == name) return go;
            }
            return null;
        }
        static string PathOf(GameObject go) => go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.SceneObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        [NonSerialized] internal bool awoken, live, started;

        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public override string name { get => owner.name; set => owner.name = value; }
        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        // Called on a copy made by Instantiate once its fields are filled in.
        internal virtual void AfterCopy() { }
        // The engine's own components hear of their life here (scripts get their messages by name).
        internal virtual void OnLive(bool live) { }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; Engine.Refresh(this); }
        }
        public bool isActiveAndEnabled => live;
    }
}
