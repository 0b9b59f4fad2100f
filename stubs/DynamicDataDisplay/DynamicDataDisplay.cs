// Stand-in for the DynamicDataDisplay chart library (not served here): the types and members that
// the configurator uses, keeping the data they are given; it draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Filters;
using Microsoft.Research.DynamicDataDisplay.Navigation;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]

namespace Microsoft.Research.DynamicDataDisplay
{
    public interface IPlotterElement
    {
        Plotter Plotter { get; }
        void OnPlotterAttached(Plotter plotter);
        void OnPlotterDetaching(Plotter plotter);
    }

    /// <summary>
    /// An element of a plotter that is no control.
    /// </summary>
    public abstract class PlotterElement : DependencyObject, IPlotterElement
    {
        public Plotter Plotter { get; private set; }
        public void OnPlotterAttached(Plotter plotter) { Plotter = plotter; }
        public void OnPlotterDetaching(Plotter plotter) { Plotter = null; }
    }

    public class PlotterChildrenCollection : ObservableCollection<IPlotterElement>
    {
        private readonly Plotter _plotter;

        public PlotterChildrenCollection(Plotter plotter) { _plotter = plotter; }

        protected override void InsertItem(int index, IPlotterElement item)
        {
            base.InsertItem(index, item);
            item.OnPlotterAttached(_plotter);
        }

        protected override void RemoveItem(int index)
        {
            this[index].OnPlotterDetaching(_plotter);
            base.RemoveItem(index);
        }
    }

    public class Plotter : ContentControl
    {
        private readonly int _ownElements;

        public Plotter()
        {
            Children = new PlotterChildrenCollection(this);
            AddOwnElements();
            _ownElements = Children.Count;
        }

        protected virtual void AddOwnElements() { }

        public PlotterChildrenCollection Children { get; private set; }

        public void AddChild(IPlotterElement child) { Children.Add(child); }

        /// <summary>
        /// Removes what was added after the plotter's own elements.
        /// </summary>
        public void RemoveUserElements()
        {
            while (Children.Count > _ownElements)
                Children.RemoveAt(Children.Count - 1);
        }
    }

    public class Plotter2D : Plotter
    {
        public Viewport2D Viewport { get; } = new Viewport2D();
        public Canvas ViewportPanel { get; } = new Canvas();

