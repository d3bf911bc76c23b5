using System;
using System.Drawing;

namespace LanmeLio.Kit
{
    // One figure at a glance: a big value with its unit, an optional meter under it and a note.
    internal sealed class StatCard : CardBase
    {
        private string value, unit, note, chip;
        private double? fraction;
        private Tone tone;

        // Span 3 puts four stat cards in one row of 12, under the 8 + 4 of the verdict and score.
        public StatCard(Theme t, string title) : base(t)
        {
            Title = title;
            Span = 3;
        }

        public void Set(string newValue, string newUnit, string newNote, Tone newTone)
        {
            value = newValue;
            unit = newUnit;
            note = newNote;
            tone = newTone;
            Invalidate();
        }

        /// <summary>A small label at the top right, such as "Your answer"; null shows none.</summary>
        public string ChipText
        {
            get { return chip; }
            set { chip = value; Invalidate(); }
        }

        /// <summary>0 to 1, drawn as a thin meter in the tone's colour; null shows no meter.</summary>
        public double? Fraction
        {
            get { return fraction; }
            set { fraction = value; Invalidate(); }
        }

        private int Inner(int width) { return Math.Max(T.S(60), width - Pad * 2); }
        private int ValueHeight { get { return Ui.Measure("8", T.Huge).Height; } }
        private int MeterHeight { get { return T.S(6); } }

        public override int MeasureHeight(int width)
        {
            // The meter's room (10 + 6) is kept even without a meter, so stat cards in one row
            // have their notes on one line whether or not each has a meter. The steps mirror
            // PaintContent: value, 10, meter, 10, note.
            return Pad + TitleHeight + ValueHeight + T.S(10) + MeterHeight + T.S(10)
                + Ui.WrappedHeight(note ?? "A", T.Small, Inner(width)) + Pad;
        }

        protected override void PaintContent(Graphics g)
        {
            int inner = Inner(Width);
            if (!string.IsNullOrEmpty(chip))
            {
                // The chip sits at the right end of the title line, centred on the title's
                // height, and never wider than half the card so the title keeps its room.
                int padX = T.S(8);
                int ch = Ui.Measure("Ag", T.Small).Height + T.S(4);
                int cw = Math.Min(inner / 2, Ui.Measure(chip, T.SmallBold).Width + padX * 2);
                int titleH = Ui.Measure("Ag", T.CardTitle).Height;
                float top = Pad + (titleH - ch) / 2f;
                Ui.Fill(g, Palette.Soft(Tone.Info), new RectangleF(Pad + inner - cw, top, cw, ch), ch / 2f);
                Ui.TextFit(g, chip, T.SmallBold, Palette.Ink(Tone.Info), Pad + inner - cw + padX,
                    (int)top + (ch - Ui.Measure("Ag", T.SmallBold).Height) / 2, cw - padX * 2);
            }

            int y = Pad + TitleHeight;
            // A neutral value is drawn in the text colour; a toned one in its ink, so "Failing"
            // reads red before the note is read.
            Color ink = tone == Tone.Neutral ? Palette.Text : Palette.Ink(tone);
            string v = value ?? "—";
            int vw = Math.Min(inner, Ui.Measure(v, T.Huge).Width);
            Ui.TextFit(g, v, T.Huge, ink, Pad, y, inner);
            if (!string.IsNullOrEmpty(unit))
            {
                // The unit shares the value's bottom line: both heights are measured, so with a
                // 40 px value and a 20 px unit the unit starts 20 px lower, less 4 px for the
                // space under the big digits.
                int uh = Ui.Measure("Ag", T.Body).Height;
                Ui.TextFit(g, unit, T.Body, Palette.Muted, Pad + vw + T.S(6), y + ValueHeight - uh - T.S(4),
                    Math.Max(0, inner - vw - T.S(6)));
            }
            y += ValueHeight + T.S(10);

            if (fraction.HasValue)
            {
                // Clamped to 0..1, with a 6 px stub so a zero still shows as a reading.
                double f = Math.Max(0, Math.Min(1, fraction.Value));
                RectangleF track = new RectangleF(Pad, y, inner, MeterHeight);
                Ui.Fill(g, Palette.Track, track, MeterHeight / 2f);
                Ui.Fill(g, tone == Tone.Neutral ? Palette.Faint : Palette.Of(tone),
                    new RectangleF(Pad, y, Math.Max(T.F(6), (float)(inner * f)), MeterHeight), MeterHeight / 2f);
            }
            y += MeterHeight + T.S(10);

            if (!string.IsNullOrEmpty(note))
                Ui.Wrapped(g, note, T.Small, Palette.Muted, new Rectangle(Pad, y, inner, Ui.WrappedHeight(note, T.Small, inner)));
        }
    }
}
