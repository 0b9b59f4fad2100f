/*
 * Draws a reference curve computed from CurveFactor and CurveNorm and overlays an editable custom
 * curve whose values are held by a CurveData wrapper around CustomCurve. Draggable points bound to
 * that wrapper let the user reshape the custom curve. Moving any point sets IsCustomCurve, and
 * from then on rebuilding the reference curve no longer overwrites the custom values. Changes to
 * the dependency properties arrive through static change handlers that rebuild or rebind the
 * curves, and ResetCustomCurve forces the custom curve back onto the reference curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Scorpion.D3Charts;

namespace Scorpion.Controls.Configurations
{
	public partial class CurveControl
	{
		#region Static

		/// <summary>
		/// Changing CurveFactor or IsCustomCurve reruns buildCurve through curveChanged.
		/// </summary>
		public static DependencyProperty CurveFactorProperty =
			DependencyProperty.Register("CurveFactor", 
			typeof(Int16), 
			typeof(CurveControl),
			new FrameworkPropertyMetadata((Int16) 0, FrameworkPropertyMetadataOptions.None, 
				curveChanged));

		public static DependencyProperty CurveNormProperty =
			DependencyProperty.Register("CurveNorm",
			typeof(float),
			typeof(CurveControl),
			new FrameworkPropertyMetadata(100f, FrameworkPropertyMetadataOptions.None,
				curveNormChanged));

		public static DependencyProperty IsCustomCurveProperty =
			DependencyProperty.Register("IsCustomCurve",
			typeof(Boolean),
			typeof(CurveControl),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
				curveChanged));

		public static DependencyProperty CustomCurveProperty =
			DependencyProperty.Register("CustomCurve",
			typeof(Curve),
			typeof(CurveControl),
			new FrameworkPropertyMetadata(new Curve(), FrameworkPropertyMetadataOptions.None,
				customCurveChanged));

		#endregion

		#region Private members

		/// <summary>
		/// Reference curve, refilled with 101 points for x = 0 to 100 on every rebuild.
		/// </summary>
		private readonly ObservableDataSource<Point> _source;
		/// <summary>
		/// Feeds the second line graph; every draggable point reads and writes its values through
		/// this wrapper.
		/// </summary>
		private readonly CurveData _customCurve;
		private readonly LineGraph _curveGraph;

		#endregion

		public CurveControl()
		{
			InitializeComponent();

			_source = new ObservableDataSource<Point>();
			_source.SetXYMapping(p => p);
			curveChart.AddLineGraph(_source, Properties.Settings.Default.FactorCurveColor, 2, Properties.Resources.ByFactor);
			curveChart.Children.Add(new CursorCoordinateGraph());
			curveChart.Children.Remove(curveChart.MouseNavigation);

			_customCurve = new CurveData(CustomCurve, curveChart, Dispatcher, this);
			_curveGraph = curveChart.AddLineGraph(_customCurve, Properties.Settings.Default.CustomCurveColor, 2, Properties.Resources.Active);

			curveChart.PreviewMouseDoubleClick += curveChart_PreviewMouseDoubleClick;
			
			// Eleven anchor points at x = 0, 10, …, 100; ResetCustomCurve keeps only indexes
			// divisible by 10.
			for (int i = 0; i <= 100; i += 10)
			{
				var point = new YDraggablePoint(i, _customCurve);
				point.PointMoved += curvePoint_PointMoved;
				point.PointRemoved += curvePoint_PointRemoved;
				curveChart.Children.Add(point);
			}

			// Needed here because the property callbacks do not fire for default values, and it
			// must run after _customCurve exists, since buildCurve writes to it.
			buildCurve();
		}

		#region Public

		public short CurveFactor
		{
			get { return (short) GetValue(CurveFactorProperty); }
			set { SetValue(CurveFactorProperty, value); }
		}

		public float CurveNorm
		{
			get { return (float) GetValue(CurveNormProperty); }
			set { SetValue(CurveNormProperty, value); }
		}

		public Boolean IsCustomCurve
		{
			get { return (Boolean) GetValue(IsCustomCurveProperty); }
			set { SetValue(IsCustomCurveProperty, value); }
		}

		public Curve CustomCurve
		{
			get { return (Curve) GetValue(CustomCurveProperty); }
			set { SetValue(CustomCurveProperty, value); }
		}

		#endregion

		#region Private

		private void bindCustomCurve()
		{
			_customCurve.Curve = CustomCurve;
		}

		private void buildCurve()
		{
			var curve = new List<Point>();

			// Geometric curve with r = 1 + factor/1000, and a chosen so y(0) = 0 and y(100) =
			// CurveNorm. For factor 10 and norm 100: r = 1.01, r^100 ≈ 2.705, a ≈ 58.66, y(50) ≈
			// 58.66 × (1.6446 − 1) ≈ 37.8.
			if (CurveFactor != 0)
			{
				for (double x = 0; x <= 100; x++)
				{
					float r = 1 + CurveFactor / 1000f;
					var a = -CurveNorm / (1 - Math.Pow(r, 100));
					var y = (a * Math.Pow(r, x) - a);

					curve.Add(new Point(x, y));
				}
			}
			else
			{
				// A factor of 0 gives r = 1, which would divide by zero above, so a straight line
				// is used instead. For norm 80, x = 50 gives 40.
				for (double x = 0; x <= 100; x++)
				{
					curve.Add(new Point(x, x / (100f / CurveNorm)));
				}
			}

			_source.Collection.Clear();
			_source.AppendMany(curve);

			// An edited curve keeps its values; only an unedited one follows the reference curve.
			if (!IsCustomCurve)
			{
				_customCurve.Curve.SetSource(curve.Select(p => (float) p.Y).ToArray());
			}
		}

		/// <summary>
		/// Same computation as buildCurve, but it overwrites the custom curve even when it is
		/// marked custom, and it leaves IsCustomCurve unchanged.
		/// </summary>
		public void ResetCustomCurve()
		{
			var curve = new List<Point>();

			if (CurveFactor != 0)
			{
				for (double x = 0; x <= 100; x++)
				{
					float r = 1 + CurveFactor / 1000f;
					var a = -CurveNorm / (1 - Math.Pow(r, 100));
					var y = (a * Math.Pow(r, x) - a);

					curve.Add(new Point(x, y));
				}
			}
			else
			{
				for (double x = 0; x <= 100; x++)
				{
					curve.Add(new Point(x, x / (100f / CurveNorm)));
				}
			}

			_source.Collection.Clear();
			_source.AppendMany(curve);

			_customCurve.Curve.SetSource(curve.Select(p => (float)p.Y).ToArray());

			YDraggablePoint[] points = curveChart.Children.OfType<YDraggablePoint>().Where(p => p.BindIndex % 10 != 0).ToArray();
			foreach (YDraggablePoint point in points)
			{
				curveChart.Children.Remove(point);
			}
		}

		#endregion

		#region Event handlers

		private void curvePoint_PointMoved(object sender, EventArgs eventArgs)
		{
			// Marking the curve custom stops later rebuilds from overwriting the dragged values.
			IsCustomCurve = true;
		}

		private void curvePoint_PointRemoved(object sender, EventArgs e)
		{
			YDraggablePoint point = (YDraggablePoint)sender;
			// The endpoints at 0 and 100 cannot be removed. Handlers are detached before the point
			// leaves the chart.
			if (point.BindIndex != 0 && point.BindIndex != 100)
			{
				point.PointMoved -= curvePoint_PointMoved;
				point.PointRemoved -= curvePoint_PointRemoved;
				curveChart.Children.Remove(point);

				buildCurve();
			}
		}

		private void curveChart_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Plotter2D plotter = (Plotter2D)_curveGraph.Plotter;

			// The mouse position is turned into data coordinates and x is rounded to a curve
			// index. A click at (42.6, 35) gives index 43, and a point is added there only if
			// curve[43] lies within 10 of 35 and no point already has that index.
			var p = e.GetPosition(plotter.ViewportPanel).ScreenToData(plotter.Viewport.Transform);
			int index = (int)Math.Round(p.X);
			if (index >= 0 && index <= 100 && Math.Abs(_customCurve.Curve[index] - p.Y) < 10)
			{
				if (curveChart.Children.Where(node => node is YDraggablePoint).Cast<YDraggablePoint>().Count(point => point.BindIndex == index) == 0)
				{
					var point = new YDraggablePoint(index, _customCurve);
					point.PointMoved += curvePoint_PointMoved;
					point.PointRemoved += curvePoint_PointRemoved;
					curveChart.Children.Add(point);

					e.Handled = true;
				}
			}

			// A double-click that does not add a point refits the view instead.
			if (!e.Handled)
			{
				curveChart.FitToView();
			}
		}

		#endregion

		#region Change handlers

		private static void curveNormChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			CurveControl control = (CurveControl) sender;

			// Runs first so an unedited curve already follows the new norm; the rescale below then
			// applies only to an edited curve.
			control.buildCurve();

			// A custom curve is rescaled by the ratio of the new norm to the old. For example, 100
			// to 80 multiplies each point by 0.8. From an old value of 0 there is no ratio, so the
			// curve is kept as it is.
			if (control.IsCustomCurve && (float) e.OldValue != 0)
			{
				float k = (float) e.NewValue/(float) e.OldValue;
				control._customCurve.Curve.SetSource(control._customCurve.Curve.Select(i => i*k).ToArray());
			}
		}

		private static void curveChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			CurveControl control = (CurveControl)sender;

			control.buildCurve();
		}

		private static void customCurveChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			CurveControl control = (CurveControl)sender;

			// A new CustomCurve object is only drawn once the wrapper points at it.
			control.bindCustomCurve();
		}

		#endregion
	}
}
