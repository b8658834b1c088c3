// Stand-in for AChartEngine (Xamarin binding of achartengine): a chart view that keeps its data and can describe it.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.Content;
using AChartEngine.Chart;
using AChartEngine.Model;
using AChartEngine.Renderer;

namespace AChartEngine
{
    public class ChartFactory : Java.Lang.Object
    {
        /// <summary>
        /// Unlike AChartEngine's factory, which throws IllegalArgumentException when the dataset or
        /// renderer is null or their series and renderer counts differ, this stub checks nothing
        /// and builds the view from whatever it is given.
        /// </summary>
        public static GraphicalView GetLineChartView(Context context, XYMultipleSeriesDataset dataset, XYMultipleSeriesRenderer renderer)
        {
            return new GraphicalView(context, "line", dataset, renderer);
        }
    }

    public class GraphicalView : Android.Views.View
    {
        internal GraphicalView(Context context, string kind, XYMultipleSeriesDataset dataset, XYMultipleSeriesRenderer renderer) : base(context)
        {
            Kind = kind;
            Dataset = dataset;
            Renderer = renderer;
        }

        // stand-in only
        public string Kind { get; }
        public XYMultipleSeriesDataset Dataset { get; }
        public XYMultipleSeriesRenderer Renderer { get; }

        /// <summary>
        /// Does nothing in this stub, while AChartEngine's repaint redraws the chart view.
        /// </summary>
        public void Repaint()
        {
        }

        // stand-in only: 'line chart "Title" | Sales: Jan=10, Feb=12 | Cost: ...' (x shown by its text label when it has one)
        public string Describe()
        {
            var sb = new StringBuilder(Kind + " chart");
            if (!string.IsNullOrEmpty(Renderer.ChartTitle))
            {
                sb.Append(" \"").Append(Renderer.ChartTitle).Append('"');
            }
            foreach (var series in Dataset.Series)
            {
                sb.Append(" | ").Append(series.Title).Append(':');
                sb.Append(string.Join(",", series.Points.Select(p => " " + Renderer.XLabel(p.X) + "=" + Number(p.Y))));
            }
            return sb.ToString();
        }

        internal static string Number(double d)
        {
            return d.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}

namespace AChartEngine.Model
{
    public class XYSeries : Java.Lang.Object
    {
        internal readonly List<(double X, double Y)> Points = new List<(double, double)>();

        public XYSeries(string title)
        {
            Title = title;
        }

        public string Title { get; }
        public int ItemCount { get { return Points.Count; } }

        public void Add(double x, double y)
        {
            Points.Add((x, y));
        }

        public double GetX(int index) { return Points[index].X; }
        public double GetY(int index) { return Points[index].Y; }
    }

    public class XYMultipleSeriesDataset : Java.Lang.Object
    {
        internal readonly List<XYSeries> Series = new List<XYSeries>();

        public int SeriesCount { get { return Series.Count; } }

        public void AddSeries(XYSeries series)
        {
            Series.Add(series);
        }

        public XYSeries GetSeriesAt(int index)
        {
            return Series[index];
        }
    }
}

namespace AChartEngine.Chart
{
    // Java enum PointStyle
    public sealed class PointStyle : Java.Lang.Object
    {
        readonly string name;
        PointStyle(string name) { this.name = name; }
        public static PointStyle X { get; } = new PointStyle("x");
        public static PointStyle Circle { get; } = new PointStyle("circle");
        public static PointStyle Triangle { get; } = new PointStyle("triangle");
        public static PointStyle Square { get; } = new PointStyle("square");
        public override string ToString() { return name; }
    }
}

namespace AChartEngine.Renderer
{
    public class SimpleSeriesRenderer : Java.Lang.Object
    {
        public int Color { get; set; } = unchecked((int)0xFF0000FF);
        public bool DisplayChartValues { get; set; }
        public float ChartValuesTextSize { get; set; } = 10;
    }

    public class XYSeriesRenderer : SimpleSeriesRenderer
    {
        public PointStyle PointStyle { get; set; } = PointStyle.Square;
        public bool FillPoints { get; set; }
        public float ChartValuesSpacing { get; set; } = 5;
        public float LineWidth { get; set; } = 1;
    }

    public class DefaultRenderer : Java.Lang.Object
    {
        internal readonly List<SimpleSeriesRenderer> Renderers = new List<SimpleSeriesRenderer>();

        public string ChartTitle { get; set; } = string.Empty;
        public float ChartTitleTextSize { get; set; } = 15;
        public float LabelsTextSize { get; set; } = 10;
        public float LegendTextSize { get; set; } = 12;
        public int SeriesRendererCount { get { return Renderers.Count; } }

        public void AddSeriesRenderer(SimpleSeriesRenderer renderer)
        {
            Renderers.Add(renderer);
        }

        public void SetShowGrid(bool showGrid)
        {
            ShowGrid = showGrid;
        }

        public bool ShowGrid { get; private set; }
    }

    public class XYMultipleSeriesRenderer : DefaultRenderer
    {
        readonly Dictionary<double, string> xTextLabels = new Dictionary<double, string>();
        int[] margins = { 20, 30, 10, 20 };

        public string XTitle { get; set; } = string.Empty;
        public string YTitle { get; set; } = string.Empty;
        public float AxisTitleTextSize { get; set; } = 12;
        public float PointSize { get; set; } = 3;
        public int XLabels { get; set; } = 5;
        public int YLabels { get; set; } = 5;
        public double XAxisMax { get; set; } = double.MaxValue;
        public Orientation CurrentOrientation { get; private set; } = Orientation.Horizontal;

        public void SetOrientation(Orientation orientation)
        {
            CurrentOrientation = orientation;
        }

        public void SetMargins(int[] margins)
        {
            this.margins = margins;
        }

        public int[] GetMargins()
        {
            return margins;
        }

        public void AddXTextLabel(double x, string text)
        {
            xTextLabels[x] = text;
        }

        public string GetXTextLabel(double x)
        {
            string text;
            return xTextLabels.TryGetValue(x, out text) ? text : null;
        }

        internal string XLabel(double x)
        {
            return GetXTextLabel(x) ?? GraphicalView.Number(x);
        }

        // Java enum XYMultipleSeriesRenderer.Orientation
        public sealed class Orientation : Java.Lang.Object
        {
            readonly string name;
            Orientation(string name) { this.name = name; }
            public static Orientation Horizontal { get; } = new Orientation("HORIZONTAL");
            public static Orientation Vertical { get; } = new Orientation("VERTICAL");
            public override string ToString() { return name; }
        }
    }
}
