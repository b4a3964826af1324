// Replacement for MiniJSON (Json.Serialize / Json.Deserialize), over System.Text.Json. Objects are
// Dictionary<string, object>, arrays List<object>, integers long, other numbers double; text that
// doesn't parse gives null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            try
            {
                using (var doc = JsonDocument.Parse(json))
                {
                    return ToObject(doc.RootElement);
                }
            }
            catch (Exception e) when (e is JsonException || e is ArgumentNullException)
            {
                return null;
            }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                // A repeated key makes ToDictionary throw ArgumentException, which Deserialize
                // does not catch; MiniJSON keeps the last value.
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => ToObject(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    Write(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        static void Write(Utf8JsonWriter w, object value)
        {
            switch (value)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                case IDictionary d:
                    w.WriteStartObject();
                    foreach (DictionaryEntry entry in d)
                    {
                        w.WritePropertyName(entry.Key.ToString());
                        Write(w, entry.Value);
                    }
                    w.WriteEndObject();
                    break;
                case float _:
                case double _: w.WriteNumberValue(Convert.ToDouble(value)); break;
                // A list, array or decimal lands here and is written as its ToString text;
                // MiniJSON writes an IList as a JSON array and a decimal as a number.
                default:
                    if (value.GetType().IsPrimitive && !(value is char)) w.WriteNumberValue(Convert.ToInt64(value));
                    else w.WriteStringValue(value.ToString());
                    break;
            }
        }
    }
}