        /// <summary>
        /// Shows all the data of the line graphs.
        /// </summary>
        public void FitToView()
        {
            var points = Children.OfType<LineGraph>().Where(g => g.DataSource != null).SelectMany(g => g.Points()).ToList();
            if (points.Count > 0)
                Viewport.Visible = new DataRect(points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X) - points.Min(p => p.X), points.Max(p => p.Y) - points.Min(p => p.Y));
        }
    }

    public class ChartPlotter : Plotter2D
    {
        public MouseNavigation MouseNavigation { get; private set; }

        /// <summary>
        /// In this stub only the mouse navigation counts as the plotter's own element. The
        /// library's ChartPlotter also adds axes, a grid and a legend among its own elements, so
        /// RemoveUserElements here keeps fewer children than it would there.
        /// </summary>
        protected override void AddOwnElements()
        {
            MouseNavigation = new MouseNavigation();
            Children.Add(MouseNavigation);
        }
    }

    public class Viewport2D
    {
        public DataRect Visible { get; set; } = new DataRect(0, 0, 1, 1);
        public CoordinateTransform Transform { get; } = new CoordinateTransform();
    }

    /// <summary>
    /// Maps screen points to data points; the stand-in's screen and data coordinates are the same.
    /// </summary>
    public class CoordinateTransform
    {
    }

    public struct DataRect
    {
        public DataRect(double xMin, double yMin, double width, double height) : this()
        {
            XMin = xMin;
            YMin = yMin;
            Width = width;
            Height = height;
        }

        public double XMin { get; set; }
        public double YMin { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Point Location => new Point(XMin, YMin);
    }

    public static class CoordinateExtensions
    {
        public static Point ScreenToViewport(this Point screenPoint, CoordinateTransform transform) { return screenPoint; }
        public static Point ScreenToData(this Point screenPoint, CoordinateTransform transform) { return screenPoint; }
    }

    public class Description
    {
        public Description(string brief) { Brief = brief; }
        public string Brief { get; private set; }
    }

    public class PenDescription : Description
    {
        public PenDescription(string description) : base(description) { }
    }

    public class LineGraph : PlotterElement
    {
        public IPointDataSource DataSource { get; set; }
        public Pen LinePen { get; set; }
        public Description Description { get; set; }
        public List<IPointFilter> Filters { get; } = new List<IPointFilter>();

        internal IEnumerable<Point> Points()
        {
            using (var e = DataSource.GetEnumerator(null))
            {
                var p = new Point();
                while (e.MoveNext())
                {
                    e.GetCurrent(ref p);
                    yield return p;
                }
            }
        }
    }

    public static class Plotter2DExtensions
    {
        public static LineGraph AddLineGraph(this Plotter2D plotter, IPointDataSource pointSource, Pen linePen, Description description)
        {
            var graph = new LineGraph { DataSource = pointSource, LinePen = linePen, Description = description };
            plotter.Children.Add(graph);
            return graph;
        }

        public static LineGraph AddLineGraph(this Plotter2D plotter, IPointDataSource pointSource, Color lineColor, double lineThickness, string description)
        {
            return plotter.AddLineGraph(pointSource, new Pen(new SolidColorBrush(lineColor), lineThickness), new PenDescription(description));
        }
    }

    /// <summary>
    /// A point on a plotter that the user drags.
    /// </summary>
    public class DraggablePoint : ContentControl, IPlotterElement
    {
        /// <summary>
        /// Nothing in this stub draws a marker or moves Position when the mouse drags the point,
        /// unlike the library's DraggablePoint, which follows a drag. Here Position changes only
        /// when code sets it.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(Point), typeof(DraggablePoint),
            new FrameworkPropertyMetadata(new Point(), (d, e) => ((DraggablePoint)d).OnPositionChanged((Point)e.OldValue, (Point)e.NewValue)));

        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public Plotter Plotter { get; private set; }
        public virtual void OnPlotterAttached(Plotter plotter) { Plotter = plotter; }
        public virtual void OnPlotterDetaching(Plotter plotter) { Plotter = null; }

        protected virtual void OnPositionChanged(Point oldPosition, Point newPosition) { }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public static class NewLegend
    {
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.RegisterAttached("Description", typeof(string), typeof(NewLegend));

        public static void SetDescription(DependencyObject obj, string value) { obj.SetValue(DescriptionProperty, value); }
    }

    public class ToStringLabelProvider
    {
        public virtual UIElement[] CreateLabels(Common.ITicksInfo<double> ticksInfo)
        {
            return ticksInfo.Ticks.Select(t => (UIElement)new TextBlock { Text = t.ToString() }).ToArray();
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Navigation
{
    public class CursorCoordinateGraph : PlotterElement
    {
        public Func<double, string> XTextMapping { get; set; }
        public Func<double, string> YTextMapping { get; set; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Common
{
    public interface ITicksInfo<T>
    {
        T[] Ticks { get; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Common.Auxiliary
{
    public static class DataRectExtensions
    {
        /// <summary>
        /// Scales the rectangle by ratio around the point.
        /// </summary>
        public static DataRect Zoom(this DataRect rect, Point to, double ratio)
        {
            return new DataRect(to.X - (to.X - rect.XMin) * ratio, to.Y - (to.Y - rect.YMin) * ratio, rect.Width * ratio, rect.Height * ratio);
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointEnumerator : IDisposable
    {
        bool MoveNext();
        void GetCurrent(ref Point p);
        void ApplyMappings(DependencyObject target);
    }

    public interface IPointDataSource
    {
        IPointEnumerator GetEnumerator(DependencyObject context);
        event EventHandler DataChanged;
    }

    public class ObservableDataSource<T> : IPointDataSource
    {
        private Func<T, Point> _mapping;

        public ObservableDataSource()
        {
            Collection.CollectionChanged += (sender, args) => DataChanged?.Invoke(this, EventArgs.Empty);
        }

        public ObservableCollection<T> Collection { get; } = new ObservableCollection<T>();

        public event EventHandler DataChanged;

        public void SetXYMapping(Func<T, Point> mapping) { _mapping = mapping; }

        /// <summary>
        /// This stub raises DataChanged once for each item added. The library's
        /// ObservableDataSource holds back its updates during AppendMany and raises DataChanged
        /// once, after all items are added.
        /// </summary>
        public void AppendMany(IEnumerable<T> items)
        {
            foreach (var item in items)
                Collection.Add(item);
        }

        public IPointEnumerator GetEnumerator(DependencyObject context)
        {
            return new Enumerator(Collection.Select(_mapping).ToList().GetEnumerator());
        }

        private class Enumerator : IPointEnumerator
        {
            private List<Point>.Enumerator _points;
            public Enumerator(List<Point>.Enumerator points) { _points = points; }
            public bool MoveNext() { return _points.MoveNext(); }
            public void GetCurrent(ref Point p) { p = _points.Current; }
            public void ApplyMappings(DependencyObject target) { }
            public void Dispose() { }
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Filters
{
    public interface IPointFilter
    {
        IList<Point> Filter(IList<Point> points);
    }

    /// <summary>
    /// Thins the points to what the screen can show; the stand-in keeps them all.
    /// </summary>
    public class FrequencyFilter : IPointFilter
    {
        public IList<Point> Filter(IList<Point> points) { return points; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Navigation
{
    public class PanningEventArgs : EventArgs
    {
        public PanningEventArgs(Vector pan) { Pan = pan; }
        public Vector Pan { get; private set; }
    }

    /// <summary>
    /// Zooms and pans a plotter with the mouse; the stand-in only raises Panning.
    /// </summary>
    public class MouseNavigation : PlotterElement
    {
        public event EventHandler<PanningEventArgs> Panning;

        protected void OnPanning(Vector pan) { Panning?.Invoke(this, new PanningEventArgs(pan)); }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    /// <summary>
    /// Draws a marker at each point of a graph.
    /// </summary>
    public abstract class PointMarker
    {
        public abstract void Render(DrawingContext dc, Point screenPoint);
    }
}
