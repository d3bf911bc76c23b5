/*
 * Builds three result cards for a computer lifespan view, each a CardBase that gets its data
 * through Set, Load or SetState, reports its height for a given width in MeasureHeight and draws
 * itself in PaintContent. VerdictCard and LifeBarsCard copy what they need out of an Assessment
 * into fields and call Invalidate, so painting reads only those stored values. AnswersCard is the
 * input side: it hosts a year box and check lines and raises Changed or RememberChanged for its
 * owner to act on. Every size passes through the theme's T.S or T.F scaling, and each
 * MeasureHeight adds up the same vertical steps its PaintContent takes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.Lifespan
{
    // The result card: status icon and headline at the top, then the numbers and the verdict steps.
    internal sealed class VerdictCard : CardBase
    {
        /// <summary>
        /// Copied from the Assessment in Set and still null before the first Set, which is why
        /// painting falls back with ?? on each of them.
        /// </summary>
        private string headline, summary, life, weakest, weakestNote, note;
        private bool desktop;
        private Tone tone;
        /// <summary>
        /// Index into Steps of the verdict's pill; -1 when the verdict matches none of the four, so
        /// no pill is highlighted.
        /// </summary>
        private int step = -1;

        public VerdictCard(Theme t) : base(t) { Title = "Verdict"; Span = 8; }

        public void Set(Assessment a, bool isLaptop)
        {
            desktop = !isLaptop;
            Title = isLaptop ? "How long will this laptop last?" : "How long will this PC last?";
            headline = a.Headline;
            summary = a.Summary;
            life = a.LifeText;
            // Falls back to the text "unknown" when the assessment names no weakest part, and the
            // note below stays empty in that case.
            weakest = a.Weakest == null ? "unknown" : a.Weakest.Name;
            weakestNote = a.Weakest == null ? "" : a.Weakest.RangeText + (a.Weakest.Replaceable ? ", replaceable" : "");
            // The order of these cases must match the Steps array, because step is used directly
            // as an index into it when the pills are drawn.
            step = a.Verdict == Verdict.Keep ? 0
                 : a.Verdict == Verdict.ReplaceBattery ? 1
                 : a.Verdict == Verdict.Upgrade ? 2
                 : a.Verdict == Verdict.ReplaceSoon ? 3 : -1;
            // Step 0 gives Good, 1 or 2 Warn, 3 Bad, and -1 Neutral.
            tone = step == 0 ? Tone.Good : step == 1 || step == 2 ? Tone.Warn : step == 3 ? Tone.Bad : Tone.Neutral;
            PartResult drive = a.Part(PartId.Drive);
            // An urgent drive forces the Bad tone whatever the verdict, so a Keep verdict can show
            // a red icon and a red-outlined Keep pill.
            if (drive != null && drive.Urgent) tone = Tone.Bad;
            note = "An estimate, not a prediction of a failure. There is no official lifespan: this app works with "
                   + LifeModel.ServiceText(isLaptop) + (isLaptop ? " for laptops" : " for desktops")
                   + " as its own assumption. Keep a backup.";
            Invalidate();
        }

        /// <summary>
        /// Indices 0 to 3 here are the step values set in Set; index 1 is dropped from the row on
        /// desktops.
        /// </summary>
        private static readonly string[] Steps = { "Keep", "Replace the battery", "Upgrade", "Replace soon" };

        // The desktop row has no battery step, so it is left out rather than drawn as an N/A.
        private List<int> VisibleSteps { get { return Enumerable.Range(0, 4).Where(i => i != 1 || !desktop).ToList(); } }

        // The height follows the wrapped text, so a narrower card grows instead of clipping it.
        private int IconSize { get { return T.S(44); } }
        /// <summary>
        /// Left edge of the headline column: padding, then the icon, then a 16-unit gap.
        /// </summary>
        private int HeadLeft { get { return Pad + IconSize + T.S(16); } }
        private int PillHeight { get { return T.S(30); } }

        /// <summary>
        /// Mirrors PaintContent step by step; a missing text is measured as "A" so an unset card
        /// still reserves one line for it.
        /// </summary>
        public override int MeasureHeight(int width)
        {
            // The 80-unit floor keeps the wrap width positive on a very narrow card.
            int textWidth = Math.Max(T.S(80), width - HeadLeft - Pad);
            int h = Pad + TitleHeight
                  + Ui.WrappedHeight(headline ?? "A", T.Big, textWidth)
                  + T.S(6) + Ui.WrappedHeight(summary ?? "A", T.Body, textWidth);
            h += T.S(18);
            // Label line, then the big number line measured with "8", then the small caption line,
            // with the same gaps as PaintContent.
            h += Ui.Measure("A", T.Label).Height + T.S(4) + Ui.Measure("8", T.Huge).Height + T.S(2)
                 + Ui.Measure("A", T.Small).Height;
            // The pill row, then the note, wrapped at the full inner width rather than the
            // headline column.
            h += T.S(16) + PillHeight + T.S(12) + Ui.WrappedHeight(note ?? "A", T.Small, width - Pad * 2);
            return h + Pad;
        }

        protected override void PaintContent(Graphics g)
        {
            int y = Pad + TitleHeight;

            Ui.StatusIcon(g, tone, new RectangleF(Pad, y + T.F(2), IconSize, IconSize));

            // The headline sits to the right of the icon, and every line of it is wrapped into that
            // narrower column so the two can never run into one another.
            int textWidth = Math.Max(T.S(80), Width - HeadLeft - Pad);
            int hh = Ui.WrappedHeight(headline ?? "", T.Big, textWidth);
            Ui.Wrapped(g, headline ?? "", T.Big, Palette.Text, new Rectangle(HeadLeft, y, textWidth, hh));
            y += hh + T.S(6);
            int hs = Ui.WrappedHeight(summary ?? "", T.Body, textWidth);
            Ui.Wrapped(g, summary ?? "", T.Body, Palette.Muted, new Rectangle(HeadLeft, y, textWidth, hs));
            y += hs + T.S(18);

            // Two equal columns below the headline; with an odd inner width the halves lose one
            // pixel.
            int midW = Width - Pad * 2;
            int colW = midW / 2;
            int labelH = Ui.Measure("A", T.Label).Height;
            int numH = Ui.Measure("8", T.Huge).Height;

            // Left-column texts get 12 units less than the column so they stop short of the right
            // column.
            Ui.TextFit(g, "EXPECTED USEFUL LIFE (ESTIMATE)", T.Label, Palette.Muted, Pad, y, colW - T.S(12));
            Ui.TextFit(g, "WEAKEST PART", T.Label, Palette.Muted, Pad + colW, y, colW);
            y += labelH + T.S(4);

            // The weakest part's name is centred on the height of the big number beside it.
            Ui.TextFit(g, life ?? "", T.Huge, Palette.Text, Pad, y, colW - T.S(12));
            Size sw = Ui.Measure(weakest ?? "", T.CardTitle);
            // Offset by half the height difference, e.g. numH 60 and a 24-high name give y + 18.
            Ui.TextFit(g, weakest ?? "", T.CardTitle, Palette.Text, Pad + colW, y + (numH - sw.Height) / 2, colW);
            y += numH + T.S(2);
            // Only the Replace soon step drops the condition about keeping parts in order.
            Ui.TextFit(g, step == 3 ? "from today" : "from today, with the parts kept in order", T.Small, Palette.Muted, Pad, y, colW - T.S(12));
            Ui.TextFit(g, weakestNote ?? "", T.Small, Palette.Muted, Pad + colW, y, colW);
            y += Ui.Measure("A", T.Small).Height + T.S(16);

            List<int> visible = VisibleSteps;
            // Pills share the inner width less the gaps, e.g. 600 wide with three desktop pills
            // and gap 8 gives (600 − 16) / 3 = 194.
            int gap = T.S(8), pillW = (midW - gap * (visible.Count - 1)) / visible.Count;
            int px = Pad;
            foreach (int i in visible)
            {
                bool active = i == step;
                // Shifted half a pixel and shrunk by one so the outline of the active pill fits
                // inside its slot.
                RectangleF box = new RectangleF(px + 0.5f, y + 0.5f, pillW - 1, PillHeight - 1);
                Ui.Fill(g, active ? Palette.Soft(tone) : Palette.GreySoft, box, T.F(8));
                if (active) Ui.Stroke(g, Palette.Of(tone), T.F(1.6), box, T.F(8));
                Font f = active ? T.SmallBold : T.Small;
                Size s = Ui.Measure(Steps[i], f);
                Ui.TextFit(g, Steps[i], f, active ? Palette.Ink(tone) : Palette.Muted,
                    px + Math.Max(T.S(6), (pillW - s.Width) / 2), y + (PillHeight - s.Height) / 2, pillW - T.S(12));
                px += pillW + gap;
            }
            y += PillHeight + T.S(12);

            Ui.Wrapped(g, note ?? "", T.Small, Palette.Faint, new Rectangle(Pad, y, midW, Ui.WrappedHeight(note ?? "", T.Small, midW)));
        }
    }

    // The parts, shortest-lived first, each drawn as its assumed range of years left.
    internal sealed class LifeBarsCard : CardBase
    {
        /// <summary>
        /// Filled by Set with the parts that are known and have a lower bound, in rising order of
        /// Mid so the shortest-lived part is drawn at the top.
        /// </summary>
        private readonly List<PartResult> rows = new List<PartResult>();
        /// <summary>
        /// Overall useful-life range; when either is null the shaded band is not drawn.
        /// </summary>
        private double? lo, hi;

        public LifeBarsCard(Theme t) : base(t) { Title = "Years left, part by part"; TitleNote = "assumed ranges, from today"; }

        public void Set(Assessment a)
        {
            rows.Clear();
            rows.AddRange(a.Parts.Where(p => p.Known && p.Lo.HasValue).OrderBy(p => p.Mid));
            lo = a.LifeLo; hi = a.LifeHi;
            Invalidate();
        }

        public bool HasRows { get { return rows.Count > 0; } }

        // Row, axis and legend heights, scaled with the theme.
        private int RowHeight { get { return T.S(34); } }
        private int AxisHeight { get { return Ui.Measure("8", T.Small).Height + T.S(8); } }
        private int LegendHeight { get { return T.S(28); } }

        public override int MeasureHeight(int width)
        {
            // One RowHeight per part plus the axis labels and the legend; with no rows only the
            // title, axis and legend remain.
            return Pad + TitleHeight + rows.Count * RowHeight + AxisHeight + LegendHeight + Pad - T.S(6);
        }

        private static Color Of(PartResult p)
        {
            // A paid fix takes red first, ahead of the replaceable check.
            if (p.PaidFix) return Palette.Red;
            return p.Replaceable ? Palette.Green : Palette.Indigo;
        }

        protected override void PaintContent(Graphics g)
        {
            Rectangle area = ContentRect;
            // The name column is as wide as the longest name, but never more than a third of the card.
            int labelW = Math.Min(area.Width / 3, (rows.Count == 0 ? 0 : rows.Max(r => Ui.Measure(r.Name, T.Body).Width)) + T.S(14));
            // Reserves a right-hand column as wide as the widest range text, so the right-aligned
            // ranges never overlap the bars.
            int rangeW = (rows.Count == 0 ? 0 : rows.Max(r => Ui.Measure(r.RangeText, T.SmallBold).Width)) + T.S(14);
            // The plot keeps at least 60 units of width even when the label and range columns take
            // up the whole card.
            Rectangle plot = new Rectangle(area.Left + labelW, area.Top,
                Math.Max(T.S(60), area.Width - labelW - rangeW), rows.Count * RowHeight);

            // Clamps v into 0..MaxYears and maps it linearly: a plot 480 wide puts a quarter of
            // MaxYears at Left + 120, negatives at Left and anything past MaxYears at the right
            // edge.
            Func<double, float> xAt = v => plot.Left + (float)(Math.Max(0, Math.Min(LifeModel.MaxYears, v)) / LifeModel.MaxYears * plot.Width);

            // The expected range first, so the bars are drawn over the top of it rather than dimmed by it.
            if (lo.HasValue && hi.HasValue)
            {
                // At least 4 units wide, so an equal low and high still show as a strip.
                float x1 = xAt(lo.Value), x2 = Math.Max(xAt(hi.Value), x1 + T.F(4));
                using (SolidBrush fill = new SolidBrush(Palette.IndigoSoft))
                    g.FillRectangle(fill, x1, plot.Top, x2 - x1, plot.Height);
            }
            using (Pen grid = new Pen(Palette.Track))
                for (int v = 0; v <= LifeModel.MaxYears; v += 2)
                {
                    float x = xAt(v);
                    g.DrawLine(grid, x, plot.Top, x, plot.Bottom);
                    string axis = v == LifeModel.MaxYears ? "12+ years" : v.ToString(CultureInfo.InvariantCulture);
                    Size sz = Ui.Measure(axis, T.Small);
                    // The 0 label starts at its line instead of centring on it, so it does not
                    // hang past the plot's left edge.
                    Ui.TextAt(g, axis, T.Small, Palette.Faint, (int)(v == 0 ? x : x - sz.Width / 2f), plot.Bottom + T.S(5));
                }

            int y = plot.Top;
            foreach (PartResult p in rows)
            {
                int rowH = Ui.Measure("Ag", T.Body).Height;
                Ui.TextFit(g, p.Name, T.Body, Palette.Text, area.Left, y + (RowHeight - rowH) / 2, labelW - T.S(10));
                // Bars are at least 10 units long, so a part with a very narrow range is still
                // visible.
                float x1 = xAt(p.Lo.Value), x2 = Math.Max(xAt(p.Hi.Value), x1 + T.F(10));
                Ui.Fill(g, Of(p), new RectangleF(x1, y + (RowHeight - T.F(12)) / 2, x2 - x1, T.F(12)), T.F(6));
                string range = p.RangeText;
                Size rz = Ui.Measure(range, T.SmallBold);
                // Right-aligned against the content edge, in the Bad ink colour for a paid fix.
                Ui.TextAt(g, range, T.SmallBold, p.PaidFix ? Palette.Ink(Tone.Bad) : Palette.Text,
                    area.Right - rz.Width, y + (RowHeight - rz.Height) / 2);
                y += RowHeight;
            }

            // Legend sits below the axis labels; each call returns the x where the next entry
            // starts.
            int ly = plot.Bottom + AxisHeight + T.S(8);
            int lx = area.Left;
            lx = Legend(g, lx, ly, Palette.Red, "worth paying for now");
            lx = Legend(g, lx, ly, Palette.Green, "replaceable or free to update");
            lx = Legend(g, lx, ly, Palette.Indigo, "limits the whole computer");
            if (lo.HasValue) Legend(g, lx, ly, Palette.IndigoSoft, "expected useful life");
        }

        // Returns the x where the next legend entry should start.
        private int Legend(Graphics g, int x, int y, Color color, string text)
        {
            Ui.Fill(g, color, new RectangleF(x, y + T.F(3), T.F(16), T.F(10)), T.F(4));
            // The soft swatch is faint by design, so it needs a hairline or it vanishes against the card.
            if (color == Palette.IndigoSoft)
                Ui.Stroke(g, Palette.IndigoLine, 1, new RectangleF(x, y + T.F(3), T.F(16), T.F(10)), T.F(4));
            Ui.TextAt(g, text, T.Small, Palette.Muted, x + T.S(22), y);
            // e.g. entry at x 0 with text 100 wide returns 22 + 100 + 20 = 142.
            return x + T.S(22) + Ui.Measure(text, T.Small).Width + T.S(20);
        }
    }

    // The purchase year and the check boxes only the user can answer; Changed is raised after a
    // short pause in typing or at once on Enter and on a check box change.
    internal sealed class AnswersCard : CardBase
    {
        private readonly InputBox year;
        private readonly CheckLine esu, crashes, remember;
        private readonly Timer debounce;
        /// <summary>
        /// loading keeps Load from starting the typing timer; showEsu decides whether the ESU line
        /// is part of Lines.
        /// </summary>
        private bool loading, showEsu;
        private string note;
        private Tone noteTone;

        public event Action Changed;
        public event Action RememberChanged;

        /// <summary>
        /// Raw text of the box; nothing here parses or checks it as a year.
        /// </summary>
        public string YearText { get { return year.Box.Text; } }
        public bool Esu { get { return esu.Checked; } }
        public bool CountCrashes { get { return crashes.Checked; } }
        public bool Remember { get { return remember.Checked; } }

        private void Raise() { if (Changed != null) Changed(); }

        public AnswersCard(Theme t) : base(t)
        {
            Title = "Your answers";
            year = new InputBox(this, "PURCHASE YEAR (OPTIONAL)", "e.g. 2021", 4);
            crashes = new CheckLine(t, "Count crashes from the Windows event log (last 30 days)");
            esu = new CheckLine(t, "This PC is enrolled in Extended Security Updates");
            remember = new CheckLine(t, "Remember my answers and the calculator numbers on this PC");
            // Counting crashes starts on; the other two start off until Load or the user changes
            // them.
            crashes.Checked = true;
            foreach (CheckLine c in new[] { crashes, esu, remember }) Controls.Add(c);

            // Each keystroke restarts this 500 ms timer, and Tick stops it before raising, so a
            // burst of typing gives one Changed half a second after the last key.
            debounce = new Timer { Interval = 500 };
            debounce.Tick += delegate { debounce.Stop(); Raise(); };
            year.Box.TextChanged += delegate { if (!loading) { debounce.Stop(); debounce.Start(); } };
            year.Box.KeyDown += delegate(object s, KeyEventArgs e)
            {
                // Enter stops the pending timer and raises at once, so the same edit does not
                // raise Changed a second time when the timer fires.
                if (e.KeyCode != Keys.Return) return;
                e.SuppressKeyPress = true;
                debounce.Stop();
                Raise();
            };
            crashes.CheckedChanged += Raise;
            esu.CheckedChanged += Raise;
            // The remember box raises its own event and not Changed.
            remember.CheckedChanged += delegate { if (RememberChanged != null) RememberChanged(); };
        }

        /// <summary>
        /// Sets all answers with loading on, so the year box text change does not start the
        /// debounce timer.
        /// </summary>
        public void Load(string yearText, bool esuOn, bool countCrashes, bool rememberOn)
        {
            loading = true;
            year.Box.Text = yearText ?? "";
            esu.Checked = esuOn;
            crashes.Checked = countCrashes;
            remember.Checked = rememberOn;
            loading = false;
        }

        /// <summary>
        /// Hiding the ESU line also drops it from Lines, so it takes no space in layout or in
        /// MeasureHeight.
        /// </summary>
        public void SetState(bool esuVisible, string newNote, Tone newTone)
        {
            showEsu = esuVisible;
            esu.Visible = esuVisible;
            note = newNote;
            noteTone = newTone;
            LayoutChildren();
            Invalidate();
        }

        // Wide enough, the check lines sit to the right of the year box rather than below it.
        private bool Wide(int width) { return width >= T.S(760); }

        // Column widths, shared by measuring and layout so both agree.
        private int LeftWidth(int width)
        {
            int usable = Math.Max(T.S(120), width - Pad * 2);
            // Wide cards split 2/5 and 3/5 with a 28-unit gutter, e.g. 900 usable gives 360 left
            // and 900 − 360 − 28 = 512 right.
            return Wide(width) ? usable * 2 / 5 : usable;
        }

        private int RightWidth(int width)
        {
            int usable = Math.Max(T.S(120), width - Pad * 2);
            return Wide(width) ? usable - LeftWidth(width) - T.S(28) : usable;
        }

        private int LeftHeight(int width)
        {
            // The year box plus, when there is a note, an 8-unit gap and the note wrapped to the
            // left column.
            return InputBox.Height(T) + (string.IsNullOrEmpty(note) ? 0 : T.S(8) + Ui.WrappedHeight(note, T.Small, LeftWidth(width)));
        }

        public override int MeasureHeight(int width)
        {
            int right = 0;
            foreach (CheckLine c in Lines) right += c.HeightFor(RightWidth(width)) + T.S(8);
            int left = LeftHeight(width);
            // Wide cards use the taller of the two columns; narrow ones stack the left column, a
            // 14-unit gap and the check lines.
            return Pad + TitleHeight + (Wide(width) ? Math.Max(left, right) : left + T.S(14) + right) + Pad;
        }

        protected override void LayoutChildren()
        {
            // Returns while these fields are still null, as they are until this constructor has
            // assigned them.
            if (year == null || remember == null) return;
            int y = Pad + TitleHeight;
            int x = Pad;
            int rw = RightWidth(Width);
            // The year box is capped at 230 units even when the left column is wider.
            year.Place(T, Pad, y, Math.Min(LeftWidth(Width), T.S(230)));

            if (Wide(Width)) x += LeftWidth(Width) + T.S(28);
            else y += LeftHeight(Width) + T.S(14);

            foreach (CheckLine c in Lines)
            {
                // Theme is applied before HeightFor so the height is measured with the current
                // fonts.
                c.SetTheme(T);
                int h = c.HeightFor(rw);
                c.SetBounds(x, y, rw, h);
                y += h + T.S(8);
            }
        }

        protected override void PaintContent(Graphics g)
        {
            year.Paint(g, T);
            if (string.IsNullOrEmpty(note)) return;
            int usable = LeftWidth(Width);
            // Same offset as LeftHeight uses, so the note lands in the space measured for it.
            int yy = Pad + TitleHeight + InputBox.Height(T) + T.S(8);
            Ui.Wrapped(g, note, T.Small, noteTone == Tone.Neutral ? Palette.Muted : Palette.Ink(noteTone),
                new Rectangle(Pad, yy, usable, Ui.WrappedHeight(note, T.Small, usable)));
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is not a child control, so it is disposed here explicitly.
            if (disposing) debounce.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Order of the check lines from top to bottom; both layout and measuring go through this
        /// list, so they always agree on which lines are shown.
        /// </summary>
        private IEnumerable<CheckLine> Lines
        {
            get
            {
                yield return crashes;
                if (showEsu) yield return esu;
                yield return remember;
            }
        }
    }
}
