// Small working replacement for the SimpleJSON library (JSON.Parse and the JSONNode tree).
// Parsing is handed to System.Text.Json. A key that an object does not hold reads as an empty
// node: Value "", AsInt 0, AsBool false, AsObject an empty object, AsArray an empty array, and it
// compares equal to null, as does a JSON null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>
        /// Parses JSON text into a node tree. Returns null for empty or malformed text.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text))
                {
                    return JSONNode.FromElement(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public abstract class JSONNode
    {
        public virtual JSONNode this[string key]
        {
            // The base node answers every key with a new JSONMissing, which compares equal to
            // null. SimpleJSON's base JSONNode returns null itself.
            get { return new JSONMissing(); }
            set { }
        }

        public virtual JSONNode this[int index]
        {
            get { return new JSONMissing(); }
            set { }
        }

        public virtual string Value
        {
            get { return string.Empty; }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual int AsInt
        {
            get
            {
                double number;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    // Value is parsed as a double and truncated toward zero, so "2.7" gives 2 and
                    // "1e3" gives 1000. SimpleJSON's int.TryParse gives 0 for both.
                    return (int)number;
                }
                return 0;
            }
        }

        public virtual bool AsBool
        {
            get
            {
                bool flag;
                if (bool.TryParse(Value, out flag))
                {
                    return flag;
                }
                // Text that is not true/false falls back to the number here, so "0" and "abc" give
                // false and "5" gives true. SimpleJSON returns true for any non-empty text.
                return AsInt != 0;
            }
        }

        public virtual JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        /// <summary>
        /// True for a JSON null and for a key that was not there.
        /// </summary>
        internal virtual bool IsNull
        {
            get { return false; }
        }

        public static implicit operator string(JSONNode node)
        {
            return (node == null) ? null : node.Value;
        }

        public static implicit operator JSONNode(string text)
        {
            return new JSONData(text);
        }

        public static bool operator ==(JSONNode node, object other)
        {
            if (ReferenceEquals(node, other))
            {
                return true;
            }
            bool nodeIsNull = ReferenceEquals(node, null) || node.IsNull;
            bool otherIsNull = ReferenceEquals(other, null) || (other is JSONNode otherNode && otherNode.IsNull);
            return nodeIsNull && otherIsNull;
        }

        public static bool operator !=(JSONNode node, object other)
        {
            return !(node == other);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            Write(builder);
            return builder.ToString();
        }

        internal abstract void Write(StringBuilder builder);

        internal static JSONNode FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj.Add(property.Name, FromElement(property.Value));
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Add(FromElement(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return new JSONData(element.GetString());
                case JsonValueKind.Number:
                    return JSONData.Number(element.GetRawText());
                case JsonValueKind.True:
                    return new JSONData(true);
                case JsonValueKind.False:
                    return new JSONData(false);
                default:
                    return JSONData.Null();
            }
        }

        internal static void WriteString(StringBuilder builder, string text)
        {
            MiniJSON.Json.WriteString(builder, text);
        }
    }

    /// <summary>
    /// A JSON object. Keys keep the order they were added in.
    /// </summary>
    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

        public override JSONNode this[string key]
        {
            get
            {
                int index = IndexOf(key);
                // A missing key gives a detached JSONMissing that nothing links back to this
                // object, so node["a"]["b"] = x stores nothing here. SimpleJSON returns a lazy
                // creator that adds the key to its parent once a value is assigned.
                return (index >= 0) ? items[index].Value : new JSONMissing();
            }
            set { Add(key, value); }
        }

        public override JSONNode this[int index]
        {
            get { return (index >= 0 && index < items.Count) ? items[index].Value : new JSONMissing(); }
            set
            {
                if (index >= 0 && index < items.Count)
                {
                    items[index] = new KeyValuePair<string, JSONNode>(items[index].Key, value);
                }
            }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Sets a key, replacing the value it held.
        /// </summary>
        public void Add(string key, JSONNode value)
        {
            int index = IndexOf(key);
            if (index >= 0)
            {
                items[index] = new KeyValuePair<string, JSONNode>(key, value);
            }
            else
            {
                items.Add(new KeyValuePair<string, JSONNode>(key, value));
            }
        }

        public bool ContainsKey(string key)
        {
            return IndexOf(key) >= 0;
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void Write(StringBuilder builder)
        {
            builder.Append('{');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                WriteString(builder, items[i].Key);
                builder.Append(':');
                WriteNode(builder, items[i].Value);
            }
            builder.Append('}');
        }

        private int IndexOf(string key)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Key == key)
                {
                    return i;
                }
            }
            return -1;
        }

        internal static void WriteNode(StringBuilder builder, JSONNode node)
        {
            if (ReferenceEquals(node, null))
            {
                builder.Append("null");
            }
            else
            {
                node.Write(builder);
            }
        }
    }

    /// <summary>
    /// A JSON array.
    /// </summary>
    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        private readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return (index >= 0 && index < items.Count) ? items[index] : new JSONMissing(); }
            set
            {
                if (index >= 0 && index < items.Count)
                {
                    items[index] = value;
                }
                else
                {
                    items.Add(value);
                }
            }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public void Add(JSONNode value)
        {
            items.Add(value);
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void Write(StringBuilder builder)
        {
            builder.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                JSONClass.WriteNode(builder, items[i]);
            }
            builder.Append(']');
        }
    }

    /// <summary>
    /// A string, number, true/false or null.
    /// </summary>
    public class JSONData : JSONNode
    {
        private enum Kind { String, Number, Bool, Null }

        private readonly string value;
        private readonly Kind kind;

        public JSONData(string value)
        {
            this.value = value ?? string.Empty;
            kind = Kind.String;
        }

        public JSONData(bool value)
        {
            this.value = value ? "true" : "false";
            kind = Kind.Bool;
        }

        private JSONData(string value, Kind kind)
        {
            this.value = value;
            this.kind = kind;
        }

        internal static JSONData Number(string text)
        {
            return new JSONData(text, Kind.Number);
        }

        internal static JSONData Null()
        {
            return new JSONData(string.Empty, Kind.Null);
        }

        public override string Value
        {
            get { return value; }
        }

        internal override bool IsNull
        {
            get { return kind == Kind.Null; }
        }

        internal override void Write(StringBuilder builder)
        {
            switch (kind)
            {
                case Kind.String:
                    WriteString(builder, value);
                    break;
                case Kind.Null:
                    builder.Append("null");
                    break;
                default:
                    builder.Append(value);
                    break;
            }
        }
    }

    /// <summary>
    /// What an object or array answers for a key or index it does not hold.
    /// </summary>
    internal class JSONMissing : JSONNode
    {
        public override JSONClass AsObject
        {
            // Each read makes a new empty object that is not attached to the parent, so keys added
            // to it are lost. SimpleJSON's lazy creator stores the created object under the
            // missing key.
            get { return new JSONClass(); }
        }

        public override JSONArray AsArray
        {
            get { return new JSONArray(); }
        }

        internal override bool IsNull
        {
            get { return true; }
        }

        internal override void Write(StringBuilder builder)
        {
            builder.Append("null");
        }
    }
}
