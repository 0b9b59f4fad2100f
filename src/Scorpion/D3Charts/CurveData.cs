using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Scorpion.Controls.Configurations;
using Scorpion.Lib;

namespace Scorpion.D3Charts
{
	/// <summary>
	/// Represents CurveControl data source for the ChartPlotter.
	/// </summary>
	/// <remarks>
	/// This class encapsulates technical details of populating ChartPlotter
	/// with points.
	/// </remarks>
	public class CurveData: IPointDataSource
	{
		private Curve _curve;
		private readonly Dispatcher _windowDispatcher;
		private readonly ChartPlotter _plotter;
		private readonly CurveControl _curveControl;
		/// <summary>
		/// Creates an instance of CurveData.
		/// </summary>
		/// <param name="curve">A math model which takes its values from.</param>
		public CurveData(Curve curve, ChartPlotter plotter, Dispatcher windowDispatcher, CurveControl curveControl)
		{
			if (curve == null)
				throw new ArgumentNullException("curve");
			if (plotter == null)
				throw new ArgumentNullException("plotter");
			Curve = curve;
			_plotter = plotter;
			_windowDispatcher = windowDispatcher;
			_curveControl = curveControl;
		}

		/// <summary>
		/// An event is provoked when this source's data is changed (so the plotter knows the need to update visual representation)
		/// </summary>
		public event EventHandler DataChanged;
		private void OnDataChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Handlers are invoked synchronously on the window dispatcher, so curve changes from
			// any thread reach the plotter on the UI thread.
			if (DataChanged != null)
				_windowDispatcher.Invoke(
					delegate
					{
						DataChanged(sender, e);
					});
		}

		/// <summary>
		/// Represents a mathematical model that generates points for a geometrical figure.
		/// </summary>
		public Curve Curve
		{
			get { return _curve; }
			set
			{
				// A null curve is ignored, so the property keeps the previous non-null curve and
				// its subscription.
				if (value != null)
				{
					// Unsubscribing from the old curve keeps replaced curves from raising
					// DataChanged on this source.
					if (_curve != null)
						_curve.Changed -= CurveOnChanged;
					_curve = value;
					if (_curve != null)
						_curve.Changed += CurveOnChanged;
					OnDataChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				}
			}
		}

		void CurveOnChanged(object sender, EventArgs eventArgs)
		{
			OnDataChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Gets an enumerator of IPointEnumerator(Point) to iterate over data points.
		/// A new CurveDataIterator instance is returned every time.
		/// </summary>
		/// <param name="context">Dependency object on which you can apply mappings (to convert X to plotter units).</param>
		/// <returns>New instance of CurveDataIterator as IPointEnumerator.</returns>
		public IPointEnumerator GetEnumerator(DependencyObject context)
		{
			return new CurveDataIterator(this);
		}

		/// <summary>
		/// Clamps the edited value into [0, CurveNorm], then refits the whole curve by cubic spline
		/// through the points that currently have a draggable handle on the plotter.
		/// </summary>
		public void SetCurveValue(int index, float value)
		{
			if(value < 0)
				value = 0.0f;
			if(value > _curveControl.CurveNorm)
				value = _curveControl.CurveNorm;
			Curve[index] = value;
			// Only indexes bound to YDraggablePoint children act as spline knots; every other
			// sample is overwritten by the interpolation.
			int[] pointIndexes = _plotter.Children
				.Where(p => p is YDraggablePoint)
				.Cast<YDraggablePoint>()
				.Select(p => p.BindIndex).ToArray();
			// Knots are built from the curve after the edit at index, so the dragged value is one
			// of them when its index has a handle.
			CubicSplineInterpolation spline = new CubicSplineInterpolation(
				Curve.Select((v, i) => new Point2D(i, v)).Where(p => pointIndexes.Contains((int)p.X)).ToArray());
			for (int i = 0; i < Curve.Length; i++)
			{
				float interpolated = (float)spline.Calculate(i);
				// The spline can overshoot between knots, so each interpolated value is clamped to
				// the same [0, CurveNorm] range as the edited value.
				if(interpolated > _curveControl.CurveNorm)
					interpolated = _curveControl.CurveNorm;
				if (interpolated < 0.0)
					interpolated = 0.0f;
				Curve[i] = interpolated;
			}
			// One Reset is raised after all samples are rewritten, in addition to any the curve
			// itself raises.
			OnDataChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
