// Stand-in for UnityEngine (engine core): Instantiate's copy of a hierarchy through its serialised fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Public or [SerializeField], not static, const, readonly or [NonSerialized].
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)src == null) return CloneAsset(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var made = new List<GameObject>();
            GameObject root = Shell(src, map, made);
            root.name = src.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component from && !(from is Transform)) CopyComponent(from, (Component)kv.Value, map);

            Transform t = root.tr;
            if (parent != null) t.SetParent(parent, false);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent != null && worldSpace) { t.position = src.tr.position; t.rotation = src.tr.rotation; }

            foreach (GameObject g in made)
            {
                g.building = false;
                foreach (Component c in g.components) if (!(c is Transform)) Engine.OnComponentAdded(c);
            }
            Engine.Refresh(root);
            return (Object)map[original];
        }

        static GameObject Shell(GameObject src, Dictionary<object, object> map, List<GameObject> made)
        {
            var g = new GameObject(src.name);
            g.building = true;
            made.Add(g);
            g.layer = src.layer;
            g.tag = src.tag;
            g.activeSelfValue = src.activeSelfValue;
            map[src] = g;
            if (src.tr is RectTransform) g.tr.ReplaceWith((RectTransform)g.AttachRaw(typeof(RectTransform)));
            g.tr.CopyFrom(src.tr);
            map[src.tr] = g.tr;
            foreach (Component c in src.components)
                if (!(c is Transform) && !c.destroyed)
                {
                    Component copy = g.AttachRaw(c.GetType());
                    if (c is Behaviour b) ((Behaviour)copy).enabledValue = b.enabledValue;
                    map[c] = copy;
                }
            foreach (Transform child in src.tr.children)
            {
                GameObject gc = Shell(child.gameObject, map, made);
                gc.tr.parentT = g.tr;
                g.tr.children.Add(gc.tr);
            }
            return g;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            if (original.GetType().Namespace?.StartsWith("UnityEngine") == true) CopyAll(original, copy, original.GetType());
            else CopyFields(original, copy, original.GetType(), typeof(Object), new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static void CopyComponent(Component from, Component to, Dictionary<object, object> map)
        {
            Type stop = from is MonoBehaviour ? typeof(MonoBehaviour) : from is Behaviour ? typeof(Behaviour) : typeof(Component);
            CopyFields(from, to, from.GetType(), stop, map, 0);
        }

        static void CopyFields(object from, object to, Type type, Type stop, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && t != stop && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (IsSerialized(f) && Copyable(f.FieldType))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, depth + 1));
        }

        // Unity's serialiser never leaves a serialised string, array, List or [Serializable] class null.
        internal static void InitSerialized(object o, Type type, Type stop, int depth)
        {
            if (depth > 6) return;
            for (Type t = type; t != null && t != stop && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    Type ft = f.FieldType;
                    if (!IsSerialized(f) || !Copyable(ft) || ft.IsValueType || typeof(Object).IsAssignableFrom(ft) || f.GetValue(o) != null) continue;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        object fresh = Activator.CreateInstance(ft, true);
                        if (!ft.IsGenericType && ft.Namespace == null) InitSerialized(fresh, ft, typeof(object), depth + 1);
                        f.SetValue(o, fresh);
                    }
                }
        }

        static bool Copyable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer || t == typeof(object)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
            if (t.IsGenericType) return false;
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (depth > 10) return null;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object e in list) copy.Add(CopyValue(e, map, depth + 1));
                return copy;
            }
            if (t.IsValueType)
            {
                // Any struct passes Copyable and is copied whole, private and non-serialised
                // fields included, whereas Unity's clone carries only the serialised fields of
                // [Serializable] structs and leaves the rest at their defaults.
                if (!HasReferences(t)) return v;
                object boxed = RuntimeHelpers.GetObjectValue(v);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsPrimitive) f.SetValue(boxed, CopyValue(f.GetValue(boxed), map, depth + 1));
                return boxed;
            }
            object fresh = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            // The copied event starts empty, so listeners set in the inspector are lost as well,
            // whereas Unity's clone keeps those persistent listeners.
            if (v is Events.UnityEventBase) return fresh; // runtime listeners are not serialised
            if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) CopyAll(v, fresh, t);
            else CopyFields(v, fresh, t, typeof(object), map, depth);
            return fresh;
        }

        // Engine-side plain classes (e.g. AnimationCurve): member-wise copy.
        static void CopyAll(object from, object to, Type t)
        {
            for (; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields)) if (!f.IsStatic) f.SetValue(to, f.GetValue(from));
        }

        static readonly Dictionary<Type, bool> refs = new Dictionary<Type, bool>();
        static bool HasReferences(Type t)
        {
            if (refs.TryGetValue(t, out bool r)) return r;
            refs[t] = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HasReferences(f.FieldType))) r = true;
            refs[t] = r;
            return r;
        }
    }
}
