using System.Windows.Forms;

namespace LanmeLio.Kit
{
    // The maker's other free tools that this program points to, each a row with a button that
    // opens its page on the site.
    internal sealed class ToolsCard : ItemsCard
    {
        public ToolsCard(Theme t, AppWindow owner) : base(t, "More free tools")
        {
            TitleNote = "on lanmelio.com";
            SetItems(new[]
            {
                Tool(owner, Glyphs.Battery, "Battery Analyzer", "A closer look at the battery: its wear, capacity and charge cycles.", "/battery-analyzer"),
                Tool(owner, Glyphs.Warning, "Crash Analyzer", "Finds out why a PC restarts by itself or shows a blue screen.", "/apps/crash-analyzer"),
                Tool(owner, Glyphs.HardDrive, "Disk Health", "Reads the health and wear of every drive in more detail.", "/apps/disk-health")
            });
        }

        private static Item Tool(IWin32Window owner, string glyph, string name, string text, string path)
        {
            Item i = new Item(Tone.Info, name, text);
            i.Glyph = glyph;
            // The address is built here, once per row, so each button opens its own page.
            string url = AppInfo.SiteUrl(path);
            return i.WithAction("Open", Glyphs.Globe, delegate { Links.Open(owner, url); });
        }
    }
}
