using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Filters;

namespace Scorpion.D3Charts
{
	/// <summary>
	/// Represents data as ReadOnlyObservableCollection of LogItem for the ChartPlotter
	/// </summary>
	/// <remarks>
	/// This class encapsulates technical details of populating ChartPlotter with points.
	/// </remarks>
	public class LogChartData : IPointDataSource
	{
		private readonly Dispatcher _dispatcher;
		/// <summary>
		/// Range of source items to plot: items from index _start up to, but not including, _end.
		/// </summary>
		private readonly int _start;
		private readonly int _end;

		public LogChartData(ReadOnlyObservableCollection<LogItem> source,
			ValueConverter xConverter, ValueConverter yConverter, Dispatcher dispatcher, int start = 0, int end = Int32.MaxValue)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (xConverter == null)
				throw new ArgumentNullException("xConverter");
			if (yConverter == null)
				throw new ArgumentNullException("yConverter");
			if (dispatcher == null)
				throw new ArgumentNullException("dispatcher");
			_start = start;
			_end = end;
			Source = source;
			XConverter = xConverter;
			YConverter = yConverter;
			_dispatcher = dispatcher;
			((INotifyCollectionChanged)Source).CollectionChanged += OnDataChanged;
		}

		private double _yMax;
		private double _yMin;
		private double _xMax;
		private double _xMin;

		/// <summary>
		/// An event is provoked when this source's data is changed (so the plotter knows the need to update visual representation)
		/// </summary>
		public event EventHandler DataChanged;

