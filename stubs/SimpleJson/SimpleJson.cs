// Stands in for the SimpleJson library core (SimpleJson.SerializeObject/DeserializeObject, JsonObject,
// JsonArray), handing the work on to System.Text.Json. Objects are written from their public instance
// fields, enums as numbers; parsed numbers come back as long (integers) or double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJson
{
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString() { return SimpleJson.SerializeObject(this); }
    }

    public class JsonArray : List<object>
    {
        public override string ToString() { return SimpleJson.SerializeObject(this); }
    }

    public static class SimpleJson
    {
        static readonly JsonWriterOptions WriterOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string SerializeObject(object json)
        {
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, WriterOptions))
                Write(w, json, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static object DeserializeObject(string json)
        {
            // Malformed JSON throws System.Text.Json's JsonException here, whereas the real
            // library throws a SerializationException for an invalid JSON string.
            using (var doc = JsonDocument.Parse(json))
                return Read(doc.RootElement);
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JsonObject();
                    foreach (var p in e.EnumerateObject()) o[p.Name] = Read(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JsonArray();
                    foreach (var i in e.EnumerateArray()) a.Add(Read(i));
                    return a;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (e.TryGetInt64(out l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        static void Write(Utf8JsonWriter w, object v, int depth)
        {
            if (depth > 64) throw new InvalidOperationException("SimpleJson: nesting too deep (cycle?)");
            switch (v)
            {
                case null: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case char c: w.WriteStringValue(c.ToString()); return;
                case Enum en: w.WriteNumberValue(Convert.ToInt64(en, CultureInfo.InvariantCulture)); return;
                case float f: if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteNullValue(); return;
                case double d: if (double.IsFinite(d)) w.WriteNumberValue(d); else w.WriteNullValue(); return;
                case decimal m: w.WriteNumberValue(m); return;
                case ulong u: w.WriteNumberValue(u); return;
                case sbyte or byte or short or ushort or int or uint or long:
                    w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry kv in dict)
                    {
                        w.WritePropertyName(Convert.ToString(kv.Key, CultureInfo.InvariantCulture));
                        Write(w, kv.Value, depth + 1);
                    }
                    w.WriteEndObject();
                    return;
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (var item in list) Write(w, item, depth + 1);
                    w.WriteEndArray();
                    return;
            }
            // Only public instance fields are written here; the real library's default strategy
            // also writes public properties that have getters.
            w.WriteStartObject();
            foreach (var fi in v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                w.WritePropertyName(fi.Name);
                Write(w, fi.GetValue(v), depth + 1);
            }
            w.WriteEndObject();
        }
    }
}
