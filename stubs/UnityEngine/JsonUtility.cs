// Engine stand-in: JsonUtility.FromJson with the engine's rules (public and [SerializeField] fields, [Serializable] nested types,
// arrays and List<T>; no properties, no dictionaries), over System.Text.Json.Nodes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException("type");
            // Any class is constructed here, including MonoBehaviour and ScriptableObject
            // subclasses. Unity throws ArgumentException for those types and needs
            // FromJsonOverwrite on an existing instance instead.
            object o = Create(type);
            FromJsonOverwrite(json, o);
            return o;
        }

        /// <summary>
        /// This method is private here. In Unity, JsonUtility.FromJsonOverwrite is public, so
        /// callers can fill an object they already hold.
        /// </summary>
        static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonNode n;
            try { n = JsonNode.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            var obj = n as JsonObject;
            if (obj == null) throw new ArgumentException("JSON must represent an object type.");
            ReadObject(obj, objectToOverwrite, 0);
        }

        static object Create(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true); }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
            foreach (var b in chain)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (Supported(f.FieldType, true)) yield return f;
                }
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool Supported(Type t, bool allowList)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            var el = ElementType(t);
            if (el != null) return allowList && Supported(el, false);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition) return false;
            if (typeof(Object).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        // Like the engine, serializable class, array and list fields are never left null.
        static void ReadObject(JsonObject obj, object target, int depth)
        {
            foreach (var f in Fields(target.GetType()))
            {
                JsonNode v = null;
                object cur = f.GetValue(target), val;
                if (obj != null && obj.TryGetPropertyValue(f.Name, out v) && TryRead(v, f.FieldType, cur, depth, out val)) f.SetValue(target, val);
                else if (cur == null && f.FieldType != typeof(string) && depth < 7)
                {
                    var el = ElementType(f.FieldType);
                    f.SetValue(target, el != null && f.FieldType.IsArray ? Array.CreateInstance(el, 0) : Create(f.FieldType));
                    if (el == null) ReadObject(null, f.GetValue(target), depth + 1);
                }
            }
        }

        static bool TryRead(JsonNode v, Type t, object cur, int depth, out object val)
        {
            val = null;
            if (t == typeof(string))
            {
                if (v == null) return true;
                var jv = v as JsonValue; string s;
                if (jv == null) return false;
                val = jv.TryGetValue(out s) ? s : jv.ToJsonString();
                return true;
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(decimal))
            {
                var jv = v as JsonValue;
                if (jv == null) return false;
                Type nt = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                try
                {
                    object raw;
                    if (nt == typeof(bool)) { bool b; if (jv.TryGetValue(out b)) raw = b; else raw = Convert.ToDouble(Scalar(jv), CultureInfo.InvariantCulture) != 0; }
                    else if (nt == typeof(char)) { string s = Scalar(jv); raw = s.Length > 0 ? s[0] : '\0'; }
                    else raw = Convert.ChangeType(decimal.Parse(Scalar(jv), NumberStyles.Float, CultureInfo.InvariantCulture), nt, CultureInfo.InvariantCulture);
                    val = t.IsEnum ? Enum.ToObject(t, raw) : raw;
                    return true;
                }
                catch (Exception) { return false; }
            }
            var el = ElementType(t);
            if (el != null)
            {
                var arr = v as JsonArray;
                if (arr == null) { if (v != null) return false; val = t.IsArray ? (object)Array.CreateInstance(el, 0) : Create(t); return true; }
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(el));
                foreach (var item in arr)
                {
                    object x;
                    list.Add(TryRead(item, el, null, depth + 1, out x) && x != null ? x : Default(el));
                }
                if (t.IsArray) { var a = Array.CreateInstance(el, list.Count); list.CopyTo(a, 0); val = a; }
                else val = list;
                return true;
            }
            var o = v as JsonObject;
            if (o == null && v != null) return false;
            val = cur ?? Create(t);
            ReadObject(o, val, depth + 1);
            return true;
        }

        static string Scalar(JsonValue jv) { string s; return jv.TryGetValue(out s) ? s : jv.ToJsonString(); }
        static object Default(Type t) { return t == typeof(string) ? "" : Create(t); }
    }
}
