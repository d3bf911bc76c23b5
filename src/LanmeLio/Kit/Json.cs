using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web.Script.Serialization;

namespace LanmeLio.Kit
{
    // Plain JSON for the program's small files. Parse gives JsonObject for objects, object[] for
    // arrays, and string, bool, int, long or decimal for the rest; the readers below take any of
    // those, so a caller never casts.
    internal static class Json
    {
        private static readonly CultureInfo C = CultureInfo.InvariantCulture;

        /// <summary>
        /// Reads JSON text. Text that is not JSON throws FormatException, the one failure callers
        /// catch besides file errors. Empty text gives null.
        /// </summary>
        public static object Parse(string text)
        {
            object raw;
            try
            {
                raw = new JavaScriptSerializer().DeserializeObject(text);
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is OverflowException)
            {
                throw new FormatException("The text is not valid JSON: " + e.Message, e);
            }
            return Shape(raw);
        }

        // The serializer gives dictionaries and arrays; they become JsonObject and object[] so
        // that key order is kept and the readers have one shape to look at.
        private static object Shape(object raw)
        {
            var dict = raw as IDictionary<string, object>;
            if (dict != null)
            {
                var o = new JsonObject();
                foreach (var pair in dict) o.Add(pair.Key, Shape(pair.Value));
                return o;
            }
            var list = raw as IList;
            if (list != null)
            {
                var items = new object[list.Count];
                for (int i = 0; i < items.Length; i++) items[i] = Shape(list[i]);
                return items;
            }
            return raw;
        }

        /// <summary>The string under the key, or null when it is missing or not a string.</summary>
        public static string Str(object o, string key)
        {
            return Get(o, key) as string;
        }

        /// <summary>The number under the key as a double: 3, 3L and 3.5m all count. Null otherwise.</summary>
        public static double? Num(object o, string key)
        {
            object v = Get(o, key);
            if (v is int || v is long || v is double || v is decimal)
            {
                return System.Convert.ToDouble(v, C);
            }
            return null;
        }

        /// <summary>True only for a stored true; a missing key or any other value is false.</summary>
        public static bool Bool(object o, string key)
        {
            object v = Get(o, key);
            return v is bool && (bool)v;
        }

        /// <summary>The array under the key; empty when the object is null or the key is missing.</summary>
        public static IEnumerable<object> Arr(object o, string key)
        {
            return Get(o, key) as object[] ?? new object[0];
        }

        private static object Get(object o, string key)
        {
            var obj = o as JsonObject;
            object v;
            return obj != null && obj.TryGetValue(key, out v) ? v : null;
        }

        /// <summary>
        /// Writes the value as JSON. Indented output uses two spaces a level and one key per line;
        /// numbers are invariant ("50.5", never "50,5").
        /// </summary>
        public static string Serialize(object value, bool indented)
        {
            var b = new StringBuilder();
            Write(b, value, indented, 0);
            return b.ToString();
        }

        private static void Write(StringBuilder b, object v, bool indented, int depth)
        {
            if (v == null) { b.Append("null"); return; }
            var s = v as string;
            if (s != null) { WriteString(b, s); return; }
            if (v is bool) { b.Append((bool)v ? "true" : "false"); return; }
            if (v is double)
            {
                double d = (double)v;
                // JSON has no NaN or infinity. null keeps the file readable; the reader then
                // sees a missing number.
                b.Append(double.IsNaN(d) || double.IsInfinity(d) ? "null" : d.ToString("R", C));
                return;
            }
            if (v is int || v is long || v is decimal)
            {
                b.Append(System.Convert.ToString(v, C));
                return;
            }
            var obj = v as JsonObject;
            if (obj != null)
            {
                if (obj.Count == 0) { b.Append("{}"); return; }
                b.Append('{');
                bool first = true;
                foreach (var pair in obj)
                {
                    if (!first) b.Append(',');
                    first = false;
                    NewLine(b, indented, depth + 1);
                    WriteString(b, pair.Key);
                    b.Append(indented ? ": " : ":");
                    Write(b, pair.Value, indented, depth + 1);
                }
                NewLine(b, indented, depth);
                b.Append('}');
                return;
            }
            var items = v as IEnumerable;
            if (items != null)
            {
                bool first = true;
                b.Append('[');
                foreach (object item in items)
                {
                    if (!first) b.Append(',');
                    first = false;
                    NewLine(b, indented, depth + 1);
                    Write(b, item, indented, depth + 1);
                }
                if (!first) NewLine(b, indented, depth);
                b.Append(']');
                return;
            }
            throw new ArgumentException("A " + v.GetType().Name + " cannot be written as JSON.");
        }

        private static void NewLine(StringBuilder b, bool indented, int depth)
        {
            if (!indented) return;
            b.Append('\n');
            b.Append(' ', depth * 2);
        }

        private static void WriteString(StringBuilder b, string s)
        {
            b.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': b.Append("\\\""); break;
                    case '\\': b.Append("\\\\"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\t': b.Append("\\t"); break;
                    default:
                        // Other control characters have no short form: U+0001 is written \u0001.
                        if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4", C));
                        else b.Append(c);
                        break;
                }
            }
            b.Append('"');
        }
    }

    /// <summary>
    /// A JSON object whose keys keep the order they were added in, so a saved file reads the same
    /// way every time. Written with a collection initializer: new JsonObject { { "id", id } }.
    /// </summary>
    internal sealed class JsonObject : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal);

        public int Count
        {
            get { return keys.Count; }
        }

        /// <summary>Adds a key; a key already present throws ArgumentException, as a Dictionary does.</summary>
        public void Add(string key, object value)
        {
            values.Add(key, value);
            keys.Add(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            return values.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            foreach (string key in keys) yield return new KeyValuePair<string, object>(key, values[key]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
