using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace LanmeLio.Kit
{
    // Links to the site's /go/ pages, which pick a part or a guide from what the query says.
    internal static class SiteLinks
    {
        /// <summary>
        /// The /go/ page with the query's pairs in the order they were set, each value escaped, and
        /// utm_source last: Go("battery", q) with pn and wh set gives
        /// "https://lanmelio.com/go/battery?pn=5B10W13930&amp;wh=50.5&amp;utm_source=lifespan".
        /// </summary>
        public static string Go(string slug, SiteQuery query)
        {
            var b = new StringBuilder(AppInfo.SiteUrl("/go/" + slug)).Append('?');
            if (query != null)
            {
                foreach (var pair in query.Pairs)
                {
                    b.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value)).Append('&');
                }
            }
            return b.Append("utm_source=").Append(Uri.EscapeDataString(AppInfo.Id)).ToString();
        }

        /// <summary>
        /// A query naming the machine: its maker and the model name a person knows, such as
        /// maker=Lenovo and model=ThinkPad T14 Gen 2. Never a serial number. A null machine, or
        /// one that names neither, gives an empty query.
        /// </summary>
        public static SiteQuery Machine(MachineInfo m)
        {
            var q = new SiteQuery();
            if (m != null)
            {
                q["maker"] = m.Maker;
                q["model"] = m.FriendlyModel;
            }
            return q;
        }

        /// <summary>A query of one pair: P("use", "office").</summary>
        public static SiteQuery P(string key, string value)
        {
            var q = new SiteQuery();
            q[key] = value;
            return q;
        }

        /// <summary>A number for a query, invariant with one decimal at most: 50.49 gives "50.5", 45 gives "45".</summary>
        public static string Num(double value)
        {
            return value.ToString("0.#", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The pairs of a site link's query, in the order they were first set. Setting a key again
    /// replaces its value in place; a null or empty value leaves the key out, so q["type"] =
    /// m.Type needs no check for an unknown type.
    /// </summary>
    internal sealed class SiteQuery
    {
        private readonly List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();

        public string this[string key]
        {
            set
            {
                int i = pairs.FindIndex(p => p.Key == key);
                if (string.IsNullOrEmpty(value))
                {
                    if (i >= 0) pairs.RemoveAt(i);
                }
                else if (i >= 0)
                {
                    pairs[i] = new KeyValuePair<string, string>(key, value);
                }
                else
                {
                    pairs.Add(new KeyValuePair<string, string>(key, value));
                }
            }
        }

        public IEnumerable<KeyValuePair<string, string>> Pairs
        {
            get { return pairs; }
        }
    }

    internal static class Links
    {
        /// <summary>
        /// Opens the address in the default browser. A failure is shown to the person and never
        /// thrown: a link that does not open is no reason to lose the window.
        /// </summary>
        public static void Open(IWin32Window owner, string url)
        {
            try
            {
                var info = new ProcessStartInfo(url);
                info.UseShellExecute = true;
                // The browser runs on its own; the handle is released at once.
                using (Process.Start(info))
                {
                }
            }
            catch (Exception ex)
            {
                // Win32Exception (no browser), InvalidOperationException (no address),
                // FileNotFoundException and others all end here.
                MessageBox.Show(owner, "The link could not be opened.\n\n" + url + "\n\n" + ex.Message,
                    AppInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