		private void OnDataChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// DataChanged is raised on the given dispatcher synchronously, so collection changes
			// from a reader thread reach the plotter on the UI thread.
			if (DataChanged != null)
				_dispatcher.Invoke(
					delegate
					{
						DataChanged(this, e);
					});
		}

		public event EventHandler YMinMaxChanged;

		protected virtual void OnYMinMaxChanged()
		{
			if (YMinMaxChanged != null) YMinMaxChanged(this, null);
		}

		public event EventHandler XMinMaxChanged;

		protected virtual void OnXMinMaxChanged()
		{
			if (XMinMaxChanged != null) XMinMaxChanged(this, null);
		}

		public ReadOnlyObservableCollection<LogItem> Source { get; private set; }

		public ValueConverter XConverter { get; private set; }

		public ValueConverter YConverter { get; private set; }

		public bool XNormalize { get; set; }

		public bool YNormalize { get; set; }

		public string Boundary { get; set; }

		public double XMin
		{
			get { return _xMin; }
			set
			{
				_xMin = value;
				OnXMinMaxChanged();
			}
		}

		public double XMax
		{
			get { return _xMax; }
			set
			{
				_xMax = value;
				OnXMinMaxChanged();
			}
		}

		public double YMin
		{
			get { return _yMin; }
			set
			{
				_yMin = value;
				OnYMinMaxChanged();
			}
		}

		public double YMax
		{
			get { return _yMax; }
			set
			{
				_yMax = value;
				OnYMinMaxChanged();
			}
		}

		public string GrpahName { get; set; }

		/// <summary>
		/// Gets an enumerator of IPointEnumerator(Point) to iterate over data points.
		/// A new LogChartDataIterator instance is returned every time.
		/// </summary>
		/// <param name="context">Dependency object on which you can apply mappings (to convert X to plotter units).</param>
		/// <returns>New instance of LogChartDataIterator as IPointEnumerator.</returns>
		public IPointEnumerator GetEnumerator(DependencyObject context)
		{
			return new LogChartDataIterator(this, _start, _end);
		}

		public LogChartData ToLineGraph(Plotter2D plotter, Color color, double thickness = 2, string graphName = null)
		{
			PenDescription des = new PenDescription(graphName);
			GrpahName = graphName;
			LineGraph lineGraph = new LineGraph
			{
				DataSource = this,
				LinePen = new Pen(new SolidColorBrush(color), thickness),
				Description = des
			};
			// FrequencyFilter is attached to every line graph this method creates.
			lineGraph.Filters.Add(new FrequencyFilter());
			NewLegend.SetDescription(lineGraph, des.Brief);
			plotter.Children.Add(lineGraph);
			return this;
		}

		/// <summary>Adds a line of this data drawn with the given pen to the plotter.</summary>
		public LineGraph AddLineGraph(Plotter2D plotter, Pen pen, Description description)
		{
			return plotter.AddLineGraph(this, pen, description);
		}
	}

	/// <summary>
	/// Iterates over LogItem objects of a given ReadOnlyObservableCollection as over CompositionPoints.
	/// </summary>
	public class LogChartDataIterator : IPointEnumerator
	{
		private readonly LogChartData _data;
		private readonly IEnumerator<LogItem> _enumerator;
		private double? _zeroPoint = null;

		/// <summary>Creates an instance of LogChartDataIterator</summary>
		/// <param name="data">Data source on which new iterator runs</param>
		public LogChartDataIterator(LogChartData data, int start = 0, int end = Int32.MaxValue)
		{
			_data = data;
			// Copies the source first, so later additions to the collection do not affect an
			// enumeration already in progress. Skip(start).Take(end - start) with start = 10,
			// end = 20 yields items 10..19; with the default end the whole tail is taken.
			List<LogItem> items = data.Source
				.ToList()
				.Skip(start)
				.Take(end - start)
				.ToList();
			_enumerator = items.GetEnumerator();
			// Normalization divides by the maximum, so the ranges are widened over all items before
			// the first point is given.
			if ((data.XNormalize || data.YNormalize) && items.Count > 0)
			{
				double zeroPoint = data.XConverter.Convert(items[0]);
				foreach (LogItem item in items)
				{
					double valueX = data.XConverter.Convert(item) - zeroPoint;
					double valueY = data.YConverter.Convert(item);
					if (valueX > data.XMax)
						data.XMax = valueX;
					if (valueY > data.YMax)
						data.YMax = valueY;
				}
			}
		}

		/// <summary>Switches to the next LogItem</summary>
		/// <returns>true if success, false if not (the end of collection)</returns>
		public bool MoveNext()
		{
			return _enumerator.MoveNext();
		}

		/// <summary>Sets current CompositionPoint according to current LogItem</summary>
		/// <param name="p">Point to setup</param>
		public void GetCurrent(ref Point p)
		{
			LogItem item = _enumerator.Current;
			double valueX = _data.XConverter.Convert(item);
			double valueY = _data.YConverter.Convert(item);
			// X is shifted so the first item of this enumeration lands at 0; with times 5000, 5100
			// ms the points are at 0 and 100.
			if (!_zeroPoint.HasValue)
				_zeroPoint = valueX;
			valueX = valueX - _zeroPoint.Value;
			// Ranges only widen and start from 0, so a source with only positive values keeps Min
			// at 0; each widening raises the matching MinMaxChanged event.
			if (valueX > _data.XMax)
				_data.XMax = valueX;
			if (valueX < _data.XMin)
				_data.XMin = valueX;
			// Normalization divides by the maximum over all items, widened in the constructor; a
			// maximum of 0 leaves the value as it is instead of giving NaN or infinity.
			if (_data.XNormalize && _data.XMax != 0)
				valueX = valueX/_data.XMax*100.0;
			if (valueY > _data.YMax)
				_data.YMax = valueY;
			if (valueY < _data.YMin)
				_data.YMin = valueY;
			if (_data.YNormalize && _data.YMax != 0)
				valueY = valueY/_data.YMax*100.0;
			// A Boundary of ymax, ymin, xmax or xmin replaces that coordinate with the running
			// extreme, drawing a limit line; other strings are ignored.
			if (!string.IsNullOrWhiteSpace(_data.Boundary))
			{
				switch (_data.Boundary.ToLowerInvariant())
				{
					case "ymax":
						valueY = _data.YMax;
						break;
					case "ymin":
						valueY = _data.YMin;
						break;
					case "xmax":
						valueX = _data.XMax;
						break;
					case "xmin":
						valueX = _data.XMin;
						break;
				}
			}
			p.X = valueX;
			p.Y = valueY;
		}

		/// <summary>
		/// The tooltip shows the raw converted Y, before normalization or boundary replacement, in
		/// invariant culture.
		/// </summary>
		public void GetCurrent(ref PointWithHint p)
		{
			LogItem item = _enumerator.Current;
			Point point = new Point();
			// The X and Y converters run twice per item here: once for the tooltip and again
			// inside the Point overload.
			double valueY = _data.YConverter.Convert(item);
			GetCurrent(ref point);
			p.Point = point;
			p.ToolTip = string.Format("{0}: {1}", item.TimeStr, valueY.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>It is actually stub</summary>
		/// <param name="target">Dependency object on which we can apply mappings</param>
		public void ApplyMappings(DependencyObject target)
		{
		}

		/// <summary>Free resources, for example locks</summary>
		public void Dispose()
		{
			_enumerator.Dispose();
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// A plotted point paired with the tooltip text shown for it.
	/// </summary>
	public struct PointWithHint
	{
		public Point Point { get; set; }

		public string ToolTip { get; set; }
	}

	/// <summary>
	/// Represents a converter for X and Y properties of LogItem object.
	/// </summary>
	public class ValueConverter
	{
		/// <summary>
		/// Time, s
		/// </summary>
		public static readonly ValueConverter Time = new ValueConverter("Time, s", i => Math.Round(i.Time.TotalMilliseconds));

		/// <summary>
		/// Throttle, %
		/// </summary>
		public static readonly ValueConverter Throttle = new ValueConverter("Throttle, %", i => Math.Round(i.Throttle, 1));

		/// <summary>
		/// RPM
		/// </summary>
		public static readonly ValueConverter Rpm = new ValueConverter("RPM", i => i.Rpm);

		/// <summary>
		/// Input voltage, V
		/// </summary>
		public static readonly ValueConverter VoltageInput = new ValueConverter("Input voltage, V", i => Math.Round(i.VoltageInput, 1));

		/// <summary>
		/// Motor current, A
		/// </summary>
		public static readonly ValueConverter Current = new ValueConverter("Current, A", i => Math.Round(i.Current, 1));

		/// <summary>
		/// Temperature, °C
		/// </summary>
		public static readonly ValueConverter Temperature = new ValueConverter("Temperature, °C", i => Math.Round(i.Temperature, 1));

		public static readonly ValueConverter MotorTemperature =
			new ValueConverter("Motor temperature, °C", i => Math.Round(i.MotorTemperature, 1));

		/// <summary>Every value of a log item, in the order the axis lists offer them.</summary>
		public static readonly ValueConverter[] All = { Time, Rpm, Throttle, VoltageInput, Current, Temperature, MotorTemperature };

		/// <summary>
		/// Instantiates the new instance of ValueConverter with a given name and converter.
		/// </summary>
		/// <param name="name">Name for the converter.</param>
		/// <param name="converter">Converter to use.</param>
		public ValueConverter(string name, Func<LogItem, double> converter)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");
			if (converter == null)
				throw new ArgumentNullException("converter");
			Name = name;
			Convert = converter;
		}

		/// <summary>
		/// Converter's name
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Converter to use. Uses a function from LogItem item to double.
		/// </summary>
		public Func<LogItem, double> Convert { get; private set; }

		/// <summary>
		/// Native ToString
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
