// Stand-in for UnityEngine (engine core): GameObject (components, activation, tags, layers).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool activeSelfValue = true;
        internal bool isAsset, deferred, building, dontDestroyOnLoad;
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.OnCreated(this);
            tr = (Transform)AttachRaw(typeof(Transform));
            if (components != null) foreach (Type t in components) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return tr; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get { return activeSelfValue && (tr.parentT == null || tr.parentT.gameObject.activeInHierarchy); }
        }
        internal bool Live { get { return !destroyed && !isAsset && !deferred && !building && activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            Engine.Refresh(this);
        }

        /// <summary>
        /// An undefined tag just compares unequal here, unlike Unity, which reports an error for a
        /// tag missing from its tag list.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        internal Component AttachRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is MonoBehaviour) Cloner.InitSerialized(c, type, typeof(MonoBehaviour), 0);
            c.go = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(tr is RectTransform)) tr.ReplaceWith((RectTransform)AttachRaw(type));
                return tr;
            }
            // Only the first type named by RequireComponent is added here, unlike Unity, which
            // also adds the second and third types the attribute can name.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            Component c = AttachRaw(type);
            Engine.OnComponentAdded(c);
            Engine.RefreshComponent(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { var l = new List<T>(); Collect(l, false, false); return l.ToArray(); }

        void Collect<T>(List<T> list, bool children, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && children) return;
            foreach (Component c in components) if (!c.destroyed && c is T t) list.Add(t);
            if (children) foreach (Transform ch in tr.children) ch.gameObject.Collect(list, true, includeInactive);
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(l, true, includeInactive);
            return l.Count > 0 ? l[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(l, true, includeInactive);
            return l.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            T[] a = GetComponentsInParent<T>(false);
            return a.Length > 0 ? a[0] : default(T);
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (Transform t = tr; t != null; t = t.parentT)
                if (includeInactive || t.gameObject.activeInHierarchy) t.gameObject.Collect(l, false, true);
            return l.ToArray();
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject g in Engine.SceneObjects())
                if (g.activeInHierarchy && (g.name == name || (name.Contains("/") && g.PathMatches(name)))) return g;
            return null;
        }
        bool PathMatches(string path)
        {
            string[] parts = path.TrimStart('/').Split('/');
            Transform t = tr;
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parentT)
                if (t == null || t.gameObject.name != parts[i]) return false;
            return !path.StartsWith("/") || t == null;
        }
    }
}
