using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace LanmeLio.Kit
{
    /// <summary>
    /// Drawing helpers shared by every card. Text is measured and drawn with the same Graphics
    /// text settings and the same string formats, so a height from WrappedHeight is exactly the
    /// height Wrapped paints: the cards' MeasureHeight relies on that.
    /// </summary>
    internal static class Ui
    {
        // Must match what Smooth sets, because grid fitting changes the width of every letter
        // and so where a line wraps.
        private const TextRenderingHint Hint = TextRenderingHint.ClearTypeGridFit;

        // Measuring needs a Graphics outside of painting; one on a 1 x 1 bitmap is kept for the
        // whole run. Fonts are in pixels, so the bitmap's DPI plays no part.
        private static readonly Bitmap MeasureBitmap = new Bitmap(1, 1);
        private static readonly Graphics Meter = MakeMeter();

        // Typographic formats leave out the padding GDI+ adds around a string by default, so
        // text drawn at x starts at x and a measured width is the ink's width.
        private static readonly StringFormat Typographic = MakeFormat();

        private static Graphics MakeMeter()
        {
            Graphics g = Graphics.FromImage(MeasureBitmap);
            g.TextRenderingHint = Hint;
            return g;
        }

        private static StringFormat MakeFormat()
        {
            StringFormat f = (StringFormat)StringFormat.GenericTypographic.Clone();
            // NoClip keeps descenders that reach below a rectangle of one line's height.
            f.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.FitBlackBox;
            f.Trimming = StringTrimming.None;
            return f;
        }

        private static int LineHeight(Font font)
        {
            return (int)Math.Ceiling(font.GetHeight(Meter));
        }

        /// <summary>
        /// One line's size. An empty text is zero wide but still one line high, so a row laid out
        /// from it keeps its height.
        /// </summary>
        public static Size Measure(string text, Font font)
        {
            if (string.IsNullOrEmpty(text)) return new Size(0, LineHeight(font));
            SizeF s = Meter.MeasureString(text, font, PointF.Empty, Typographic);
            return new Size((int)Math.Ceiling(s.Width), Math.Max(LineHeight(font), (int)Math.Ceiling(s.Height)));
        }

        /// <summary>The height of text word-wrapped into width; 0 for no text.</summary>
        public static int WrappedHeight(string text, Font font, int width)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            SizeF s = Meter.MeasureString(text, font, new SizeF(Math.Max(1, width), 100000f), Typographic);
            return Math.Max(LineHeight(font), (int)Math.Ceiling(s.Height));
        }

        /// <summary>Word-wrapped text in the rectangle's width, from its top.</summary>
        public static void Wrapped(Graphics g, string text, Font font, Color color, Rectangle r)
        {
            if (string.IsNullOrEmpty(text) || r.Width <= 0) return;
            using (SolidBrush b = new SolidBrush(color))
                g.DrawString(text, font, b, new RectangleF(r.X, r.Y, r.Width, Math.Max(r.Height, 1)), Typographic);
        }

        /// <summary>One line from (x, y), cut with an ellipsis where it is wider than width.</summary>
        public static void TextFit(Graphics g, string text, Font font, Color color, int x, int y, int width)
        {
            if (string.IsNullOrEmpty(text) || width <= 0) return;
            // The cut is made here with Measure rather than left to StringFormat trimming, which
            // not every GDI+ honours on a line that does not wrap; this way the cut text is
            // exactly as wide as Measure says.
            string shown = Measure(text, font).Width <= width ? text : Cut(text, font, width);
            TextAt(g, shown, font, color, x, y);
        }

        // The longest start of text that fits width with "…" after it, found by halving: a
        // 40-letter text takes about six measurements. Nothing fits gives an empty string.
        private static string Cut(string text, Font font, int width)
        {
            int lo = 0, hi = text.Length - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (Measure(Start(text, mid) + "\u2026", font).Width <= width) lo = mid;
                else hi = mid - 1;
            }
            string cut = Start(text, lo) + "\u2026";
            return Measure(cut, font).Width <= width ? cut : "";
        }

        // The first n letters without the spaces before the cut, and without half of a
        // surrogate pair.
        private static string Start(string text, int n)
        {
            if (n > 0 && char.IsHighSurrogate(text[n - 1])) n--;
            return text.Substring(0, n).TrimEnd();
        }

        /// <summary>Text from (x, y) with no width limit.</summary>
        public static void TextAt(Graphics g, string text, Font font, Color color, int x, int y)
        {
            if (string.IsNullOrEmpty(text)) return;
            using (SolidBrush b = new SolidBrush(color))
                g.DrawString(text, font, b, x, y, Typographic);
        }

        /// <summary>A filled rectangle with rounded corners; radius 0 gives square ones.</summary>
        public static void Fill(Graphics g, Color color, RectangleF r, float radius)
        {
            if (r.Width <= 0 || r.Height <= 0) return;
            using (SolidBrush b = new SolidBrush(color))
            {
                if (radius <= 0)
                {
                    g.FillRectangle(b, r);
                    return;
                }
                using (GraphicsPath p = Rounded(r, radius)) g.FillPath(b, p);
            }
        }

        /// <summary>The outline of the same shape Fill draws.</summary>
        public static void Stroke(Graphics g, Color color, float width, RectangleF r, float radius)
        {
            if (r.Width <= 0 || r.Height <= 0) return;
            using (Pen pen = new Pen(color, width))
            {
                if (radius <= 0)
                {
                    g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
                    return;
                }
                using (GraphicsPath p = Rounded(r, radius)) g.DrawPath(pen, p);
            }
        }

        /// <summary>A filled circle of radius r around (x, y).</summary>
        public static void Dot(Graphics g, Color color, float x, float y, float r)
        {
            using (SolidBrush b = new SolidBrush(color))
                g.FillEllipse(b, x - r, y - r, r * 2, r * 2);
        }

        /// <summary>
        /// A circle in the tone's colour with a white mark: a tick for Good, "!" for Warn and
        /// Bad, "i" for the others. The marks are lines, not letters, so they look the same with
        /// any font. Positions are fractions of the circle: in a 44 px icon the "!" runs from
        /// y 11.4 to 24.6 and its dot sits at 31.7.
        /// </summary>
        public static void StatusIcon(Graphics g, Tone tone, RectangleF r)
        {
            float d = Math.Min(r.Width, r.Height);
            if (d <= 0) return;
            float x = r.X + (r.Width - d) / 2, y = r.Y + (r.Height - d) / 2;
            using (SolidBrush b = new SolidBrush(Palette.Of(tone))) g.FillEllipse(b, x, y, d, d);
            float w = Math.Max(1.5f, d * 0.1f);
            using (Pen pen = new Pen(Color.White, w))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;
                if (tone == Tone.Good)
                {
                    g.DrawLines(pen, new[]
                    {
                        new PointF(x + d * 0.29f, y + d * 0.52f),
                        new PointF(x + d * 0.44f, y + d * 0.66f),
                        new PointF(x + d * 0.71f, y + d * 0.36f)
                    });
                }
                else if (tone == Tone.Warn || tone == Tone.Bad)
                {
                    g.DrawLine(pen, x + d / 2, y + d * 0.26f, x + d / 2, y + d * 0.56f);
                    Dot(g, Color.White, x + d / 2, y + d * 0.72f, w * 0.62f);
                }
                else
                {
                    Dot(g, Color.White, x + d / 2, y + d * 0.29f, w * 0.62f);
                    g.DrawLine(pen, x + d / 2, y + d * 0.45f, x + d / 2, y + d * 0.74f);
                }
            }
        }

        /// <summary>Anti-aliased shapes and text; Measure assumes this text setting.</summary>
        public static void Smooth(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = Hint;
        }

        private static GraphicsPath Rounded(RectangleF r, float radius)
        {
            // The radius is held to half the shorter side, so a 10 px high bar with radius 6
            // becomes a pill with radius 5 rather than a path that folds over itself.
            float rad = Math.Min(radius, Math.Min(r.Width, r.Height) / 2);
            float dia = rad * 2;
            GraphicsPath p = new GraphicsPath();
            p.AddArc(r.X, r.Y, dia, dia, 180, 90);
            p.AddArc(r.Right - dia, r.Y, dia, dia, 270, 90);
            p.AddArc(r.Right - dia, r.Bottom - dia, dia, dia, 0, 90);
            p.AddArc(r.X, r.Bottom - dia, dia, dia, 90, 90);
            p.CloseFigure();
            return p;
        }
    }
}
