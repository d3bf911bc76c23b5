using System;
using System.Drawing;

namespace LanmeLio.Kit
{
    // The app's mark in the window header: a glyph on a coloured tile with an accent.
    internal sealed class MarkStyle
    {
        /// <summary>
        /// The shared style for an app the kit has no mark of its own for: a magnifier on indigo.
        /// Parse returns this very object, so a caller can test for it with ReferenceEquals and
        /// choose its own mark instead.
        /// </summary>
        public static readonly MarkStyle Analyzer =
            new MarkStyle(MarkGlyph.Magnifier, Palette.Indigo, Color.FromArgb(245, 158, 11));

        public MarkStyle(MarkGlyph glyph, Color back, Color accent)
        {
            Glyph = glyph;
            Back = back;
            Accent = accent;
        }

        public MarkGlyph Glyph { get; private set; }

        /// <summary>The tile's colour.</summary>
        public Color Back { get; private set; }

        /// <summary>The second colour of the glyph.</summary>
        public Color Accent { get; private set; }

        /// <summary>
        /// The mark the kit holds for an app id. This piece of the kit holds none of its own, so
        /// every id, "lifespan" and null included, gets the shared Analyzer style, and the app
        /// draws its own mark (MainWindow.AppMark).
        /// </summary>
        public static MarkStyle Parse(string id)
        {
            return Analyzer;
        }
    }
}
