/*
 * Holds the kit's fixed colours as shared static read-only fields and turns each Tone into its
 * strong, soft, border and ink shade through four switch lookups. Several tone cases return the
 * named fields (Green, GreenDark, Amber, Red, Indigo, IndigoLine, Teal, GreySoft), so editing one
 * of those fields changes both its direct uses and the matching tone lookup. Every lookup ends in
 * a neutral grey default, so a tone not in its list still gets a full, matching set of four
 * colours instead of an error.
 */
using System.Drawing;

namespace LanmeLio.Kit
{
    /// <summary>
    /// The kit's colours. Each tone has four: Of is the strong colour (icons, bars), Soft a pale
    /// fill behind tinted content, Line the border of such a fill and Ink text on white or on
    /// the soft fill, dark enough to read.
    /// </summary>
    internal static class Palette
    {
        public static readonly Color Page = Color.FromArgb(243, 244, 246);
        public static readonly Color Card = Color.White;
        public static readonly Color Text = Color.FromArgb(17, 24, 39);
        public static readonly Color Muted = Color.FromArgb(75, 85, 99);
        public static readonly Color Faint = Color.FromArgb(130, 138, 150);
        public static readonly Color Border = Color.FromArgb(226, 228, 233);
        public static readonly Color Track = Color.FromArgb(234, 236, 240);
        /// <summary>
        /// Green is also the Good tone's strong colour, and GreenDark below is its ink, so these
        /// two fields feed Of and Ink.
        /// </summary>
        public static readonly Color Green = Color.FromArgb(22, 163, 74);
        public static readonly Color GreenDark = Color.FromArgb(21, 128, 61);
        public static readonly Color Red = Color.FromArgb(220, 38, 38);
        public static readonly Color Amber = Color.FromArgb(217, 119, 6);
        public static readonly Color Indigo = Color.FromArgb(79, 70, 229);
        public static readonly Color IndigoSoft = Color.FromArgb(224, 231, 255);
        public static readonly Color IndigoLine = Color.FromArgb(165, 180, 252);
        public static readonly Color GreySoft = Color.FromArgb(241, 243, 245);
        public static readonly Color Teal = Color.FromArgb(13, 148, 136);

        /// <summary>
        /// Named tones return the shared fields, so Of(Tone.Good) is the same colour as Green and
        /// Of(Tone.Info) the same as Indigo.
        /// </summary>
        public static Color Of(Tone tone)
        {
            switch (tone)
            {
                case Tone.Good: return Green;
                case Tone.Warn: return Amber;
                case Tone.Bad: return Red;
                case Tone.Info: return Indigo;
                case Tone.Teal: return Teal;
                // Any tone not listed above gets this mid grey, which sits between the grey soft
                // fill and the dark grey ink of the other default cases.
                default: return Color.FromArgb(107, 114, 128);
            }
        }

        /// <summary>
        /// Info's fill here is its own value and not the IndigoSoft field, so changing IndigoSoft
        /// leaves Soft(Tone.Info) as it is.
        /// </summary>
        public static Color Soft(Tone tone)
        {
            switch (tone)
            {
                case Tone.Good: return Color.FromArgb(220, 252, 231);
                case Tone.Warn: return Color.FromArgb(254, 243, 199);
                case Tone.Bad: return Color.FromArgb(254, 226, 226);
                case Tone.Info: return Color.FromArgb(231, 235, 255);
                case Tone.Teal: return Color.FromArgb(204, 251, 241);
                // The default fill reuses GreySoft, so changing that field also changes the fill
                // for every tone not listed above.
                default: return GreySoft;
            }
        }

        /// <summary>
        /// Each border sits between its tone's soft fill and its strong colour, so a tinted box
        /// stays visible against a white card.
        /// </summary>
        public static Color Line(Tone tone)
        {
            switch (tone)
            {
                case Tone.Good: return Color.FromArgb(134, 239, 172);
                case Tone.Warn: return Color.FromArgb(252, 211, 77);
                case Tone.Bad: return Color.FromArgb(252, 165, 165);
                // Info reuses the IndigoLine field, so a change there moves both this border and
                // every direct use of IndigoLine.
                case Tone.Info: return IndigoLine;
                case Tone.Teal: return Color.FromArgb(94, 234, 212);
                default: return Color.FromArgb(209, 213, 219);
            }
        }

        /// <summary>
        /// Every ink is darker than the same tone's Of colour; for Warn, 180,83,9 is darker than
        /// the amber 217,119,6, which keeps text readable on the pale Soft fill.
        /// </summary>
        public static Color Ink(Tone tone)
        {
            switch (tone)
            {
                case Tone.Good: return GreenDark;
                case Tone.Warn: return Color.FromArgb(180, 83, 9);
                case Tone.Bad: return Color.FromArgb(185, 28, 28);
                case Tone.Info: return Color.FromArgb(67, 56, 202);
                case Tone.Teal: return Color.FromArgb(15, 118, 110);
                default: return Color.FromArgb(55, 65, 81);
            }
        }
    }
}
