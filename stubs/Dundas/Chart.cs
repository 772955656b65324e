// Stand-in for Dundas Chart for ASP.NET (Dundas.Charting.WebControl), a chart renderer that no
// package registry serves. It holds the members that DranoRo/ChartToDundas.cs sets, so that the
// deprecated DUNDAS chart engine compiles and runs: Save writes an empty image file and
// GetHtmlImageMap an empty map; nothing is drawn.
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Drawing;
using System.IO;

namespace Dundas.Charting.WebControl
{
    public enum ChartImageFormat { Png, Jpeg, Flash, Svg }
    public enum AnimationTheme { Default, Schedule }
    public enum ChartDashStyle { NotSet, Dash, Dot, Solid }
    public enum GradientType { None, Center, HorizontalCenter, VerticalCenter, DiagonalRight, DiagonalLeft }
    public enum SeriesChartType { Column, Bar, Line, Pie, Area, StackedColumn, StackedBar, StackedArea, StackedColumn100, StackedBar100, StackedArea100 }
    public enum AxisType { Primary, Secondary }
    public enum LegendCellType { Text, SeriesSymbol }
    public enum SerializationFormat { Xml }
    public enum SerializationContent { All }
    public enum TextAntiAliasingQuality { Normal }
    public enum LightStyle { None, Realistic }
    public enum LabelOutsidePlotAreaStyle { No, Yes }
    public enum IntervalAutoMode { FixedCount }
    public enum AntiAliasing { None, All }
    public enum AxisEnabled { Auto, True, False }
    public enum AutoBool { Auto, True, False }
    public enum BreakLineType { None, Straight, Wave }
    public enum MarkerStyle { None }

    /// <summary>A list whose items are also found by name (legends, chart areas).</summary>
    public class NamedList<T> : List<T> where T : class, INamed, new()
    {
        public T this[string name]
        {
            get { return Find(item => item.Name == name); }
        }

        public T Add(string name)
        {
            var item = new T { Name = name };
            Add(item);
            return item;
        }
    }

    public interface INamed
    {
        string Name { get; set; }
    }

    public class Chart
    {
        public Chart()
        {
            Series = new NamedList<Series>();
            Legends = new NamedList<Legend>();
            ChartAreas = new NamedList<ChartArea>();
            Titles = new List<Title>();
            Serializer = new ChartSerializer();
        }

        public NamedList<Series> Series { get; private set; }
        public NamedList<Legend> Legends { get; private set; }
        public NamedList<ChartArea> ChartAreas { get; private set; }
        public List<Title> Titles { get; private set; }
        public ChartSerializer Serializer { get; private set; }
        public AnimationTheme AnimationTheme { get; set; }
        public Unit Width { get; set; }
        public Unit Height { get; set; }
        public AntiAliasing AntiAliasing { get; set; }
        public TextAntiAliasingQuality TextAntiAliasingQuality { get; set; }

        /// <summary>Writes an empty file in place of the rendered image.</summary>
        public void Save(string imageFileName, ChartImageFormat format)
        {
            // The format argument is ignored, so every call gives the same zero-byte file, while
            // Dundas writes the drawn chart encoded in the requested format.
            File.WriteAllBytes(imageFileName, new byte[0]);
        }

        public string GetHtmlImageMap(string mapName)
        {
            // The mapName argument is ignored and no map element or area comes back, where Dundas
            // builds a map with areas for the tooltips and links set on the chart's elements, so
            // the ToolTip and Href values set on points, series, titles and axes have no effect
            // here.
            return string.Empty;
        }
    }

    public class ChartSerializer
    {
        public SerializationContent Content { get; set; }
        public bool IgnoreUnknownXmlAttributes { get; set; }
        public SerializationFormat Format { get; set; }
        public bool TemplateMode { get; set; }

        /// <summary>Reads nothing: the template's appearance is not applied.</summary>
        public void Load(string fileName)
        {
        }
    }

    public class DataPointAttributes
    {
        public Color Color { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public ChartDashStyle BorderStyle { get; set; }
        public GradientType BackGradientType { get; set; }
        public Color BackGradientEndColor { get; set; }
        public string Label { get; set; }
        public string AxisLabel { get; set; }
        public string ToolTip { get; set; }
        public string Href { get; set; }
        public bool ShowLabelAsValue { get; set; }
        public Font Font { get; set; }
        public Color FontColor { get; set; }
        public Color LabelBackColor { get; set; }
        public Color LabelBorderColor { get; set; }
        public int LabelBorderWidth { get; set; }
        public ChartDashStyle LabelBorderStyle { get; set; }
        public string CustomAttributes { get; set; }
        public MarkerStyle MarkerStyle { get; set; }
        public int MarkerSize { get; set; }
        public Color MarkerBorderColor { get; set; }
        public int MarkerBorderWidth { get; set; }
    }

    public class DataPoint : DataPointAttributes
    {
        public DataPoint()
        {
            YValues = new double[1];
        }

        public double[] YValues { get; set; }
    }

    public class Series : DataPointAttributes, INamed
    {
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();

