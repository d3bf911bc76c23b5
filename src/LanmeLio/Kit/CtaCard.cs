using System;
using System.Drawing;

namespace LanmeLio.Kit
{
    // A call to action: a title and a short text beside an accent stripe, with a primary button
    // and an optional secondary one under them.
    internal sealed class CtaCard : CardBase
    {
        private readonly FlatButton primary;
        private readonly FlatButton secondary;
        private string title, text;

        // Span 6, so two of them share a row.
        public CtaCard(Theme t) : base(t)
        {
            Span = 6;
            Accent = Palette.Teal;
            primary = new FlatButton(t, "Open", ButtonKind.Primary, null);
            primary.Click += delegate { if (PrimaryAction != null) PrimaryAction(); };
            AddButton(primary);
            secondary = new FlatButton(t, "Open", ButtonKind.Secondary, null);
            secondary.Click += delegate { if (SecondaryAction != null) SecondaryAction(); };
            secondary.Visible = false;
            AddButton(secondary);
        }

        /// <summary>The colour of the stripe at the left.</summary>
        public Color Accent { get; set; }

        public Action PrimaryAction { get; set; }
        public Action SecondaryAction { get; set; }

        /// <summary>A null secondary hides the second button.</summary>
        public void Set(string newTitle, string newText, string primaryText, string secondaryText)
        {
            title = newTitle;
            text = newText;
            primary.Text = primaryText;
            secondary.Visible = secondaryText != null;
            if (secondaryText != null) secondary.Text = secondaryText;
            LayoutChildren();
            Invalidate();
        }

        // The text column starts right of the 4 px stripe and a 16 px gap.
        private int TextLeft { get { return Pad + T.S(4) + T.S(16); } }
        private int TextWidth(int width) { return Math.Max(T.S(80), width - TextLeft - Pad); }

        // The card draws its own title rather than the base's, so it can stand beside the
        // stripe; Title stays empty and TitleHeight 0.
        private int HeadHeight(int width) { return Ui.WrappedHeight(title ?? "A", T.CardTitle, TextWidth(width)); }
        private int BodyHeight(int width) { return Ui.WrappedHeight(text ?? "A", T.Body, TextWidth(width)); }

        public override int MeasureHeight(int width)
        {
            // The steps of PaintContent and LayoutChildren: title, 6, text, 16, buttons.
            return Pad + HeadHeight(width) + T.S(6) + BodyHeight(width) + T.S(16) + primary.Height + Pad;
        }

        protected override void LayoutChildren()
        {
            // Called from the base constructor, before the buttons exist.
            if (primary == null || secondary == null) return;
            primary.SetTheme(T);
            secondary.SetTheme(T);
            // The buttons sit at the bottom, so when a row makes this card taller than it
            // measured, they line up with the other card's buttons rather than with the text.
            int y = Height - Pad - primary.Height;
            primary.Location = new Point(TextLeft, y);
            secondary.Location = new Point(TextLeft + primary.Width + T.S(10), y);
        }

        protected override void PaintContent(Graphics g)
        {
            int w = TextWidth(Width);
            // The stripe runs the height of the content, from the top padding to the bottom one.
            Ui.Fill(g, Accent, new RectangleF(Pad, Pad, T.F(4), Height - Pad * 2), T.F(2));
            int y = Pad;
            int hh = HeadHeight(Width);
            Ui.Wrapped(g, title ?? "", T.CardTitle, Palette.Text, new Rectangle(TextLeft, y, w, hh));
            y += hh + T.S(6);
            Ui.Wrapped(g, text ?? "", T.Body, Palette.Muted, new Rectangle(TextLeft, y, w, BodyHeight(Width)));
        }
    }
}
