/*
 * Helps decide between repairing a PC and buying a comparable one, and holds the input controls
 * the repair card uses. Money reads typed prices in many local formats and writes amounts back
 * with the same symbol. Calculator.Compare parses the quote, the new price and both year counts,
 * divides each price by its years and picks advice from the ratio. It then adds notes drawn from
 * an Assessment. CheckLine and InputBox are owner-drawn inputs; InputBox draws its frame on the
 * owning card, which must call Place before Paint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.Lifespan {
  /// <summary>Reads a price with its currency symbol and returns the amount and the symbol.</summary>
  internal sealed class Money {
    public double Value { get; private set; }
    public string Symbol { get; private set; }
    public bool SymbolFirst { get; private set; }

    /// <summary>
    /// Returns null when there are no digits, when the text has a leading minus, when the text
    /// between the first and last digit holds anything but digits, '.', ',', spaces or apostrophes,
    /// or when the value falls outside 0 to 1e12.
    /// </summary>
    public static Money Parse(string text) {
      string t = (text ?? "").Trim();
      int first = t.IndexOfAny("0123456789".ToCharArray());
      if (first < 0) return null;
      int last = t.LastIndexOfAny("0123456789".ToCharArray());
      string before = t.Substring(0, first).Trim();
      // Trailing dots, commas and dashes are stripped so endings such as "120,-" leave no stray
      // symbol.
      string after = t.Substring(last + 1).Trim(new[] { ' ', '.', ',', '-', '–' });
      if (before.EndsWith("-", StringComparison.Ordinal) || before.EndsWith("−", StringComparison.Ordinal)) return null;

      // Read the number itself: digits, '.', ',' and spaces (thousands separators).
      string body = t.Substring(first, last - first + 1);
      StringBuilder digits = new StringBuilder();
      foreach (char c in body) {
        if (char.IsDigit(c) || c == '.' || c == ',') digits.Append(c);
        else if (char.IsWhiteSpace(c) || c == '\'' || c == '’') continue;
        else return null; // '–', '+' and other signs are not plain numbers
      }
      string s = digits.ToString();

      // Decide which separator is the decimal point: the last one, and only if it has
      // one or two digits after it. "1,299" is one thousand two hundred and ninety-nine;
      // "12,50" is twelve euros fifty; "15.000,00" is fifteen thousand.
      int lastDot = s.LastIndexOf('.'), lastComma = s.LastIndexOf(',');
      char decimalSep = '\0';
      if (lastDot >= 0 && lastComma >= 0) decimalSep = lastDot > lastComma ? '.' : ',';
      else {
        char lone = lastDot >= 0 ? '.' : (lastComma >= 0 ? ',' : '\0');
        // A lone separator that appears once and is not followed by exactly three digits counts as
        // a decimal point. A repeated separator, as in "1.299.000", is always treated as grouping.
        if (lone != 0 && s.IndexOf(lone) == s.LastIndexOf(lone) && s.Length - s.IndexOf(lone) - 1 != 3) decimalSep = lone;
      }
      StringBuilder normalised = new StringBuilder();
      foreach (char c in s) {
        if (char.IsDigit(c)) normalised.Append(c);
        else if (c == decimalSep) normalised.Append('.');
      }

      double value;
      // Only digits and a single '.' reach this parse, so AllowDecimalPoint with the invariant
      // culture is enough.
      if (!double.TryParse(normalised.ToString(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value) || value < 0 || value > 1e12) return null;
      Money m = new Money();
      m.Value = value;
      m.SymbolFirst = before.Length > 0;
      // A symbol before the number wins over one after it. "€ 1.299,00" gives 1299 with "€" first,
      // while "120 EUR" gives 120 with "EUR" after.
      m.Symbol = before.Length > 0 ? before : after;
      if (m.Symbol.Length > 6) m.Symbol = ""; // a word, not a currency
      return m;
    }

    public string Format(double v) {
      // Amounts of 100 and over get grouping and no decimals, smaller ones up to one or two
      // decimals: 1500 / 6 shows as "250", 9.125 as "9.13".
      string n = v.ToString(v >= 100 ? "#,##0" : (v >= 10 ? "0.#" : "0.##"), CultureInfo.InvariantCulture);
      if (string.IsNullOrEmpty(Symbol)) return n;
      if (!SymbolFirst) return n + " " + Symbol;
      // A letter symbol needs a gap ("US$ 120"), a punctuation mark does not ("€120").
      return (char.IsLetter(Symbol[Symbol.Length - 1]) ? Symbol + " " : Symbol) + n;
    }
  }

  internal sealed class RepairResult {
    public RepairResult() { Notes = new List<string>(); }
    public RepairAdvice Advice { get; set; }
    public string Headline { get; set; }
    public string Text { get; set; }
    public double? RepairPerYear { get; set; }
    public double? NewPerYear { get; set; }
    public string RepairText { get; set; }
    public string NewText { get; set; }
    public double RepairYears { get; set; }
    public double NewYears { get; set; }
    public List<string> Notes { get; private set; }
  }

  /// <summary>
  /// Compares a repair with buying a similar one, in money per year of use. The year
  /// counts are inputs: the app cannot know how long a particular repair will last.
  /// </summary>
  internal static class Calculator {
    public static double? DefaultRepairYears(Assessment a) {
      // Null when there is no assessment or it has no LifeMid; otherwise never below half a year.
      return a != null && a.LifeMid != null ? Math.Max(0.5, LifeModel.Half(a.LifeMid.Value)) : (double?)null;
    }

    public static double DefaultNewYears(bool laptop) { return laptop ? 6.0 : 7.5; }

    public static double? ParseYears(string text) {
      double v;
      // Commas become dots so "2,5" reads as 2.5. Values outside 0.1 to 20 return null, which also
      // keeps the later division by years away from zero.
      if (!double.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.AllowDecimalPoint, Inv, out v)) return null;
      return v >= 0.1 && v <= 20 ? v : (double?)null;
    }

    /// <summary>Compares a repair and a similar new device. Pure: unit-testable.</summary>
    public static RepairResult Compare(string quoteText, string priceText, string repairYearsText, string newYearsText,
        bool coversAll, Assessment a, bool laptop) {
      // Returns early with NeedInput if any field fails to parse or the new price is 0. Otherwise
      // it fills both yearly costs, chooses one advice and collects notes.
      RepairResult r = new RepairResult();
      string kind = laptop ? "laptop" : "PC";
      Money quote = Money.Parse(quoteText), price = Money.Parse(priceText);
      double? repairYears = ParseYears(repairYearsText), newYears = ParseYears(newYearsText);

      if (quote == null || price == null || price.Value <= 0 || repairYears == null || newYears == null) {
        // Both money fields holding text means the user typed something unreadable, not that they
        // haven't started, so the message changes.
        bool typed = !string.IsNullOrWhiteSpace(quoteText) && !string.IsNullOrWhiteSpace(priceText);
        r.Advice = RepairAdvice.NeedInput;
        r.Headline = typed ? "One of the fields can't be read" : "Type the repair quote and the price of a comparable new " + kind;
        r.Text = typed
          ? "Use plain numbers such as 120 or 1,299.00, and years between 0.1 and 20."
          : "Any currency works, as long as both amounts use the same one. The years for a new one are the middle of the "
            + LifeModel.ServiceText(laptop) + " this app assumes.";
        return r;
      }
      r.RepairYears = repairYears.Value;
      r.NewYears = newYears.Value;
      r.RepairPerYear = quote.Value / r.RepairYears;
      r.NewPerYear = price.Value / r.NewYears;
      // Both per-year figures use one symbol, the quote's if it has one, so they always read in
      // the same currency style.
      Money show = quote.Symbol.Length > 0 ? quote : price;
      r.RepairText = show.Format(r.RepairPerYear.Value) + " per year";
      r.NewText = show.Format(r.NewPerYear.Value) + " per year";

      // Example: a quote of 300 over 3 years is 100 a year and a price of 900 over 6 years is 150,
      // giving a ratio of 0.67. That is Repair at "67%", and the quote is only a third of the
      // price.
      double perYear = r.RepairPerYear.Value / r.NewPerYear.Value; // repair relative to new
      double priceShare = quote.Value / price.Value;
      if (quote.Symbol.Length > 0 && price.Symbol.Length > 0 && !string.Equals(quote.Symbol, price.Symbol, StringComparison.OrdinalIgnoreCase))
        r.Notes.Add("The two amounts seem to use different currencies. Convert one of them first, or the comparison is wrong.");

      // A quote at or above the full new price means replace, whatever the years say.
      if (priceShare >= 1) {
        r.Advice = RepairAdvice.Replace;
        r.Headline = "Replace: the repair costs as much as a new " + kind;
        r.Text = "Only repair if this exact " + kind + " has something a new one can't give you.";
      } else if (perYear <= 0.8) {
        r.Advice = RepairAdvice.Repair;
        r.Headline = "Repair: it costs less per year of use";
        r.Text = "The repair comes to " + Percent(perYear) + " of the yearly cost of a new " + kind + ".";
        if (priceShare > 0.5) r.Notes.Add("The quote is more than half the price of a new one. Ask for a warranty on the repair before you agree.");
      } else if (perYear < 1.25) {
        r.Advice = RepairAdvice.Even;
        r.Headline = "About even per year of use";
        r.Text = "Let other things decide: a new " + kind + " brings a warranty, a fresh battery and more speed. A repair saves money now, time and waste.";
      } else {
        r.Advice = RepairAdvice.Replace;
        r.Headline = "Replace: the repair costs more per year of use";
        r.Text = "The repair comes to "
          + (perYear >= 10 ? "over 10" : perYear.ToString("0.#", CultureInfo.InvariantCulture))
          + " times the yearly cost of a new " + kind
          + ", because only about " + r.RepairYears.ToString("0.#", CultureInfo.InvariantCulture)
          + (r.RepairYears == 1 ? " year is" : " years are") + " expected after it.";
      }

      if (a != null) {
        List<PartResult> more = a.PaidFixes;
        if (more.Count > 0 && !coversAll) r.Notes.Add("This check also flagged: " + string.Join(", ", more.Select(p => LifeModel.Lower(p)).ToArray())
          + ". If the quote doesn't include it, add its cost to the quote.");
        PartResult windows = a.Part(PartId.Windows);
        // This note is skipped when the advice is already Replace, since it only argues against
        // repairing.
        if (windows != null && windows.Known && !windows.Replaceable && windows.Score < 45 && r.Advice != RepairAdvice.Replace)
          r.Notes.Add("This " + kind + " can't get a Windows version with long support, so the repair buys time, not years. See \"Windows support\" above.");
        if (a.Verdict == Verdict.NotEnoughData) r.Notes.Add("The app has no age estimate for this " + kind + ", so the years you typed decide the result.");
      }
      return r;
    }

    /// <summary>
    /// Rounds to whole percent but never shows less than 1%, so a very cheap or zero quote doesn't
    /// read as "0%".
    /// </summary>
    private static string Percent(double ratio) { return Math.Max(1, Math.Round(ratio * 100)).ToString("0", CultureInfo.InvariantCulture) + "%"; }

    /// <summary>Situations in which no comparison helps - the advice has to say so.</summary>
    public static string[] WhenItDoesNotApply(bool laptop) {
      // Five situations; only the first depends on whether the device is a laptop.
      return new[] {
        laptop ? "A swollen battery: don't compare costs. Stop using the laptop and have the battery removed." : "A burning smell, sparks or a tripped breaker: stop using the PC first.",
        "It is still under warranty, or the law where you live gives you a free repair: use that first.",
        "Liquid damage or a faulty main board: such faults often come back, so count fewer years or ask for a long repair warranty.",
        "You need your files from a failed drive: data recovery is a separate cost and decision.",
        "The new one isn't comparable: a much faster model costs more because it gives more, not because repairing is better.",
      };
    }
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
  }

  /// <summary>Plain checkbox with a text after it.</summary>
  internal sealed class CheckLine : Control {
    Theme theme;
    bool isChecked;
    public event Action CheckedChanged;

    public CheckLine(Theme t, string text) {
      SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.StandardClick | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
      // With standard double-click off, a quick second click is handled as another click, so it
      // toggles again instead of being swallowed.
      SetStyle(ControlStyles.StandardDoubleClick, false);
      theme = t; Text = text; AccessibleRole = AccessibleRole.CheckButton; AccessibleName = text;
      BackColor = Palette.Card; Cursor = Cursors.Hand; TabStop = true;
    }

    /// <summary>
    /// Setting Checked from code only repaints; CheckedChanged is raised only by a click or the
    /// Space key.
    /// </summary>
    public bool Checked { get { return isChecked; } set { isChecked = value; Invalidate(); } }
    public void SetTheme(Theme t) { theme = t; Invalidate(); }

    int BoxSize { get { return theme.S(18); } }
    public int HeightFor(int width) {
      // The row is as tall as the box plus a margin, or the wrapped text, whichever is taller. The
      // text width leaves room for the box and its gap and never drops below 20.
      return Math.Max(BoxSize + theme.S(4), Ui.WrappedHeight(Text, theme.Body, Math.Max(20, width - BoxSize - theme.S(10))) + theme.S(4));
    }

    /// <summary>
    /// Taking focus first makes the focus ring appear on the click that toggles the box.
    /// </summary>
    protected override void OnClick(EventArgs e) { Focus(); Checked = !Checked; if (CheckedChanged != null) CheckedChanged(); base.OnClick(e); }
    protected override void OnKeyDown(KeyEventArgs e) { if (e.KeyCode == Keys.Space) { e.Handled = true; OnClick(EventArgs.Empty); } base.OnKeyDown(e); }
    protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
    protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }

    protected override void OnPaint(PaintEventArgs e) {
      Graphics g = e.Graphics;
      g.Clear(BackColor);
      Ui.Smooth(g);
      RectangleF box = new RectangleF(1, theme.F(1), BoxSize - 2, BoxSize - 2);
      if (isChecked) {
        Ui.Fill(g, Palette.Green, box, theme.F(4));
        // The tick is three points given as fractions of the box, so it scales with BoxSize.
        using (Pen p = new Pen(Color.White, theme.F(2))) g.DrawLines(p, new[] { new PointF(box.X + box.Width * 0.24f, box.Y + box.Height * 0.52f), new PointF(box.X + box.Width * 0.43f, box.Y + box.Height * 0.72f), new PointF(box.X + box.Width * 0.77f, box.Y + box.Height * 0.30f) });
      } else {
        Ui.Fill(g, Color.White, box, theme.F(4));
      }
      // Focus takes precedence over checked state for the border colour and also makes the border
      // thicker.
      Ui.Stroke(g, Focused ? Palette.Indigo : (isChecked ? Palette.GreenDark : Palette.Faint), Focused ? theme.F(1.6) : 1f, box, theme.F(4));
      int x = BoxSize + theme.S(10);
      Ui.Wrapped(g, Text, theme.Body, Palette.Text, new Rectangle(x, 0, Math.Max(10, Width - x), Height));
    }
  }

  /// <summary>
  /// Boxed text field drawn by the form, so every card's input has the same frame and
  /// focus ring. The native control only paints its text.
  /// </summary>
  internal sealed class InputBox {
    const int EM_SETCUEBANNER = 0x1501;
    Rectangle frame; // the drawn frame; the native control that holds the text sits inside it

    [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
    static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

    public InputBox(CardBase owner, string label, string cue, int max) {
      Label = label;
      Box = new TextBox();
      Box.BorderStyle = BorderStyle.None; Box.BackColor = Color.White; Box.ForeColor = Palette.Text;
      Box.MaxLength = max; Box.AccessibleName = label;
      // The cue banner needs a window handle, so it is sent when the handle is created and again
      // if it is recreated. A wParam of 1 keeps the cue visible while the box has focus.
      Box.HandleCreated += (s, e) => SendMessage(Box.Handle, EM_SETCUEBANNER, (IntPtr)1, cue);
      // The frame and focus ring belong to the owner's painting, so focus changes repaint the
      // owner.
      Box.GotFocus += (s, e) => owner.Invalidate();
      Box.LostFocus += (s, e) => owner.Invalidate();
      owner.Controls.Add(Box);
    }

    public string Label { get; private set; }
    public TextBox Box { get; private set; }
    public static int BoxHeight(Theme t) { return Ui.Measure("Ag", t.Body).Height + t.S(18); }
    /// <summary>Height of the label line alone, so it can be centred with its own font.</summary>
    public static int LabelHeight(Theme t) { return Ui.Measure("A", t.Label).Height; }
    /// <summary>Label, a small gap, then the box: the unit a card reserves for one field.</summary>
    public static int Height(Theme t) { return LabelHeight(t) + t.S(6) + BoxHeight(t); }

    public void Place(Theme t, int x, int y, int width) {
      if (!ReferenceEquals(Box.Font, t.Body)) Box.Font = t.Body;
      // The frame starts below the label and its gap, matching the offsets Height adds up.
      frame = new Rectangle(x, y + LabelHeight(t) + t.S(6), width, BoxHeight(t));
      int nh = Box.PreferredHeight;
      // The borderless TextBox is centred vertically in the frame and inset 12 on each side, with
      // a minimum width of 30.
      Box.SetBounds(frame.Left + t.S(12), frame.Top + (frame.Height - nh) / 2, Math.Max(t.S(30), frame.Width - t.S(24)), nh);
    }

    public void Paint(Graphics g, Theme t) {
      Ui.TextFit(g, Label, t.Label, Palette.Muted, frame.Left, frame.Top - LabelHeight(t) - t.S(6), frame.Width);
      // Inset by half a pixel so a 1-pixel stroke lands on whole pixels.
      RectangleF box = new RectangleF(frame.X + 0.5f, frame.Y + 0.5f, frame.Width - 1, frame.Height - 1);
      Ui.Fill(g, Color.White, box, t.F(8));
      Ui.Stroke(g, Box.Focused ? Palette.Indigo : Palette.Border, Box.Focused ? Math.Max(1.5f, t.F(1.6)) : 1f, box, t.F(8));
    }
  }
}
