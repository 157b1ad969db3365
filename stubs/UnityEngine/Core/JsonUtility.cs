// Stand-in for UnityEngine.JsonUtility: System.Text.Json over serialised fields (public or [SerializeField]).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions compact = Make(false), pretty = Make(true);

        static JsonSerializerOptions Make(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(FieldsOnly);
            return new JsonSerializerOptions
            {
                WriteIndented = indented,
                IncludeFields = true,
                NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = resolver,
                Converters = { new ObjectRefConverter() }
            };
        }

        // Unity serialises fields only: public ones and [SerializeField] ones, not static, const or [NonSerialized].
        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object || info.Type.IsPrimitive) return;
            info.Properties.Clear();
            for (Type t = info.Type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Cloner.IsSerialized(f)) continue;
                    JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    FieldInfo field = f;
                    p.Get = o => field.GetValue(o);
                    p.Set = (o, v) => field.SetValue(o, v);
                    info.Properties.Add(p);
                }
        }

        // Engine objects are written as {"instanceID":n} and read back as null, like Unity outside the editor.
        class ObjectRefConverter : JsonConverterFactory
        {
            public override bool CanConvert(Type t) { return typeof(Object).IsAssignableFrom(t); }
            public override JsonConverter CreateConverter(Type t, JsonSerializerOptions o)
            {
                return (JsonConverter)Activator.CreateInstance(typeof(Ref<>).MakeGenericType(t));
            }
            class Ref<T> : JsonConverter<T> where T : Object
            {
                public override T Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) { r.Skip(); return null; }
                public override void Write(Utf8JsonWriter w, T v, JsonSerializerOptions o)
                {
                    w.WriteStartObject();
                    w.WriteNumber("instanceID", Object.Alive(v) ? v.GetInstanceID() : 0);
                    w.WriteEndObject();
                }
            }
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // A MonoBehaviour itself is written through its own fields.
            if (obj is Object) return JsonSerializer.Serialize(Fields(obj), prettyPrint ? pretty : compact);
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        static Dictionary<string, object> Fields(object obj)
        {
            var d = new Dictionary<string, object>();
            for (Type t = obj.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Cloner.IsSerialized(f) && !d.ContainsKey(f.Name)) d[f.Name] = f.GetValue(obj);
            return d;
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            return JsonSerializer.Deserialize(json, type, compact);
        }
    }
}
