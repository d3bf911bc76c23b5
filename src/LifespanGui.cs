/*
 * Two cards. CalculatorCard collects a repair quote, a new price and two year counts as raw text,
 * raises Changed when typing pauses, on Enter or when the check line toggles, and draws whatever
 * RepairResult is handed back through SetResult as two bars, an advice box, a list of exceptions
 * and a footer. MeasureHeight, LayoutChildren and PaintContent each repeat the same vertical
 * stacking (title, intro, fields, check line, bars, advice, exceptions, footer), so a change to
 * one has to be mirrored in the others. CompareCard draws a four-column then/now/change table from
 * the rows given to Set, with a delete link that runs DeleteAction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.Lifespan
{
    // Repairing against replacing, compared per year of use.
    internal sealed class CalculatorCard : CardBase
    {
        private readonly InputBox quote;
        private readonly InputBox price;
        private readonly InputBox repairYears;
        private readonly InputBox newYears;
        private readonly CheckLine covers;
        /// <summary>
        /// Each text change restarts this timer, so Raise runs 300 ms after the last keystroke
        /// rather than once per key.
        /// </summary>
        private readonly Timer debounce = new Timer { Interval = 300 };

        private RepairResult result;
        /// <summary>
        /// True only while Load writes the boxes, so filling them from code does not start the
        /// debounce and raise Changed.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Kept apart from covers.Visible because MeasureHeight reads it through CoversHeight to
        /// reserve space for the check line.
        /// </summary>
        private bool coversShown;
        private string footer;

        public CalculatorCard(Theme t) : base(t)
        {
            Title = "Repair or replace?";
            quote = new InputBox(this, "REPAIR QUOTE", "any currency", 16);
            price = new InputBox(this, "COMPARABLE NEW ONE", "same currency", 16);
            repairYears = new InputBox(this, "YEARS LEFT AFTER THE REPAIR", "e.g. 2", 5);
            newYears = new InputBox(this, "YEARS FOR A NEW ONE (ASSUMED)", "e.g. 6", 5);
            covers = new CheckLine(t, "The quote includes everything this check flagged");
            Controls.Add(covers);

            // Recomputing on every key is pointless work for the last digit
            // typed; a short pause after typing stops is invisible.
            debounce.Tick += (s, e) => { debounce.Stop(); Raise(); };
            foreach (InputBox box in Boxes)
            {
                // Stopping before starting restarts the 300 ms wait, so every keystroke pushes the
                // recalculation back.
                box.Box.TextChanged += (s, e) => { if (!loading) { debounce.Stop(); debounce.Start(); } };

                // Enter recalculates at once, and swallows the tone the
                // TextBox would otherwise make.
                box.Box.KeyDown += (s, e) =>
                {
                    if (e.KeyCode != Keys.Return) return;
                    e.SuppressKeyPress = true;
                    // Cancels any pending debounce so the Enter press does not lead to a second
                    // Changed shortly after.
                    debounce.Stop();
                    Raise();
                };
            }
            covers.CheckedChanged += Raise;
        }

        /// <summary>
        /// Carries no values; handlers read Quote, Price, RepairYears, NewYears and CoversAll
        /// themselves, all as raw unparsed text apart from the flag.
        /// </summary>
        public event Action Changed;

        public string Quote { get { return quote.Box.Text; } }
        public string Price { get { return price.Box.Text; } }
        public string RepairYears { get { return repairYears.Box.Text; } }
        public string NewYears { get { return newYears.Box.Text; } }
        public bool CoversAll { get { return covers.Checked; } set { covers.Checked = value; } }

        private void Raise()
        {
            // With no subscribers nothing happens.
            if (Changed != null) Changed();
        }

        private InputBox[] Boxes
        {
            // A new array on each call; its order fixes grid position, index i going to column i %
            // cols and row i / cols.
            get { return new[] { quote, price, repairYears, newYears }; }
        }

        public void Load(string quoteText, string priceText, string repairYearsText, string newYearsText, bool laptop, string newFooter)
        {
            loading = true;
            // A null argument keeps whatever the box already holds, so callers can refresh some
            // fields without overwriting others.
            if (quoteText != null) quote.Box.Text = quoteText;
            if (priceText != null) price.Box.Text = priceText;
            if (repairYearsText != null) repairYears.Box.Text = repairYearsText;
            if (newYearsText != null) newYears.Box.Text = newYearsText;
            loading = false;

            // The intro and exceptions depend on the laptop flag and must be set before
            // LayoutChildren, which measures the intro to find where the fields start.
            exceptions = Calculator.WhenItDoesNotApply(laptop);
            intro = "Compare what each option costs per year of use. The app has no prices of its " +
                "own: type the quote you got and the price of a comparable new " +
                (laptop ? "laptop." : "PC.") +
                " The years are prefilled with this app's estimate and assumption, so change them " +
                "if you know better.";
            footer = newFooter;
            LayoutChildren();
            Invalidate();
        }

        public void SetResult(RepairResult r, bool showCovers, string flagged)
        {
            // The flagged text is put in parentheses after the fixed sentence, replacing whatever
            // the constructor set.
            covers.Text = "The quote includes everything this check flagged (" + flagged + ")";
            result = r;
            coversShown = showCovers;
            // Toggling visibility alone would leave stale height; LayoutChildren and Invalidate
            // below make the card measure and draw the new state.
            covers.Visible = showCovers;
            LayoutChildren();
            Invalidate();
        }

        private string intro = "";
        private string[] exceptions = new string[0];

        // When there is room, the four fields run in one row; below a
        // certain width they stack by pairs so none of the hints or notes
        // is crushed.
        private int Cols(int width)
        {
            // With the S(880) threshold, a narrower card gives 2 columns and 2 rows of fields, a
            // wider one 4 columns in 1 row.
            return width < T.S(880) ? 2 : 4;
        }

        private int FieldsHeight(int width)
        {
            int cols = Cols(width);
            // Ceiling division of the four fields: cols 2 gives (4+1)/2 = 2 rows, cols 4 gives
            // (4+3)/4 = 1 row.
            int rows = (4 + cols - 1) / cols;
            return rows * (InputBox.Height(T) + T.S(14));
        }

        private int CoversHeight(int inner)
        {
            return coversShown ? covers.HeightFor(inner) + T.S(12) : 0;
        }

        private int BarsHeight
        {
            // Two Bar rows of S(40) each plus the S(10) gap PaintContent adds after them; nothing
            // is reserved when there is no result or no per-year repair figure.
            get { return result == null || !result.RepairPerYear.HasValue ? 0 : T.S(40) * 2 + T.S(10); }
        }

        private int AdviceHeight(int inner)
        {
            if (result == null) return 0;
            // The same text width PaintContent uses for the advice text, leaving room on the left
            // for the status icon; if the two drift apart the text overflows or leaves a gap.
            int textW = inner - T.S(44) - T.S(32);
            int h = T.S(16) + Ui.WrappedHeight(result.Headline ?? "", T.CardTitle, textW) + T.S(4)
                + Ui.WrappedHeight(result.Text ?? "", T.Body, textW) + T.S(16);
            foreach (string note in result.Notes) h += T.S(6) + Ui.WrappedHeight(note, T.Small, textW);
            return h;
        }

        private int ExceptionsHeight(int inner)
        {
            // Heading line height plus padding; the exceptions block is always reserved, even when
            // the list is empty.
            int h = T.S(16) + Ui.Measure("A", T.BodyBold).Height + T.S(4);
            foreach (string x in exceptions) h += Ui.WrappedHeight(x, T.Small, inner - T.S(16)) + T.S(4);
            return h;
        }

        private int FooterHeight(int inner)
        {
            return string.IsNullOrEmpty(footer) ? 0 : T.S(8) + Ui.WrappedHeight(footer, T.Small, inner);
        }

        public override int MeasureHeight(int width)
        {
            // Clamped to at least S(200) so a very narrow card still measures positive wrap
            // widths.
            int inner = Math.Max(T.S(200), width - Pad * 2);
            return Pad + TitleHeight
                + Ui.WrappedHeight(intro, T.Body, inner) + T.S(14)
                + FieldsHeight(width) + CoversHeight(inner)
                + BarsHeight + AdviceHeight(inner)
                + ExceptionsHeight(inner) + FooterHeight(inner)
                + Pad;
        }

        protected override void LayoutChildren()
        {
            // Returns while the fields are still unassigned, which is the case if the base
            // constructor triggers a layout.
            if (covers == null || newYears == null) return;
            int inner = Math.Max(T.S(200), Width - Pad * 2);
            int top = Pad + TitleHeight + Ui.WrappedHeight(intro, T.Body, inner) + T.S(14);

            int cols = Cols(Width);
            int gap = T.S(14);
            // Equal columns after the gaps; for example inner 600, gap 14 and 4 columns give (600
            // - 42) / 4 = 139 per field.
            int width = (inner - gap * (cols - 1)) / cols;
            InputBox[] all = Boxes;
            for (int i = 0; i < all.Length; i++)
                all[i].Place(T, Pad + (i % cols) * (width + gap),
                    top + (i / cols) * (InputBox.Height(T) + T.S(14)), width);

            covers.SetTheme(T);
            // The check line is placed directly under the field grid whether visible or not; only
            // its visibility and the measured height change.
            covers.SetBounds(Pad, top + FieldsHeight(Width), inner, covers.HeightFor(inner));
        }

        protected override void PaintContent(Graphics g)
        {
            int inner = Width - Pad * 2;
            int y = Pad + TitleHeight;
            int introH = Ui.WrappedHeight(intro, T.Body, inner);
            Ui.Wrapped(g, intro, T.Body, Palette.Muted, new Rectangle(Pad, y, inner, introH));
            foreach (InputBox box in Boxes) box.Paint(g, T);
            y += introH + T.S(14) + FieldsHeight(Width) + CoversHeight(inner);

            if (result != null)
            {
                if (result.RepairPerYear.HasValue)
                {
                    // Both bars are scaled to the larger per-year cost, so the dearer one fills
                    // the track; NewPerYear is read as present whenever RepairPerYear is.
                    double max = Math.Max(result.RepairPerYear.Value, result.NewPerYear.Value);
                    // When both costs are zero or negative the divisor becomes 1 instead of zero,
                    // so fractions stay finite.
                    if (max <= 0) max = 1;
                    // A tie counts as repair being cheaper; for example repair 100 and new 250 per
                    // year give fractions 0.4 and 1.0, with the repair bar green.
                    bool repairCheaper = result.RepairPerYear.Value <= result.NewPerYear.Value;
                    y = Bar(g, y, inner, "Repair", result.RepairPerYear.Value / max, result.RepairText, repairCheaper);
                    y = Bar(g, y, inner, "New one", result.NewPerYear.Value / max, result.NewText, !repairCheaper);
                    y += T.S(10);
                }

                // Repair advice is drawn in the good tone, Replace in warn, anything else in info.
                Tone t = result.Advice == RepairAdvice.Repair ? Tone.Good
                    : result.Advice == RepairAdvice.Replace ? Tone.Warn : Tone.Info;
                int advice = AdviceHeight(inner);
                RectangleF box = new RectangleF(Pad + .5f, y + .5f, inner - 1, advice - 1);
                Ui.Fill(g, Palette.Soft(t), box, T.F(10));
                Ui.Stroke(g, Palette.Line(t), 1, box, T.F(10));
                Ui.StatusIcon(g, t, new RectangleF(Pad + T.F(16), y + T.F(16), T.F(26), T.F(26)));
                // Text starts S(16) in from the box edge, past the S(44) icon column, pulled back
                // by S(4).
                int x = Pad + T.S(16) + T.S(44) - T.S(4);
                int w = inner - T.S(44) - T.S(32);
                int yy = y + T.S(16);
                int ch = Ui.WrappedHeight(result.Headline ?? "", T.CardTitle, w);
                Ui.Wrapped(g, result.Headline ?? "", T.CardTitle, Palette.Ink(t), new Rectangle(x, yy, w, ch));
                yy += ch + T.S(4);
                int th = Ui.WrappedHeight(result.Text ?? "", T.Body, w);
                Ui.Wrapped(g, result.Text ?? "", T.Body, Palette.Text, new Rectangle(x, yy, w, th));
                yy += th;
                foreach (string note in result.Notes)
                {
                    yy += T.S(6);
                    int h = Ui.WrappedHeight(note, T.Small, w);
                    Ui.Wrapped(g, note, T.Small, Palette.Ink(Tone.Warn), new Rectangle(x, yy, w, h));
                    yy += h;
                }
                y += advice;
            }

            y += T.S(16);
            Ui.TextFit(g, "When this comparison does not apply", T.BodyBold, Palette.Text, Pad, y, inner);
            y += Ui.Measure("A", T.BodyBold).Height + T.S(4);
            foreach (string line in exceptions)
            {
                int h = Ui.WrappedHeight(line, T.Small, inner - T.S(16));
                Ui.Dot(g, Palette.Faint, Pad + T.F(4), y + Ui.Measure("A", T.Small).Height / 2f, T.F(2.2f));
                Ui.Wrapped(g, line, T.Small, Palette.Muted, new Rectangle(Pad + T.S(16), y, inner - T.S(16), h));
                y += h + T.S(4);
            }

            if (!string.IsNullOrEmpty(footer))
            {
                y += T.S(8);
                Ui.Wrapped(g, footer, T.Small, Palette.Faint, new Rectangle(Pad, y, inner, Ui.WrappedHeight(footer, T.Small, inner)));
            }
        }

        private int Bar(Graphics g, int y, int inner, string label, double fraction, string value, bool cheaper)
        {
            int labelW = T.S(80);
            // Both value labels are measured so the two tracks end at the same x and line up,
            // whichever text is wider.
            int valueW = Math.Max(Ui.Measure(result.RepairText, T.BodyBold).Width,
                                  Ui.Measure(result.NewText, T.BodyBold).Width) + T.S(14);
            int rowH = T.S(40);
            int fontH = Ui.Measure("A", T.Body).Height;
            Ui.TextFit(g, label, T.Body, Palette.Muted, Pad, y + (rowH - fontH) / 2, labelW);

            float trackW = inner - labelW - valueW;
            RectangleF track = new RectangleF(Pad + labelW, y + (rowH / 2f) - T.F(9), trackW, T.F(18));
            Ui.Fill(g, Palette.Track, track, T.F(6));
            Ui.Fill(g, cheaper ? Palette.Green : Palette.Faint,
                new RectangleF(track.X, track.Y, Math.Max(T.F(8), (float)(trackW * fraction)), track.Height), T.F(6));

            Size valueSize = Ui.Measure(value, T.BodyBold);
            Ui.TextAt(g, value, T.BodyBold, cheaper ? Palette.Ink(Tone.Good) : Palette.Text, Pad + inner - valueSize.Width, y + (rowH - valueSize.Height) / 2);
            return y + rowH;
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is a component and is disposed with the card so it cannot tick afterwards.
            if (disposing) debounce.Dispose();
            base.Dispose(disposing);
        }
    }

    // An earlier check set against the current one, row by row.
    internal sealed class CompareCard : CardBase
    {
        private readonly FlatButton delete;
        private readonly List<CompareRow> rows = new List<CompareRow>();
        private string thenTitle = "";

        public CompareCard(Theme t) : base(t)
        {
            Title = "Then and now";
            Span = 6;
            delete = new FlatButton(t, "Delete this check", ButtonKind.Link, null);
            delete.Compact = true;
            // With no DeleteAction set, clicking the link does nothing.
            delete.Click += (s, e) => { if (DeleteAction != null) DeleteAction(); };
            AddButton(delete);
        }

        public Action DeleteAction { get; set; }

        public void Set(string then, IEnumerable<CompareRow> list)
        {
            thenTitle = then;
            rows.Clear();
            // Replaces the rows rather than appending; only Invalidate follows, so the caller has
            // to trigger a re-measure if the row count changes.
            rows.AddRange(list);
            Invalidate();
        }

        private int RowHeight { get { return T.S(30); } }

        public override int MeasureHeight(int width)
        {
            // One extra RowHeight for the header line, then the delete link; the final S(6) is
            // subtracted to match the link sitting S(4) below the padding line in LayoutChildren.
            return Pad + TitleHeight + (rows.Count + 1) * RowHeight + T.S(8) + delete.Height + Pad - T.S(6);
        }

        protected override void LayoutChildren()
        {
            if (delete == null) return;
            delete.SetTheme(T);
            delete.Compact = true;
            // Anchored to the bottom-left corner, nudged S(6) left and S(4) down so the link's own
            // padding lines up with the content edge.
            delete.Location = new Point(Pad - T.S(6), Height - Pad - delete.Height + T.S(4));
        }

        protected override void PaintContent(Graphics g)
        {
            Rectangle area = ContentRect;
            // Label 32%, then and now 25% each, change takes the remainder; for example 500 px
            // wide gives 160, 125, 125 and 90.
            int labelW = (int)(area.Width * 0.32);
            int thenW = (int)(area.Width * 0.25);
            int nowW = (int)(area.Width * 0.25);
            int changeW = area.Width - labelW - thenW - nowW;
            int y = area.Top;

            Ui.TextFit(g, thenTitle, T.SmallBold, Palette.Muted, area.Left + labelW, y + T.S(6), thenW - T.S(8));
            Ui.TextFit(g, "Now", T.SmallBold, Palette.Muted, area.Left + labelW + thenW, y + T.S(6), nowW - T.S(8));
            Ui.TextFit(g, "Change", T.SmallBold, Palette.Muted, area.Left + labelW + thenW + nowW, y + T.S(6), changeW);
            y += RowHeight;

            foreach (CompareRow row in rows)
            {
                // A separator is drawn above each data row, so the header row has none above it
                // and the last row none below.
                using (Pen line = new Pen(Palette.Track, 1)) g.DrawLine(line, area.Left, y, area.Right, y);
                int top = y + (RowHeight - Ui.Measure("A", T.Small).Height) / 2;
                Ui.TextFit(g, row.Label, T.Small, Palette.Muted, area.Left, top, labelW - T.S(8));
                Ui.TextFit(g, row.Then, T.Small, Palette.Text, area.Left + labelW, top, thenW - T.S(8));
                Ui.TextFit(g, row.Now, T.SmallBold, Palette.Text, area.Left + labelW + thenW, top, nowW - T.S(8));
                // Change may be null. Tone.Neutral falls back to the muted colour instead of a tone's
                // ink.
                Ui.TextFit(g, row.Change ?? "", T.SmallBold,
                    row.Tone == Tone.Neutral ? Palette.Muted : Palette.Ink(row.Tone),
                    area.Left + labelW + thenW + nowW, top, changeW);
                y += RowHeight;
            }
        }
    }
}
