// Stands in for the ASP.NET chart library (System.Web.UI.DataVisualization.Charting, assembly
// System.Web.DataVisualization), which Mono lacks: the chart elements and enums EsMsChart sets up.
// Elements only keep what is set; Chart.SaveImage (Chart.cs) reads them back to draw.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace System.Web.UI.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        Point, Bubble, Line, Spline, StepLine, Bar, StackedBar, StackedBar100, Column, StackedColumn,
        StackedColumn100, Area, SplineArea, StackedArea, StackedArea100, Range, SplineRange, Pie,
        Doughnut, Stock, Candlestick, Radar, Polar
    }

    public enum MarkerStyle { None, Square, Circle, Diamond, Triangle, Cross, Star4, Star5, Star6 }

    public enum ChartDashStyle { NotSet, Dash, DashDot, DashDotDot, Dot, Solid }

    /// <summary>EsMsChart names no member: it casts 2, 3 and 5 (years, months, days) into it.</summary>
    public enum DateTimeIntervalType { }

    public enum TickMarkStyle { None, OutsideArea, InsideArea, AcrossAxis }

    /// <summary>
    /// Only Png is declared, whereas the library's enum also offers formats such as Jpeg, Bmp and
    /// Gif.
    /// </summary>
    public enum ChartImageFormat { Png }

    /// <summary>0 is no skin.</summary>
    public enum BorderSkinStyle { Emboss = 1 }

    /// <summary>0 is the primary axis.</summary>
    public enum AxisType { Secondary = 1 }

    public enum Docking { Top, Bottom, Left, Right }

    /// <summary>A rectangle in percent of its container.</summary>
    public class ElementPosition
    {
        /// <summary>
        /// In the library X, Y, Width and Height are public properties that can be set; here they
        /// are internal readonly fields fixed by the constructor.
        /// </summary>
        internal readonly float X, Y, Width, Height;
        public ElementPosition(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }
    }

    public class ChartArea3DStyle
    {
        internal ChartArea3DStyle() { }
        public bool Enable3D { get; set; }
        public bool IsClustered { get; set; }
    }

    public class BorderSkin
    {
        internal BorderSkin() { }
        public BorderSkinStyle SkinStyle { get; set; }
    }

    public class Grid
    {
        internal Grid() { }
        public ChartDashStyle LineDashStyle { get; set; }
        public Color LineColor { get; set; }
        public double Interval { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
    }

    public class TickMark
    {
        internal TickMark() { }
        public TickMarkStyle TickMarkStyle { get; set; } = TickMarkStyle.OutsideArea;
        public bool Enabled { get; set; }
        public double Interval { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
    }

    public class LabelStyle
    {
        internal LabelStyle() { }
        public double Interval { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public bool IsEndLabelVisible { get; set; } = true;
        public string Format { get; set; } = "";
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = Color.Black;
    }

    public class Axis
    {
        internal Axis() { }
        public string Title { get; set; } = "";
        public Font TitleFont { get; set; }
        public Color TitleForeColor { get; set; } = Color.Black;
        public Grid MajorGrid { get; } = new Grid();
        public Grid MinorGrid { get; } = new Grid();
        public TickMark MajorTickMark { get; } = new TickMark();
        public TickMark MinorTickMark { get; } = new TickMark();
        /// <summary>NaN is automatic.</summary>
        public double Maximum { get; set; } = double.NaN;
        public double Minimum { get; set; } = double.NaN;
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public bool IsLabelAutoFit { get; set; } = true;
    }

    public class ChartArea
    {
        internal readonly string Name;
        public ChartArea(string name) { Name = name; }
        public Color BackColor { get; set; }
        public ChartArea3DStyle Area3DStyle { get; } = new ChartArea3DStyle();
        /// <summary>Null is automatic.</summary>
        public ElementPosition Position { get; set; }
        public ElementPosition InnerPlotPosition { get; set; }
        public Axis AxisX { get; } = new Axis();
        public Axis AxisX2 { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Axis AxisY2 { get; } = new Axis();
    }

    public class DataPoint
    {
        readonly Dictionary<string, string> custom = new Dictionary<string, string>();
        /// <summary>Null is an empty point (not plotted).</summary>
        internal readonly double? Y;
        /// <summary>
        /// The library's DataPoint has public constructors and keeps an X value plus an array of Y
        /// values; this stub's constructor is internal and each point holds a single optional Y and
        /// a label, with no X value.
        /// </summary>
        internal DataPoint(string axisLabel, double? y) { AxisLabel = axisLabel; Y = y; }
        /// <summary>Custom property, such as Exploded.</summary>
        public string this[string name] { get => custom.TryGetValue(name, out string v) ? v : ""; set => custom[name] = value; }
        public string AxisLabel { get; }
        public string LegendText { get; set; } = "";
        public Font Font { get; set; }
        public Color LabelForeColor { get; set; } = Color.Black;
    }

    public class DataPointCollection : IEnumerable<DataPoint>
    {
        internal readonly List<DataPoint> Items = new List<DataPoint>();
        internal DataPointCollection() { }

        /// <summary>Replaces the points: one per pair, the X value as its axis label.</summary>
        public void DataBindXY(IEnumerable xValues, IEnumerable yValues)
        {
            // Every X value is stored only as label text in the current culture, whereas the
            // library keeps numeric and date X values as each point's X value.
            Items.Clear();
            IEnumerator x = xValues.GetEnumerator(), y = yValues.GetEnumerator();
            while (x.MoveNext() && y.MoveNext())
            {
                Items.Add(new DataPoint(x.Current == null ? "" : Convert.ToString(x.Current, CultureInfo.CurrentCulture), ToY(y.Current)));
            }
        }

        public void DataBindY(IEnumerable yValues)
        {
            Items.Clear();
            foreach (object y in yValues) Items.Add(new DataPoint("", ToY(y)));
        }

        public IEnumerator<DataPoint> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();

        // Null and unreadable text give an empty point, "" gives 0, dates their OLE number.
        static double? ToY(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is DateTime d) return d.ToOADate();
            string s = Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
            if (s == "") return 0;
            return double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double y) ? y : (double?)null;
        }
    }

    public class Series
    {
        readonly Dictionary<string, string> custom = new Dictionary<string, string>();
        internal readonly string Name;
        internal Series(string name) { Name = name; }
        /// <summary>Custom property, such as PieStartAngle or DoughnutRadius.</summary>
        public string this[string name] { get => custom.TryGetValue(name, out string v) ? v : ""; set => custom[name] = value; }
        public bool IsXValueIndexed { get; set; }
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;
        public MarkerStyle MarkerStyle { get; set; }
        public int MarkerSize { get; set; } = 5;
        public int BorderWidth { get; set; } = 1;
        public ChartDashStyle BorderDashStyle { get; set; } = ChartDashStyle.Solid;
        public Color BorderColor { get; set; }
        /// <summary>Name of the area the series is drawn in; "" is the first area.</summary>
        public string ChartArea { get; set; } = "";
        public DataPointCollection Points { get; } = new DataPointCollection();
        public AxisType YAxisType { get; set; }
        public bool IsValueShownAsLabel { get; set; }
        public string Label { get; set; } = "";
    }

    public class Title
    {
        /// <summary>
        /// The library exposes a title's Text for public reading and setting; here it is fixed when
        /// Add creates the title, as Name is for series, areas and legends.
        /// </summary>
        internal readonly string Text;
        internal Title(string text) { Text = text; }
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = Color.Black;
    }

    public class Legend
    {
        internal readonly string Name;
        internal Legend(string name) { Name = name; }
        public Docking Docking { get; set; } = Docking.Right;
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = Color.Black;
        public Color BackColor { get; set; }
        public int BorderWidth { get; set; } = 1;
        public ChartDashStyle BorderDashStyle { get; set; }
        public Color BorderColor { get; set; }
    }

    public class ChartAreaCollection
    {
        internal readonly List<ChartArea> Items = new List<ChartArea>();
        internal ChartAreaCollection() { }
        public ChartArea Add(string name) { var area = new ChartArea(name); Items.Add(area); return area; }
        public void Add(ChartArea area) => Items.Add(area);
        public void Clear() => Items.Clear();
    }

    public class SeriesCollection
    {
        internal readonly List<Series> Items = new List<Series>();
        internal SeriesCollection() { }
        public Series Add(string name) { var series = new Series(name); Items.Add(series); return series; }
    }

    public class TitleCollection
    {
        internal readonly List<Title> Items = new List<Title>();
        internal TitleCollection() { }
        public Title Add(string text) { var title = new Title(text); Items.Add(title); return title; }
    }

    public class LegendCollection
    {
        internal readonly List<Legend> Items = new List<Legend>();
        internal LegendCollection() { }
        public Legend Add(string name) { var legend = new Legend(name); Items.Add(legend); return legend; }
    }
}
