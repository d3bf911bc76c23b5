using System;
using System.Drawing;

namespace LanmeLio.Kit
{
    // A line of news across the page, in a tone's soft colour with its status icon, and one
    // button at the right. Empty (HasContent false) when Set is given no text.
    internal sealed class NoticeCard : CardBase
    {
        private readonly FlatButton button;
        private Tone tone;
        private string text;
        private Action action;

        // Kept apart from button.Visible, which reads false while the card itself is not on
        // the page yet, when MeasureHeight runs.
        private bool hasButton;

        public NoticeCard(Theme t) : base(t)
        {
            button = new FlatButton(t, "Open", ButtonKind.Secondary, null);
            button.Compact = true;
            button.Click += delegate { if (action != null) action(); };
            button.Visible = false;
            AddButton(button);
        }

        /// <summary>False after Set with a null text: the caller leaves the card off the page.</summary>
        public bool HasContent { get { return text != null; } }

        /// <summary>A null actionText hides the button.</summary>
        public void Set(Tone newTone, string newText, string actionText, Action newAction)
        {
            tone = newTone;
            text = newText;
            action = newAction;
            hasButton = actionText != null;
            button.Visible = hasButton;
            if (actionText != null) button.Text = actionText;
            LayoutChildren();
            Invalidate();
        }

        // A notice is one line in most cases, so it uses a 14 px inset above and below instead
        // of the card's 20, and keeps the card's side padding so its text lines up with the
        // cards below.
        private int Inset { get { return T.S(14); } }
        private int IconSize { get { return T.S(22); } }
        private int TextLeft { get { return Pad + IconSize + T.S(12); } }

        // The text column ends 16 px before the button. With a 1180 px card, Pad 20 and a 110 px
        // button: 1180 - 20 - 110 - 16 - 54 = 980.
        private int TextWidth(int width)
        {
            int right = hasButton ? button.Width + T.S(16) : 0;
            return Math.Max(T.S(80), width - Pad - right - TextLeft);
        }

        private int ContentHeight(int width)
        {
            int h = Math.Max(IconSize, Ui.WrappedHeight(text ?? "A", T.Body, TextWidth(width)));
            return hasButton ? Math.Max(h, button.Height) : h;
        }

        public override int MeasureHeight(int width)
        {
            return Inset + ContentHeight(width) + Inset;
        }

        protected override void LayoutChildren()
        {
            // Called from the base constructor, before the button exists.
            if (button == null) return;
            button.SetTheme(T);
            button.Compact = true;
            // Right-aligned and centred on the card's height, like the icon and the text.
            button.Location = new Point(Width - Pad - button.Width, (Height - button.Height) / 2);
        }

        protected override void PaintContent(Graphics g)
        {
            // The soft tone covers the white card, with the card's own 12 px corners, and the
            // border is redrawn in the tone's line colour over it.
            RectangleF box = new RectangleF(0.5f, 0.5f, Width - 1, Height - 1);
            Ui.Fill(g, Palette.Soft(tone), box, T.F(12));
            Ui.Stroke(g, Palette.Line(tone), 1, box, T.F(12));

            // Icon and text are centred on the card's height, which MeasureHeight made to fit the
            // taller of the text, the icon and the button.
            Ui.StatusIcon(g, tone, new RectangleF(Pad, (Height - IconSize) / 2f, IconSize, IconSize));
            int w = TextWidth(Width);
            int th = Ui.WrappedHeight(text ?? "", T.Body, w);
            Ui.Wrapped(g, text ?? "", T.Body, Palette.Text, new Rectangle(TextLeft, (Height - th) / 2, w, th));
        }
    }
}
