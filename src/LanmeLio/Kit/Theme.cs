using System;
using System.Drawing;
using System.Drawing.Text;

namespace LanmeLio.Kit
{
    /// <summary>
    /// Sizes and fonts for one screen scale. Every length the kit draws goes through S or F, so a
    /// window on a 144 DPI screen (scale 1.5) draws a 20 px padding as 30 px.
    /// </summary>
    internal sealed class Theme
    {
        private const string UiFamily = "Segoe UI";
        private const string IconFamily = "Segoe MDL2 Assets";

        private readonly float scale;

        public Theme(float scale)
        {
            // A zero or negative scale would give zero-sized fonts, which GDI+ refuses.
            this.scale = scale > 0 ? scale : 1f;
            string family = Installed(UiFamily) ? UiFamily : SystemFonts.MessageBoxFont.FontFamily.Name;
            // Sizes are in pixels at 96 DPI, so they scale with S and F and not a second time
            // with the DPI of the Graphics they are drawn on.
            Body = Make(family, 14, FontStyle.Regular);
            BodyBold = Make(family, 14, FontStyle.Bold);
            Small = Make(family, 12, FontStyle.Regular);
            SmallBold = Make(family, 12, FontStyle.Bold);
            Label = Make(family, 11, FontStyle.Bold);
            CardTitle = Make(family, 16, FontStyle.Bold);
            Big = Make(family, 21, FontStyle.Bold);
            Huge = Make(family, 32, FontStyle.Bold);
            // Without the icon font a glyph would draw as an empty box, so the kit leaves glyphs
            // out when Icons is null.
            Icons = Installed(IconFamily) ? Make(IconFamily, 14, FontStyle.Regular) : null;
        }

        public Font Body { get; private set; }
        public Font BodyBold { get; private set; }
        public Font Small { get; private set; }
        public Font SmallBold { get; private set; }
        /// <summary>The small capitals-style labels above fields and numbers.</summary>
        public Font Label { get; private set; }
        public Font CardTitle { get; private set; }
        public Font Big { get; private set; }
        public Font Huge { get; private set; }
        /// <summary>Segoe MDL2 Assets at the body size, or null where it is not installed.</summary>
        public Font Icons { get; private set; }

        /// <summary>Scaled whole pixels: S(20) is 30 at scale 1.5, and S(7) is 11 (10.5 rounded up).</summary>
        public int S(int px)
        {
            return (int)Math.Round(px * scale, MidpointRounding.AwayFromZero);
        }

        /// <summary>Scaled fractional pixels, for strokes, radii and positions inside a drawing.</summary>
        public float F(double px)
        {
            return (float)(px * scale);
        }

        private Font Make(string family, double px, FontStyle style)
        {
            return new Font(family, F(px), style, GraphicsUnit.Pixel);
        }

        private static bool Installed(string name)
        {
            // A Font made with a missing family silently falls back to another one, so the
            // installed families are asked instead.
            using (InstalledFontCollection fonts = new InstalledFontCollection())
            {
                foreach (FontFamily f in fonts.Families)
                    if (f.Name == name) return true;
            }
            return false;
        }
    }
}
