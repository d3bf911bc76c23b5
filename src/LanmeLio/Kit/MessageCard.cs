using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace LanmeLio.Kit
{
    /// <summary>
    /// The one card of a page that reports something instead of showing results: a status icon,
    /// a title, a text and a row of action buttons under the text.
    /// </summary>
    internal class MessageCard : CardBase
    {
        private readonly Tone tone;
        private readonly string heading, text;
        private readonly List<FlatButton> actions = new List<FlatButton>();

        public MessageCard(Theme t, Tone tone, string title, string text) : base(t)
        {
            this.tone = tone;
            heading = title ?? "";
            this.text = text ?? "";
        }

        public void AddAction(string label, ButtonKind kind, string glyph, Action action)
        {
            FlatButton b = new FlatButton(T, label, kind, glyph);
            b.Click += delegate { action(); };
            actions.Add(b);
            AddButton(b);
            LayoutChildren();
            Invalidate();
            // The row of buttons makes the card taller, so the window measures it again.
            AppWindow window = FindForm() as AppWindow;
            if (window != null) window.Relayout();
        }

        protected int IconSize { get { return T.S(40); } }
        private int TextLeft { get { return Pad + IconSize + T.S(16); } }

        // The 80 px floor keeps the wrap width positive on a very narrow card.
        private int TextWidth(int width) { return Math.Max(T.S(80), width - TextLeft - Pad); }

        private int ButtonsHeight
        {
            get
            {
                int h = 0;
                foreach (FlatButton b in actions) h = Math.Max(h, b.Height);
                return h;
            }
        }

        // The text column: title, a 6 px gap, the text, then 18 px and the buttons. LayoutChildren
        // and PaintContent walk the same steps.
        private int ColumnHeight(int width)
        {
            int w = TextWidth(width);
            int h = Ui.WrappedHeight(heading, T.Big, w) + T.S(6) + Ui.WrappedHeight(text, T.Body, w);
            if (actions.Count > 0) h += T.S(18) + ButtonsHeight;
            return h;
        }

        public override int MeasureHeight(int width)
        {
            return Pad + Math.Max(IconSize, ColumnHeight(width)) + Pad;
        }

        protected override void LayoutChildren()
        {
            if (actions == null || actions.Count == 0) return;
            int w = TextWidth(Width);
            int y = Pad + Ui.WrappedHeight(heading, T.Big, w) + T.S(6) + Ui.WrappedHeight(text, T.Body, w) + T.S(18);
            int x = TextLeft;
            foreach (FlatButton b in actions)
            {
                b.Location = new Point(x, y);
                x += b.Width + T.S(8);
            }
        }

        /// <summary>The tone's status icon; a busy card turns a spinner here instead.</summary>
        protected virtual void PaintIcon(Graphics g, RectangleF box)
        {
            Ui.StatusIcon(g, tone, box);
        }

        protected override void PaintContent(Graphics g)
        {
            PaintIcon(g, new RectangleF(Pad, Pad, IconSize, IconSize));
            int w = TextWidth(Width);
            int y = Pad;
            int hh = Ui.WrappedHeight(heading, T.Big, w);
            Ui.Wrapped(g, heading, T.Big, Palette.Text, new Rectangle(TextLeft, y, w, hh));
            y += hh + T.S(6);
            Ui.Wrapped(g, text, T.Body, Palette.Muted, new Rectangle(TextLeft, y, w, Ui.WrappedHeight(text, T.Body, w)));
        }
    }
}
