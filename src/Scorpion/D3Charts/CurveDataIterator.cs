using System.Windows;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Scorpion.D3Charts
{
	/// <summary>
	/// Sets current point to X=index and Y=value
	/// </summary>
	public class CurveDataIterator : IPointEnumerator
	{
		private readonly CurveData _data;
		private int _currentIndex = -1;

		/// <summary>Creates an instance of CurveDataIterator </summary>
		/// <param name="data">Data source on which new iterator runs</param>
		public CurveDataIterator(CurveData data)
		{
			_data = data;
			_currentIndex = -1;
		}

		/// <summary>Switches to the next point</summary>
		/// <returns>true if success, false if not (the end of collection)</returns>
		public bool MoveNext()
		{
			// The bound is read from the current curve on every call, so a curve swapped
			// mid-iteration changes where iteration ends.
			if (_currentIndex < _data.Curve.Length - 1)
			{
				_currentIndex++;
				return true;
			}
			return false;
		}

		/// <summary>Sets current point's coordinates as X=index Y=value</summary>
		/// <param name="p">Point to setup</param>
		public void GetCurrent(ref Point p)
		{
			// X is the sample index and Y its value, so a curve of length 5 plots at X = 0..4.
			p.X = _currentIndex;
			p.Y = _data.Curve[_currentIndex];
		}

		/// <summary>It is actually stub</summary>
		/// <param name="target">Dependency object on which we can apply mappings</param>
		public void ApplyMappings(DependencyObject target)
		{
		}

		/// <summary>Resets the current position</summary>
		public void Dispose()
		{
			// Dispose sets the position to 0, not -1, so reusing this iterator would skip the
			// first sample.
			_currentIndex = 0;
		}
	}
}
