// Small working replacement for the MiniJSON library (MiniJSON.Json.Serialize / Deserialize).
// Parsing is handed to System.Text.Json. Objects come out as Dictionary<string, object>, arrays
// as List<object>, integral numbers as long, other numbers as double, true/false as bool and null
// as null. Serialize writes compact JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Parses JSON text. Returns null for null, empty or malformed text.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return ToObject(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a value as JSON. humanReadable is accepted for the callers; the output is
        /// always compact.
        /// </summary>
        public static string Serialize(object obj, bool humanReadable = false)
        {
            StringBuilder builder = new StringBuilder();
            WriteValue(builder, obj);
            return builder.ToString();
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dictionary[property.Name] = ToObject(property.Value);
                    }
                    return dictionary;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    if (element.TryGetInt64(out integer))
                    {
                        return integer;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static void WriteValue(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string text)
            {
                WriteString(builder, text);
            }
            else if (value is bool flag)
            {
                builder.Append(flag ? "true" : "false");
            }
            else if (value is IDictionary dictionary)
            {
                WriteObject(builder, dictionary);
            }
            else if (value is IList list)
            {
                WriteArray(builder, list);
            }
            else if (value is char character)
            {
                WriteString(builder, character.ToString());
            }
            else if (value is float single)
            {
                WriteNumber(builder, single, single.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is double number)
            {
                WriteNumber(builder, number, number.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is sbyte || value is byte || value is short || value is ushort || value is int ||
                     value is uint || value is long || value is ulong || value is decimal)
            {
                // Decimal is written with its own digits here, while MiniJSON converts a decimal
                // to double and writes that with the "R" format.
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(builder, value.ToString());
            }
        }

        private static void WriteObject(StringBuilder builder, IDictionary dictionary)
        {
            builder.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in dictionary)
            {
                if (!first)
                {
                    builder.Append(',');
                }
                WriteString(builder, entry.Key.ToString());
                builder.Append(':');
                WriteValue(builder, entry.Value);
                first = false;
            }
            builder.Append('}');
        }

        private static void WriteArray(StringBuilder builder, IList list)
        {
            builder.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                WriteValue(builder, list[i]);
            }
            builder.Append(']');
        }

        private static void WriteNumber(StringBuilder builder, double number, string text)
        {
            // NaN and the infinities are written as null here, whereas MiniJSON itself appends the
            // number's text, so "NaN" or "Infinity" would appear in its output.
            builder.Append(double.IsNaN(number) || double.IsInfinity(number) ? "null" : text);
        }

        internal static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }
    }
}
