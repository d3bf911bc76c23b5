using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace LanmeLio.Kit
{
    // A named line of values, one per label of the chart; NaN is a point with no value.
    internal sealed class ChartSeries
    {
        public ChartSeries(string name, Color color, List<double> values)
        {
            Name = name;
            Color = color;
            Values = values;
        }

        public string Name { get; private set; }
        public Color Color { get; private set; }
        public List<double> Values { get; private set; }
    }

    // A labelled horizontal reference line across the plot, such as a limit.
    internal sealed class ChartLine
    {
        public ChartLine(double value, string label, Color color)
        {
            Value = value;
            Label = label;
            Color = color;
        }

        public double Value { get; private set; }
        public string Label { get; private set; }
        public Color Color { get; private set; }
    }

    // Line chart over evenly spaced labels, with a value axis, dashed reference lines and a
    // legend of the series.
    internal sealed class ChartCard : CardBase
    {
        private List<ChartSeries> series = new List<ChartSeries>();
        private List<string> labels = new List<string>();
        private ChartLine[] lines;

        public ChartCard(Theme t, string title) : base(t)
        {
            Title = title;
        }

        public double YMin { get; set; }
        public double YMax { get; set; }

        /// <summary>A .NET number format for the axis labels, such as "0"; null reads as "0".</summary>
        public string YFormat { get; set; }

        public void SetData(List<ChartSeries> newSeries, List<string> newLabels)
        {
            series = newSeries ?? new List<ChartSeries>();
            labels = newLabels ?? new List<string>();
            Invalidate();
        }

        /// <summary>Null removes the reference lines.</summary>
        public void SetLines(ChartLine[] newLines)
        {
            lines = newLines;
            Invalidate();
        }

        // The plot's height when the card gets the height it measured; beside a taller card in
        // its row the plot grows into the extra room instead of leaving it empty.
        private int PlotHeight { get { return T.S(200); } }
        private int SmallLine { get { return Ui.Measure("Ag", T.Small).Height; } }

        // Everything above and below the plot, in the order PaintContent draws it: half a label
        // above the top gridline (its label is centred on it), then under the plot 6 px and the
        // x labels, 14 px and the legend.
        private int AroundPlot { get { return SmallLine / 2 + T.S(6) + SmallLine + T.S(14) + SmallLine; } }

        // Four steps give five gridlines: 0, 25, 50, 75 and 100 on a 0 to 100 axis.
        private const int Steps = 4;

        public override int MeasureHeight(int width)
        {
            return Pad + TitleHeight + AroundPlot + PlotHeight + Pad;
        }

        private string Y(double v)
        {
            return v.ToString(YFormat ?? "0", CultureInfo.InvariantCulture);
        }

        protected override void PaintContent(Graphics g)
        {
            Rectangle area = ContentRect;
            int small = SmallLine;
            double span = YMax - YMin;
            // A flat range would divide by zero below; 1 keeps every value on the bottom line.
            if (span <= 0) span = 1;

            // The axis column is as wide as the widest tick label plus 10 px.
            int axisW = 0;
            for (int i = 0; i <= Steps; i++) axisW = Math.Max(axisW, Ui.Measure(Y(YMin + span * i / Steps), T.Small).Width);
            axisW += T.S(10);

            // The reference lines' labels stand in a gutter right of the plot, level with their
            // line, where no series can run over them: "battery due" takes about 70 px + 8.
            int gutter = 0;
            if (lines != null)
                foreach (ChartLine line in lines) gutter = Math.Max(gutter, Ui.Measure(line.Label ?? "", T.Small).Width + T.S(8));

            // The top gridline's label is centred on it, so the plot starts half a label down.
            int plotLeft = area.Left + axisW;
            int plotTop = area.Top + small / 2;
            Rectangle plot = new Rectangle(plotLeft, plotTop, Math.Max(T.S(40), area.Right - gutter - plotLeft),
                Math.Max(PlotHeight, area.Height - AroundPlot));
            // Values are clamped to the axis, so an outlier sits on its edge instead of leaving
            // the card: with 0..100 and a 200 px plot, 60 lands 120 px above the bottom.
            Func<double, float> yAt = v => plot.Bottom - (float)((Math.Max(YMin, Math.Min(YMax, v)) - YMin) / span * plot.Height);

            using (Pen grid = new Pen(Palette.Track, 1))
                for (int i = 0; i <= Steps; i++)
                {
                    double v = YMin + span * i / Steps;
                    float gy = yAt(v);
                    g.DrawLine(grid, plot.Left, gy, plot.Right, gy);
                    string text = Y(v);
                    Size sz = Ui.Measure(text, T.Small);
                    Ui.TextAt(g, text, T.Small, Palette.Faint, plotLeft - T.S(10) - sz.Width, (int)(gy - sz.Height / 2f));
                }

            int count = Math.Max(labels.Count, series.Count == 0 ? 0 : series.Max(s => s.Values.Count));
            // The points are spread evenly with a 12 px inset at both ends, so the first and last
            // dots stay inside the plot. One point sits in the middle.
            float inset = T.F(12);
            Func<int, float> xAt = i => count <= 1
                ? plot.Left + plot.Width / 2f
                : plot.Left + inset + (plot.Width - 2 * inset) * i / (count - 1);

            if (lines != null)
                foreach (ChartLine line in lines)
                {
                    float ly = yAt(line.Value);
                    using (Pen dash = new Pen(line.Color, T.F(1.4)))
                    {
                        dash.DashStyle = DashStyle.Dash;
                        g.DrawLine(dash, plot.Left, ly, plot.Right, ly);
                    }
                    string text = line.Label ?? "";
                    Size sz = Ui.Measure(text, T.Small);
                    Ui.TextAt(g, text, T.Small, line.Color, plot.Right + T.S(8), (int)(ly - sz.Height / 2f));
                }

            // Labels are skipped when they would touch: with 24 labels 50 px apart and 46 px
            // wide ("Mar 25" plus a 12 px gap is 58), every second one is drawn.
            if (count > 0 && labels.Count > 0)
            {
                float spacing = count <= 1 ? plot.Width : (plot.Width - 2 * inset) / (count - 1);
                int widest = labels.Max(l => Ui.Measure(l ?? "", T.Small).Width) + T.S(12);
                int every = Math.Max(1, (int)Math.Ceiling(widest / Math.Max(1f, spacing)));
                for (int i = 0; i < labels.Count; i += every)
                {
                    string text = labels[i] ?? "";
                    Size sz = Ui.Measure(text, T.Small);
                    // Centred under its point, but kept inside the plot's ends.
                    int lx = (int)(xAt(i) - sz.Width / 2f);
                    lx = Math.Max(plot.Left, Math.Min(plot.Right - sz.Width, lx));
                    Ui.TextAt(g, text, T.Small, Palette.Muted, lx, plot.Bottom + T.S(6));
                }
            }

            foreach (ChartSeries s in series)
            {
                using (Pen pen = new Pen(s.Color, T.F(2.2)))
                {
                    pen.LineJoin = LineJoin.Round;
                    // A NaN ends the run of points: the line stops before it and starts again after
                    // it, so a missing reading is a gap rather than a guess.
                    List<PointF> run = new List<PointF>();
                    for (int i = 0; i <= s.Values.Count; i++)
                    {
                        bool point = i < s.Values.Count && !double.IsNaN(s.Values[i]);
                        if (point) run.Add(new PointF(xAt(i), yAt(s.Values[i])));
                        if (!point)
                        {
                            if (run.Count > 1) g.DrawLines(pen, run.ToArray());
                            run.Clear();
                        }
                    }
                }
                for (int i = 0; i < s.Values.Count; i++)
                    if (!double.IsNaN(s.Values[i]))
                    {
                        // A white ring under the dot keeps it readable where two lines cross.
                        Ui.Dot(g, Palette.Card, xAt(i), yAt(s.Values[i]), T.F(4.5));
                        Ui.Dot(g, s.Color, xAt(i), yAt(s.Values[i]), T.F(3.2));
                    }
            }

            int legendY = plot.Bottom + T.S(6) + small + T.S(14);
            int lx2 = plot.Left;
            foreach (ChartSeries s in series)
            {
                Ui.Fill(g, s.Color, new RectangleF(lx2, legendY + (small - T.F(4)) / 2f, T.F(16), T.F(4)), T.F(2));
                Ui.TextAt(g, s.Name ?? "", T.Small, Palette.Muted, lx2 + T.S(22), legendY);
                lx2 += T.S(22) + Ui.Measure(s.Name ?? "", T.Small).Width + T.S(20);
            }
        }
    }
}