        public Series()
        {
            Points = new List<DataPoint>();
            SmartLabels = new SmartLabelsStyle();
        }

        public string Name { get; set; }
        public SeriesChartType Type { get; set; }
        public bool ShowInLegend { get; set; }
        public AxisType YAxisType { get; set; }
        public List<DataPoint> Points { get; private set; }
        public SmartLabelsStyle SmartLabels { get; private set; }

        public string this[string name]
        {
            get { string value; return _attributes.TryGetValue(name, out value) ? value : null; }
            set { _attributes[name] = value; }
        }
    }

    public class SmartLabelsStyle
    {
        public bool Enabled { get; set; }
        public LabelOutsidePlotAreaStyle AllowOutsidePlotArea { get; set; }
    }

    public class Legend : INamed
    {
        public Legend()
        {
            CustomItems = new List<LegendItem>();
            CellColumns = new List<object>();
        }

        public string Name { get; set; }
        public string Title { get; set; }
        public Font TitleFont { get; set; }
        public Color TitleColor { get; set; }
        public Font Font { get; set; }
        public Color FontColor { get; set; }
        public Color BackColor { get; set; }
        public Color BackGradientEndColor { get; set; }
        public GradientType BackGradientType { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public ChartDashStyle BorderStyle { get; set; }
        public int ShadowOffset { get; set; }
        public bool Enabled { get; set; }
        public List<object> CellColumns { get; private set; }
        public List<LegendItem> CustomItems { get; private set; }
    }

    public class LegendItem
    {
        public LegendItem()
        {
            Cells = new LegendCellCollection();
        }

        public LegendCellCollection Cells { get; private set; }
        public Color Color { get; set; }
    }

    public class LegendCell
    {
        public LegendCellType CellType { get; set; }
        public string Text { get; set; }
        public ContentAlignment Alignment { get; set; }
    }

    public class LegendCellCollection : List<LegendCell>
    {
        public int Add(LegendCellType cellType, string text, ContentAlignment alignment)
        {
            Add(new LegendCell { CellType = cellType, Text = text, Alignment = alignment });
            return Count - 1;
        }
    }

    public class ChartArea : INamed
    {
        public ChartArea()
        {
            AxisX = new Axis();
            AxisY = new Axis();
            // The Y axis sits at index 0 and X at index 1 here, the reverse of Dundas, whose Axes
            // array runs X, Y, X2, Y2; the last two are new axes with no link to any other
            // property of this stub.
            Axes = new[] { AxisY, AxisX, new Axis(), new Axis() };
            Area3DStyle = new ChartArea3DStyle();
        }

        public string Name { get; set; }
        public Axis[] Axes { get; private set; }
        public Axis AxisX { get; private set; }
        public Axis AxisY { get; private set; }
        public ChartArea3DStyle Area3DStyle { get; private set; }
    }

    public class ChartArea3DStyle
    {
        public bool Enable3D { get; set; }
        public int WallWidth { get; set; }
        public LightStyle Light { get; set; }
        public bool Clustered { get; set; }
    }

    public class Title
    {
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string Href { get; set; }
    }

    public class Axis
    {
        public Axis()
        {
            MajorGrid = new Grid();
            MinorGrid = new Grid();
            MajorTickMark = new TickMark();
            MinorTickMark = new TickMark();
            LabelStyle = new LabelStyle();
            ScaleBreakStyle = new AxisScaleBreakStyle();
        }

        public string Title { get; set; }
        public string ToolTip { get; set; }
        public StringAlignment TitleAlignment { get; set; }
        public Font TitleFont { get; set; }
        public Color TitleColor { get; set; }
        public AxisEnabled Enabled { get; set; }
        public bool Reverse { get; set; }
        public IntervalAutoMode IntervalAutoMode { get; set; }
        public double Interval { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public Color LineColor { get; set; }
        public int LineWidth { get; set; }
        public ChartDashStyle LineStyle { get; set; }
        public bool LabelsAutoFit { get; set; }
        public Grid MajorGrid { get; private set; }
        public Grid MinorGrid { get; private set; }
        public TickMark MajorTickMark { get; private set; }
        public TickMark MinorTickMark { get; private set; }
        public LabelStyle LabelStyle { get; private set; }
        public AxisScaleBreakStyle ScaleBreakStyle { get; private set; }
    }

    public class Grid
    {
        public bool Enabled { get; set; }
        public double Interval { get; set; }
        public Color LineColor { get; set; }
        public int LineWidth { get; set; }
        public ChartDashStyle LineStyle { get; set; }
    }

    public class TickMark
    {
        public bool Enabled { get; set; }
    }

    public class LabelStyle
    {
        public bool Enabled { get; set; }
        public Font Font { get; set; }
        public Color FontColor { get; set; }
    }

    public class AxisScaleBreakStyle
    {
        public bool Enabled { get; set; }
        public BreakLineType BreakLineType { get; set; }
        public AutoBool StartFromZero { get; set; }
        public double CollapsibleSpaceThreshold { get; set; }
    }
}
