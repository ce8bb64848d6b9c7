// Stands in for the ASP.NET chart control (System.Web.UI.DataVisualization.Charting.Chart, assembly
// System.Web.DataVisualization), which Mono lacks. It keeps what is set; SaveImage draws a plain PNG
// with System.Drawing: white background, titles at the top, each series' points by chart type.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using Unit = System.Web.UI.WebControls.Unit;

namespace System.Web.UI.DataVisualization.Charting
{
    public class Chart
    {
        static readonly Color[] Palette =
        {
            Color.SteelBlue, Color.IndianRed, Color.OliveDrab, Color.DarkOrange, Color.MediumPurple,
            Color.Teal, Color.Goldenrod, Color.SlateGray, Color.HotPink, Color.SaddleBrown
        };

        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();
        public SeriesCollection Series { get; } = new SeriesCollection();
        public TitleCollection Titles { get; } = new TitleCollection();
        public LegendCollection Legends { get; } = new LegendCollection();
        public BorderSkin BorderSkin { get; } = new BorderSkin();
        public ChartDashStyle BorderlineDashStyle { get; set; }
        public Color BorderlineColor { get; set; }
        public int BorderlineWidth { get; set; } = 1;
        public Color BackColor { get; set; } = Color.White;
        public Unit Width { get; set; } = Unit.Pixel(300);
        public Unit Height { get; set; } = Unit.Pixel(300);

        /// <summary>Writes a Width x Height PNG to the file, overwriting it.</summary>
        public void SaveImage(string imageFileName, ChartImageFormat format)
        {
            int w = Math.Max(1, (int)Width.Value), h = Math.Max(1, (int)Height.Value);
            using (var bmp = new Bitmap(w, h))
            using (var g = Graphics.FromImage(bmp))
            using (var defaultFont = new Font(FontFamily.GenericSansSerif, 10f))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The background is always white here and BackColor is ignored; the borderline
                // settings, BorderSkin and Legends are never drawn, whereas the library paints
                // BackColor and draws any legends, borders and skins that are set.
                g.Clear(Color.White);
                float top = 2;
                var centred = new StringFormat { Alignment = StringAlignment.Center };
                foreach (Title t in Titles.Items)
                {
                    Font font = t.Font ?? defaultFont;
                    using (var brush = new SolidBrush(t.ForeColor.IsEmpty ? Color.Black : t.ForeColor))
                    {
                        g.DrawString(t.Text, font, brush, new RectangleF(0, top, w, h - top), centred);
                    }
                    top += g.MeasureString(t.Text, font, w).Height + 2;
                }
                float m = Math.Min(w, h) / 20f + 2;
                RectangleF plot = RectangleF.FromLTRB(m, top + m, w - m, h - m);
                if (plot.Width > 1 && plot.Height > 1)
                {
                    // No axis titles, axis labels, grids or tick marks are drawn, the secondary Y
                    // axis and 3D style are not applied, and chart areas do not get their own
                    // background colour; the library draws and applies all of these.
                    DrawCartesian(g, plot);
                    DrawPies(g, plot);
                }
                // The format argument is never read and the file is always PNG, whereas the
                // library writes the image in the format it is given.
                bmp.Save(imageFileName, ImageFormat.Png);
            }
        }

        static bool IsPie(SeriesChartType t) => t == SeriesChartType.Pie || t == SeriesChartType.Doughnut;
        static bool IsColumn(SeriesChartType t) => t == SeriesChartType.Column || t == SeriesChartType.StackedColumn || t == SeriesChartType.StackedColumn100;
        static bool IsBar(SeriesChartType t) => t == SeriesChartType.Bar || t == SeriesChartType.StackedBar || t == SeriesChartType.StackedBar100;
        static bool IsLine(SeriesChartType t) => t == SeriesChartType.Line || t == SeriesChartType.Spline || t == SeriesChartType.StepLine;

        // The series' border colour where set, else a palette colour by series index.
        Color SeriesColor(Series s) => s.BorderColor.IsEmpty ? Palette[Series.Items.IndexOf(s) % Palette.Length] : s.BorderColor;

