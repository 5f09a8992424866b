// Replaces the SimpleJson serializer (namespace SimpleJson: SimpleJson, IJsonSerializerStrategy, PocoJsonSerializerStrategy) as JsonTree and IPublicMsg.cs use it; parsing and writing go through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJson
{
    public interface IJsonSerializerStrategy
    {
        bool TrySerializeNonPrimitiveObject(object input, out object output);
        object DeserializeObject(object value, Type type);
    }

    // Objects become instances of the asked dictionary type (nested ones too), arrays List<object>.
    public class PocoJsonSerializerStrategy : IJsonSerializerStrategy
    {
        /// <summary>
        /// This always declines, so Write throws InvalidOperationException for any object outside
        /// its built-in cases. SimpleJson's PocoJsonSerializerStrategy also writes dates, GUIDs,
        /// URIs and the public fields and properties of plain classes.
        /// </summary>
        public virtual bool TrySerializeNonPrimitiveObject(object input, out object output)
        {
            output = null;
            return false;
        }

        public virtual object DeserializeObject(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value) && !(value is IDictionary<string, object>))
                return value;
            if (value is IDictionary<string, object> || value is List<object>)
            {
                // Only a concrete IDictionary<string, object> type can take a parsed object or
                // array. SimpleJson's strategy also fills plain classes, lists and arrays by
                // reflection, but here those targets throw InvalidCastException.
                if (!typeof(IDictionary<string, object>).IsAssignableFrom(type) || type.IsAbstract)
                    return type.IsInstanceOfType(value) ? value : throw new InvalidCastException("cannot read JSON into " + type);
                return Build(value, type);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static object Build(object value, Type dictType)
        {
            if (value is IDictionary<string, object> src)
            {
                var d = (IDictionary<string, object>)Activator.CreateInstance(dictType);
                foreach (var kv in src)
                    d[kv.Key] = Build(kv.Value, dictType);
                return d;
            }
            if (value is List<object> list)
            {
                var l = new List<object>(list.Count);
                foreach (var e in list)
                    l.Add(Build(e, dictType));
                return l;
            }
            return value;
        }
    }

    public static class SimpleJson
    {
        static readonly JsonWriterOptions s_writerOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        // Objects as Dictionary<string, object>, arrays as List<object>, integers as long, other numbers as double; null if the text is not JSON.
        public static object DeserializeObject(string json)
        {
            // Malformed JSON gives null here, whereas SimpleJson's DeserializeObject throws a
            // SerializationException.
            try
            {
                return Parse(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static T DeserializeObject<T>(string json, IJsonSerializerStrategy jsonSerializerStrategy)
        {
            // Malformed JSON throws JsonException here, not SimpleJson's SerializationException.
            return (T)jsonSerializerStrategy.DeserializeObject(Parse(json), typeof(T));
        }

        public static string SerializeObject(object json, IJsonSerializerStrategy jsonSerializerStrategy)
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, s_writerOptions))
                    Write(w, json, jsonSerializerStrategy);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static object Parse(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json ?? string.Empty))
                return Read(doc.RootElement);
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                        d[p.Name] = Read(p.Value);
                    return d;
                case JsonValueKind.Array:
                    var l = new List<object>();
                    foreach (JsonElement x in e.EnumerateArray())
                        l.Add(Read(x));
                    return l;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long n;
                    return e.TryGetInt64(out n) ? (object)n : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        static void Write(Utf8JsonWriter w, object v, IJsonSerializerStrategy strategy)
        {
            switch (v)
            {
                case null: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case char c: w.WriteStringValue(c.ToString()); return;
                case Enum en: w.WriteNumberValue(Convert.ToInt64(en, CultureInfo.InvariantCulture)); return;
                case float f: w.WriteNumberValue(f); return;
                case double db: w.WriteNumberValue(db); return;
                case decimal m: w.WriteNumberValue(m); return;
                case ulong ul: w.WriteNumberValue(ul); return;
                case sbyte or byte or short or ushort or int or uint or long:
                    w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return;
                case IDictionary<string, object> dict:
                    w.WriteStartObject();
                    foreach (var kv in dict)
                    {
                        w.WritePropertyName(kv.Key);
                        Write(w, kv.Value, strategy);
                    }
                    w.WriteEndObject();
                    return;
                case IDictionary od:
                    w.WriteStartObject();
                    foreach (DictionaryEntry kv in od)
                    {
                        w.WritePropertyName(Convert.ToString(kv.Key, CultureInfo.InvariantCulture));
                        Write(w, kv.Value, strategy);
                    }
                    w.WriteEndObject();
                    return;
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (object x in list)
                        Write(w, x, strategy);
                    w.WriteEndArray();
                    return;
            }
            object output;
            if (!strategy.TrySerializeNonPrimitiveObject(v, out output))
                throw new InvalidOperationException("cannot write " + v.GetType() + " as JSON");
            Write(w, output, strategy);
        }
    }
}
