using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace LanmeLio.Kit
{
    // A score out of 100 on a half-circle gauge, with its word under it and a note below.
    internal sealed class ScoreCard : CardBase
    {
        private int? score;
        private string word, note;
        private Tone tone;

        public ScoreCard(Theme t, string title) : base(t)
        {
            Title = title;
        }

        /// <summary>
        /// The second value is not drawn: the one caller passes null for it, and the card has no
        /// place that would show it.
        /// </summary>
        public void Set(int? newScore, string unused, string newWord, Tone newTone, string newNote)
        {
            score = newScore;
            word = newWord;
            tone = newTone;
            note = newNote;
            Invalidate();
        }

        private int Inner(int width) { return Math.Max(T.S(80), width - Pad * 2); }
        private int Thickness { get { return T.S(14); } }

        // The gauge is as wide as the card allows, up to 220 px: a 380 px card (340 inside)
        // gets the full 220, a 200 px one 160.
        private int Diameter(int inner) { return Math.Min(inner, T.S(220)); }

        // A half circle drawn with a pen of width k and round caps is d / 2 + k / 2 tall: the
        // stroke reaches k / 2 above the circle's top, and the caps k / 2 below its middle.
        private int GaugeHeight(int inner) { return Diameter(inner) / 2 + Thickness / 2; }

        private int WordHeight { get { return Ui.Measure("Ag", T.CardTitle).Height; } }

        public override int MeasureHeight(int width)
        {
            int inner = Inner(width);
            // The steps of PaintContent: gauge, 10, word, 8, note.
            return Pad + TitleHeight + GaugeHeight(inner) + T.S(10) + WordHeight + T.S(8)
                + Ui.WrappedHeight(note ?? "A", T.Small, inner) + Pad;
        }

        protected override void PaintContent(Graphics g)
        {
            int inner = Inner(Width);
            int y = Pad + TitleHeight;
            int d = Diameter(inner);
            float k = Thickness;
            float cx = Pad + inner / 2f;
            // The circle's box is inset by half the stroke, so the stroke's outer edge touches y.
            RectangleF circle = new RectangleF(cx - d / 2f + k / 2, y + k / 2, d - k, d - k);
            Color fill = tone == Tone.Neutral ? Palette.Faint : Palette.Of(tone);
            using (Pen track = new Pen(Palette.Track, k))
            {
                track.StartCap = LineCap.Round;
                track.EndCap = LineCap.Round;
                g.DrawArc(track, circle, 180, 180);
            }
            if (score.HasValue)
            {
                // From the left end clockwise: 72 sweeps 0.72 * 180 = 129.6 degrees. A score of 0
                // still draws a 2 degree stub, so the reading is not mistaken for a missing one.
                float sweep = Math.Max(2f, 180f * Math.Max(0, Math.Min(100, score.Value)) / 100f);
                using (Pen pen = new Pen(fill, k))
                {
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.Round;
                    g.DrawArc(pen, circle, 180, sweep);
                }
            }

            // The number and "/ 100" are centred as one line that ends on the gauge's middle
            // line, inside the half circle.
            string big = score.HasValue ? score.Value.ToString(CultureInfo.InvariantCulture) : "—";
            string of = "/ 100";
            Size bs = Ui.Measure(big, T.Huge);
            Size os = Ui.Measure(of, T.Body);
            int gap = T.S(4);
            int left = (int)(cx - (bs.Width + gap + os.Width) / 2f);
            int middle = y + GaugeHeight(inner);
            Ui.TextAt(g, big, T.Huge, Palette.Text, left, middle - bs.Height);
            // The small text shares the big number's bottom line, lifted 4 px for the space under
            // the big digits, as on the stat cards.
            Ui.TextAt(g, of, T.Body, Palette.Muted, left + bs.Width + gap, middle - os.Height - T.S(4));
            y += GaugeHeight(inner) + T.S(10);

            string w = word ?? "";
            Size ws = Ui.Measure(w, T.CardTitle);
            Ui.TextFit(g, w, T.CardTitle, tone == Tone.Neutral ? Palette.Muted : Palette.Ink(tone),
                Pad + Math.Max(0, (inner - ws.Width) / 2), y, inner);
            y += WordHeight + T.S(8);

            if (!string.IsNullOrEmpty(note))
                Ui.Wrapped(g, note, T.Small, Palette.Muted, new Rectangle(Pad, y, inner, Ui.WrappedHeight(note, T.Small, inner)));
        }
    }
}