        // Columns, bars, lines and points share one value scale (the first area's Y minimum and
        // maximum where set) and one slot per category index (bars count up from the bottom);
        // stacked types are drawn side by side.
        void DrawCartesian(Graphics g, RectangleF plot)
        {
            List<Series> all = Series.Items.Where(s => !IsPie(s.ChartType)).ToList();
            int n = all.Count == 0 ? 0 : all.Max(s => s.Points.Items.Count);
            if (n == 0) return;
            double min = 0, max = 0;
            foreach (DataPoint p in all.SelectMany(s => s.Points.Items).Where(p => p.Y.HasValue))
            {
                min = Math.Min(min, p.Y.Value);
                max = Math.Max(max, p.Y.Value);
            }
            ChartArea area = ChartAreas.Items.FirstOrDefault();
            if (area != null && !double.IsNaN(area.AxisY.Minimum)) min = area.AxisY.Minimum;
            if (area != null && !double.IsNaN(area.AxisY.Maximum)) max = area.AxisY.Maximum;
            if (max <= min) max = min + 1;
            double baseValue = Math.Max(min, Math.Min(max, 0));
            Func<double, float> vy = v => (float)(plot.Bottom - (v - min) / (max - min) * plot.Height);
            Func<double, float> vx = v => (float)(plot.Left + (v - min) / (max - min) * plot.Width);
            float slotX = plot.Width / n, slotY = plot.Height / n;

            g.DrawLines(Pens.Gray, new[] { new PointF(plot.Left, plot.Top), new PointF(plot.Left, plot.Bottom), new PointF(plot.Right, plot.Bottom) });
            g.SetClip(plot);
            List<Series> columns = all.Where(s => IsColumn(s.ChartType)).ToList(), bars = all.Where(s => IsBar(s.ChartType)).ToList();
            foreach (Series s in all)
            {
                Color color = SeriesColor(s);
                List<DataPoint> pts = s.Points.Items;
                using (var brush = new SolidBrush(color))
                using (var pen = new Pen(color, Math.Max(1, s.BorderWidth)) { DashStyle = ToDashStyle(s.BorderDashStyle) })
                {
                    if (IsColumn(s.ChartType) || IsBar(s.ChartType))
                    {
                        bool column = IsColumn(s.ChartType);
                        List<Series> group = column ? columns : bars;
                        float slot = column ? slotX : slotY, thick = slot * 0.8f / group.Count, offset = slot * 0.1f + group.IndexOf(s) * thick;
                        for (int i = 0; i < pts.Count; i++)
                        {
                            if (!pts[i].Y.HasValue) continue;
                            if (column)
                            {
                                float a = vy(pts[i].Y.Value), b = vy(baseValue);
                                g.FillRectangle(brush, plot.Left + i * slot + offset, Math.Min(a, b), thick, Math.Abs(a - b));
                            }
                            else
                            {
                                float a = vx(pts[i].Y.Value), b = vx(baseValue);
                                g.FillRectangle(brush, Math.Min(a, b), plot.Bottom - (i + 1) * slot + offset, Math.Abs(a - b), thick);
                            }
                        }
                    }
                    else
                    {
                        // Area, range, stock, radar, polar and the other types not matched above
                        // fall here and are drawn only as dots, unlike the library, which fills
                        // areas, draws ranges and stock bars and lays radar and polar charts on a
                        // circle.
                        float size = Math.Max(3, s.MarkerSize);
                        bool line = IsLine(s.ChartType);
                        var run = new List<PointF>();
                        for (int i = 0; i <= pts.Count; i++)
                        {
                            if (i < pts.Count && pts[i].Y.HasValue)
                            {
                                var pt = new PointF(plot.Left + (i + 0.5f) * slotX, vy(pts[i].Y.Value));
                                run.Add(pt);
                                if (!line || s.MarkerStyle != MarkerStyle.None) g.FillEllipse(brush, pt.X - size / 2, pt.Y - size / 2, size, size);
                            }
                            else
                            {
                                // An empty point ends the line; each unbroken run is one polyline.
                                if (line && run.Count > 1) g.DrawLines(pen, run.ToArray());
                                run.Clear();
                            }
                        }
                    }
                }
            }
            g.ResetClip();
        }

        // Each pie or doughnut series fills the largest centred square of the plot, narrowed by its
        // area's inner plot position (so several series nest as rings). Slices take palette colours
        // by point index, start at the PieStartAngle custom property, and are outlined in the series'
        // border colour where set; a doughnut leaves a white hole of (100 - DoughnutRadius) percent.
        void DrawPies(Graphics g, RectangleF plot)
        {
            float side = Math.Min(plot.Width, plot.Height);
            var square = new RectangleF(plot.Left + (plot.Width - side) / 2, plot.Top + (plot.Height - side) / 2, side, side);
            foreach (Series s in Series.Items.Where(s => IsPie(s.ChartType)))
            {
                double total = s.Points.Items.Where(p => p.Y.HasValue).Sum(p => Math.Abs(p.Y.Value));
                if (total <= 0) continue;
                RectangleF r = square;
                ChartArea area = ChartAreas.Items.FirstOrDefault(a => a.Name == s.ChartArea) ?? ChartAreas.Items.FirstOrDefault();
                ElementPosition inner = area?.InnerPlotPosition;
                if (inner != null)
                {
                    r = new RectangleF(square.Left + inner.X / 100 * side, square.Top + inner.Y / 100 * side, inner.Width / 100 * side, inner.Height / 100 * side);
                }
                if (r.Width < 1 || r.Height < 1) continue;
                float angle = float.TryParse(s["PieStartAngle"], NumberStyles.Float, CultureInfo.InvariantCulture, out float a0) ? a0 : 0;
                using (var outline = new Pen(s.BorderColor.IsEmpty ? Color.White : s.BorderColor, Math.Max(1, s.BorderWidth)))
                {
                    for (int i = 0; i < s.Points.Items.Count; i++)
                    {
                        DataPoint p = s.Points.Items[i];
                        if (!p.Y.HasValue || p.Y.Value == 0) continue;
                        float sweep = (float)(Math.Abs(p.Y.Value) / total * 360);
                        using (var brush = new SolidBrush(Palette[i % Palette.Length]))
                        {
                            g.FillPie(brush, r.X, r.Y, r.Width, r.Height, angle, sweep);
                        }
                        g.DrawPie(outline, r.X, r.Y, r.Width, r.Height, angle, sweep);
                        angle += sweep;
                    }
                }
                if (s.ChartType == SeriesChartType.Doughnut)
                {
                    float ring = float.TryParse(s["DoughnutRadius"], NumberStyles.Float, CultureInfo.InvariantCulture, out float d) && d > 0 && d < 100 ? d : 50;
                    float hole = 1 - ring / 100;
                    g.FillEllipse(Brushes.White, r.X + r.Width * (1 - hole) / 2, r.Y + r.Height * (1 - hole) / 2, r.Width * hole, r.Height * hole);
                }
            }
        }

        static DashStyle ToDashStyle(ChartDashStyle style)
        {
            switch (style)
            {
                case ChartDashStyle.Dash: return DashStyle.Dash;
                case ChartDashStyle.DashDot: return DashStyle.DashDot;
                case ChartDashStyle.DashDotDot: return DashStyle.DashDotDot;
                case ChartDashStyle.Dot: return DashStyle.Dot;
                default: return DashStyle.Solid;
            }
        }
    }
}
