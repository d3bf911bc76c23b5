// Stand-in for Windows' WMI (System.Management), for running the program off Windows.
//
// Mono's System.Management throws NotImplementedException, so there a check of the PC would find
// nothing. This library takes its place through MONO_PATH and answers each WQL query the program
// sends (`SELECT a, b FROM Class`) from a machine description: a JSON file
// {"namespaces": {"root\\cimv2": {"Win32_Processor": [ {row}, ... ], ...}, ...}}. The file is named
// by the environment variable LIFESPAN_MACHINE, or else it is machines/laptop.json beside this dll.
// It holds only the members the program calls. As on Windows, a namespace or class the machine
// lacks, a query it can't answer or a missing description throws ManagementException.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace System.Management {
    public class ManagementObjectSearcher : Component {
        readonly string scope, query;

        public ManagementObjectSearcher(string scope, string queryString) {
            this.scope = scope;
            query = queryString;
        }

        public ManagementObjectCollection Get() {
            return new ManagementObjectCollection(Machine.Answer(scope, query));
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable {
        readonly List<ManagementBaseObject> rows;

        internal ManagementObjectCollection(List<ManagementBaseObject> rows) { this.rows = rows; }

        public ManagementObjectEnumerator GetEnumerator() { return new ManagementObjectEnumerator(rows); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Dispose() { }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable {
            readonly List<ManagementBaseObject> rows;
            int at = -1;

            internal ManagementObjectEnumerator(List<ManagementBaseObject> rows) { this.rows = rows; }

            public ManagementBaseObject Current { get { return rows[at]; } }
            object IEnumerator.Current { get { return Current; } }
            public bool MoveNext() { return ++at < rows.Count; }
            public void Reset() { at = -1; }
            public void Dispose() { }
        }
    }

    public class ManagementBaseObject : Component {
        internal ManagementBaseObject(List<PropertyData> properties) { Properties = new PropertyDataCollection(properties); }

        public PropertyDataCollection Properties { get; private set; }
    }

    public class PropertyDataCollection : IEnumerable {
        readonly List<PropertyData> items;

        internal PropertyDataCollection(List<PropertyData> items) { this.items = items; }

        public PropertyDataEnumerator GetEnumerator() { return new PropertyDataEnumerator(items); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public class PropertyDataEnumerator : IEnumerator {
            readonly List<PropertyData> items;
            int at = -1;

            internal PropertyDataEnumerator(List<PropertyData> items) { this.items = items; }

            public PropertyData Current { get { return items[at]; } }
            object IEnumerator.Current { get { return Current; } }
            public bool MoveNext() { return ++at < items.Count; }
            public void Reset() { at = -1; }
        }
    }

    public class PropertyData {
        internal PropertyData(string name, object value) { Name = name; Value = value; }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class ManagementException : SystemException {
        public ManagementException(string message) : base(message) { }
    }

    // The machine description, read once per query so an edited file counts at the next check.
    static class Machine {
        static readonly Regex Select = new Regex(@"^\s*SELECT\s+(?<cols>\w+(?:\s*,\s*\w+)*)\s+FROM\s+(?<cls>\w+)\s*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        internal static List<ManagementBaseObject> Answer(string scope, string query) {
            var q = Select.Match(query ?? "");
            if (!q.Success) throw new ManagementException("Invalid query: " + query);

            var namespaces = Field(Load(), "namespaces");
            var classes = Field(namespaces, scope);
            if (classes == null) throw new ManagementException("Invalid namespace " + scope);
            if (!(classes.ContainsKey(q.Groups["cls"].Value))) throw new ManagementException("Invalid class " + q.Groups["cls"].Value);
            var rows = classes[q.Groups["cls"].Value] as object[] ?? new object[0];

            // A selected property the row leaves out is there with no value, as WMI gives a
            // property that is not set.
            var wanted = q.Groups["cols"].Value.Split(',').Select(c => c.Trim()).ToList();
            var found = new List<ManagementBaseObject>();
            foreach (var row in rows.OfType<Dictionary<string, object>>()) {
                var values = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
                found.Add(new ManagementBaseObject(wanted.Select(n => {
                    object v;
                    values.TryGetValue(n, out v);
                    return new PropertyData(n, v);
                }).ToList()));
            }
            return found;
        }

        static Dictionary<string, object> Load() {
            var path = Environment.GetEnvironmentVariable("LIFESPAN_MACHINE");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Path.GetDirectoryName(typeof(Machine).Assembly.Location), "machines", "laptop.json");
            if (!File.Exists(path)) throw new ManagementException("No machine description at " + path);
            var all = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(path)) as Dictionary<string, object>;
            if (all == null) throw new ManagementException("The machine description " + path + " is not a JSON object");
            return all;
        }

        // A member of a JSON object by name, ignoring case as WMI does for namespaces and classes.
        static Dictionary<string, object> Field(Dictionary<string, object> parent, string name) {
            if (parent == null) return null;
            var key = parent.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
            var child = key == null ? null : parent[key] as Dictionary<string, object>;
            return child == null ? null : new Dictionary<string, object>(child, StringComparer.OrdinalIgnoreCase);
        }
    }
}
