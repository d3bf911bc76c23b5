using System;
using System.Collections.Generic;

namespace LanmeLio.Kit
{
    // One row of an ItemsCard: a title with its text, and optionally a glyph, a value at the
    // right, chips under the text and one action button.
    internal sealed class Item
    {
        private readonly List<KeyValuePair<string, Tone>> chips = new List<KeyValuePair<string, Tone>>();

        public Item(Tone tone, string title, string text)
        {
            Tone = tone;
            Title = title;
            Text = text;
        }

        /// <summary>
        /// Colours the glyph tile and the value. Chips carry their own tone.
        /// </summary>
        public Tone Tone { get; private set; }
        public string Title { get; private set; }

        /// <summary>The wrapped line under the title; null draws none.</summary>
        public string Text { get; private set; }

        /// <summary>A Glyphs code point, drawn only when the theme has the icon font.</summary>
        public string Glyph { get; set; }

        /// <summary>Shown at the right of the title, in the tone's ink unless PlainValue.</summary>
        public string Value { get; set; }

        /// <summary>
        /// A value that needs no colour, such as a good or unscored part, is drawn in the text
        /// colour so the coloured ones stand out.
        /// </summary>
        public bool PlainValue { get; set; }

        public List<KeyValuePair<string, Tone>> Chips { get { return chips; } }

        public string ActionText { get; private set; }
        public string ActionGlyph { get; private set; }

        /// <summary>Null when the row has no button.</summary>
        public Action Action { get; private set; }

        public void Chip(string text, Tone tone)
        {
            chips.Add(new KeyValuePair<string, Tone>(text, tone));
        }

        /// <summary>
        /// Returns the item itself, so a caller can add it in the same expression:
        /// items.Add(export.WithAction(...)).
        /// </summary>
        public Item WithAction(string text, string glyph, Action action)
        {
            ActionText = text;
            ActionGlyph = glyph;
            Action = action;
            return this;
        }
    }
}
