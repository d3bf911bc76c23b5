namespace LanmeLio.Kit
{
    // Who this program is. Program.Main calls Init before anything else, so every other
    // member can rely on the values being set.
    internal static class AppInfo
    {
        private const string Site = "https://lanmelio.com";

        public static string ProductName { get; private set; }

        /// <summary>
        /// The short id, such as "lifespan". It names the capture file, the error log folder and
        /// the utm_source of every site link.
        /// </summary>
        public static string Id { get; private set; }

        public static string Version { get; private set; }

        public static void Init(string productName, string id, string version)
        {
            ProductName = productName;
            Id = id;
            Version = version;
        }

        /// <summary>
        /// A page on the site. The path starts with a slash: "/battery-analyzer" gives
        /// "https://lanmelio.com/battery-analyzer".
        /// </summary>
        public static string SiteUrl(string path)
        {
            return Site + path;
        }

        /// <summary>
        /// The last line of a report, for example "LanmeLio Laptop Lifespan Checker 1.0 · lanmelio.com".
        /// </summary>
        public static string Banner
        {
            get { return ProductName + " " + Version + " · lanmelio.com"; }
        }
    }
}
