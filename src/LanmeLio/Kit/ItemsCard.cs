using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LanmeLio.Kit
{
    // A list of rows, each a glyph tile, a title with a value at its right, wrapped text, chips
    // and an optional button at the right edge. Not sealed: ToolsCard is a fixed list of these.
    internal class ItemsCard : CardBase
    {
        private readonly List<Item> items = new List<Item>();

        // The row's button, or null for a row without one; parallel to items.
        private readonly List<FlatButton> rowButtons = new List<FlatButton>();

        // Buttons are reused rather than disposed: SetItems is often called from a row's own
        // button (Save this check, Compare), and disposing a control inside its Click handler
        // leaves its mouse-up code running on a dead control. A button beyond the rows needed
        // is hidden. actions[n] is what pool[n] raises.
        private readonly List<FlatButton> pool = new List<FlatButton>();
        private readonly List<Action> actions = new List<Action>();

        public ItemsCard(Theme t, string title) : base(t)
        {
            Title = title;
        }

        /// <summary>Drawn in place of the rows when there is none; null draws nothing.</summary>
        public string EmptyText { get; set; }

        public void SetItems(IEnumerable<Item> list)
        {
            items.Clear();
            items.AddRange(list);
            rowButtons.Clear();
            int used = 0;
            foreach (Item i in items)
            {
                if (i.Action == null)
                {
                    rowButtons.Add(null);
                    continue;
                }
                if (used == pool.Count)
                {
                    FlatButton made = new FlatButton(T, i.ActionText, ButtonKind.Secondary, i.ActionGlyph);
                    made.Compact = true;
                    // The index is copied so each button raises its own slot, whatever row
                    // holds it after the next SetItems.
                    int slot = pool.Count;
                    made.Click += delegate { if (actions[slot] != null) actions[slot](); };
                    pool.Add(made);
                    actions.Add(null);
                    AddButton(made);
                }
                FlatButton b = pool[used];
                b.Text = i.ActionText;
                b.Glyph = i.ActionGlyph;
                b.AccessibleName = i.ActionText + ": " + i.Title;
                b.Visible = true;
                actions[used] = i.Action;
                rowButtons.Add(b);
                used++;
            }
            for (int n = used; n < pool.Count; n++)
            {
                pool[n].Visible = false;
                actions[n] = null;
            }
            LayoutChildren();
            Invalidate();
        }

        // The glyph column appears only when the icon font exists and some row has a glyph, so
        // on a PC without Segoe MDL2 Assets the text starts at the left edge instead of beside
        // an empty tile.
        private bool ShowGlyphs { get { return T.Icons != null && items.Any(i => i.Glyph != null); } }
        private int GlyphBox { get { return T.S(34); } }
        private int GlyphColumn { get { return ShowGlyphs ? GlyphBox + T.S(14) : 0; } }

        // Space above and below the content of a row; rows are divided by a hairline.
        private int RowPad { get { return T.S(12); } }

        // The first row's top padding and the last row's bottom padding overlap the card's own
        // padding by this much, so the list does not sit further from the title and the card
        // edge than the other cards' content does.
        private int Overlap { get { return T.S(8); } }

        private int TitleLine { get { return Ui.Measure("Ag", T.BodyBold).Height; } }
        private int ChipHeight { get { return Ui.Measure("Ag", T.Small).Height + T.S(4); } }
        private int ChipGap { get { return T.S(6); } }

        private int Inner(int width)
        {
            // The 120 px floor keeps every width below positive on a very narrow card.
            return Math.Max(T.S(120), width - Pad * 2);
        }

        // The text column: what is left of the inner width after the glyph column and, for a row
        // with a button, the button and a 16 px gap. With inner 1100, glyphs (48) and a 120 px
        // button, that is 1100 - 48 - 136 = 916.
        private int TextWidth(FlatButton b, int inner)
        {
            return Math.Max(T.S(60), inner - GlyphColumn - (b == null ? 0 : b.Width + T.S(16)));
        }

        private int RowHeight(int r, int inner)
        {
            Item item = items[r];
            int w = TextWidth(rowButtons[r], inner);
            // The same steps as PaintRow: title line, 2 px, text, 8 px, chips.
            int h = TitleLine;
            if (!string.IsNullOrEmpty(item.Text)) h += T.S(2) + Ui.WrappedHeight(item.Text, T.Body, w);
            if (item.Chips.Count > 0) h += T.S(8) + Chips(null, item, 0, 0, w);
            // A short row is still as tall as its glyph tile or its button.
            if (ShowGlyphs) h = Math.Max(h, GlyphBox);
            if (rowButtons[r] != null) h = Math.Max(h, rowButtons[r].Height);
            return h + RowPad * 2;
        }

        private int ListTop { get { return Pad + TitleHeight - Overlap; } }

        public override int MeasureHeight(int width)
        {
            int inner = Inner(width);
            if (items.Count == 0)
                return Pad + TitleHeight + (string.IsNullOrEmpty(EmptyText) ? 0 : Ui.WrappedHeight(EmptyText, T.Body, inner)) + Pad;
            int h = ListTop;
            for (int r = 0; r < items.Count; r++) h += RowHeight(r, inner);
            return h + Pad - Overlap;
        }

        protected override void LayoutChildren()
        {
            // The lists need no guard here: field initializers run before the base constructor.
            foreach (FlatButton b in pool)
            {
                // The theme is reapplied on every layout, so a theme change reaches the buttons
                // (and resizes them) before the rows are measured below.
                b.SetTheme(T);
                b.Compact = true;
            }
            int inner = Inner(Width);
            int y = ListTop;
            for (int r = 0; r < items.Count && r < rowButtons.Count; r++)
            {
                int h = RowHeight(r, inner);
                FlatButton b = rowButtons[r];
                // The button is right-aligned and centred on the row's height, so it sits beside
                // a one-line row and in the middle of a tall one.
                if (b != null) b.Location = new Point(Pad + inner - b.Width, y + (h - b.Height) / 2);
                y += h;
            }
        }

        protected override void PaintContent(Graphics g)
        {
            int inner = Inner(Width);
            if (items.Count == 0)
            {
                if (!string.IsNullOrEmpty(EmptyText))
                    Ui.Wrapped(g, EmptyText, T.Body, Palette.Muted,
                        new Rectangle(Pad, Pad + TitleHeight, inner, Ui.WrappedHeight(EmptyText, T.Body, inner)));
                return;
            }
            int y = ListTop;
            for (int r = 0; r < items.Count; r++)
            {
                int h = RowHeight(r, inner);
                // A hairline between rows, not above the first one, which sits under the title.
                if (r > 0)
                    using (Pen line = new Pen(Palette.Track, 1)) g.DrawLine(line, Pad, y, Pad + inner, y);
                PaintRow(g, r, y + RowPad, inner);
                y += h;
            }
        }

        private void PaintRow(Graphics g, int r, int y, int inner)
        {
            Item item = items[r];
            if (ShowGlyphs && item.Glyph != null)
            {
                RectangleF tile = new RectangleF(Pad, y, GlyphBox, GlyphBox);
                Ui.Fill(g, Palette.Soft(item.Tone), tile, T.F(8));
                Size gs = Ui.Measure(item.Glyph, T.Icons);
                Ui.TextAt(g, item.Glyph, T.Icons, Palette.Ink(item.Tone),
                    Pad + (GlyphBox - gs.Width) / 2, y + (GlyphBox - gs.Height) / 2);
            }
            int x = Pad + GlyphColumn;
            int w = TextWidth(rowButtons[r], inner);

            // The value takes what it needs at the right of the title line, up to half of it; the
            // title gets the rest less a 12 px gap and is cut with an ellipsis if it is longer.
            int valueW = 0;
            if (!string.IsNullOrEmpty(item.Value))
            {
                valueW = Math.Min(Ui.Measure(item.Value, T.BodyBold).Width, w / 2);
                Color vc = item.PlainValue || item.Tone == Tone.Neutral ? Palette.Text : Palette.Ink(item.Tone);
                Ui.TextFit(g, item.Value, T.BodyBold, vc, x + w - valueW, y, valueW);
            }
            Ui.TextFit(g, item.Title ?? "", T.BodyBold, Palette.Text, x, y, w - (valueW > 0 ? valueW + T.S(12) : 0));
            y += TitleLine;

            if (!string.IsNullOrEmpty(item.Text))
            {
                y += T.S(2);
                int th = Ui.WrappedHeight(item.Text, T.Body, w);
                Ui.Wrapped(g, item.Text, T.Body, Palette.Muted, new Rectangle(x, y, w, th));
                y += th;
            }
            if (item.Chips.Count > 0) Chips(g, item, x, y + T.S(8), w);
        }

        // Lays the chips out left to right, starting a new line when the next one would pass the
        // width, and returns the height they take. With g null it only measures, so RowHeight
        // and PaintRow share one layout. With width 300, chips 120, 100 and 90 wide and a 6 px
        // gap, the third starts a second line: 120 + 6 + 100 + 6 + 90 = 322 > 300.
        private int Chips(Graphics g, Item item, int x, int y, int width)
        {
            int cx = 0, line = 0;
            int padX = T.S(8);
            foreach (KeyValuePair<string, Tone> chip in item.Chips)
            {
                // A chip wider than the whole column is cut to it, with an ellipsis.
                int cw = Math.Min(width, Ui.Measure(chip.Key, T.Small).Width + padX * 2);
                if (cx > 0 && cx + cw > width)
                {
                    cx = 0;
                    line++;
                }
                if (g != null)
                {
                    int top = y + line * (ChipHeight + ChipGap);
                    Ui.Fill(g, Palette.Soft(chip.Value), new RectangleF(x + cx, top, cw, ChipHeight), ChipHeight / 2f);
                    Ui.TextFit(g, chip.Key, T.Small, Palette.Ink(chip.Value), x + cx + padX,
                        top + (ChipHeight - Ui.Measure("Ag", T.Small).Height) / 2, cw - padX * 2);
                }
                cx += cw + ChipGap;
            }
            return (line + 1) * ChipHeight + line * ChipGap;
        }
    }
}
