using System;
using System.Linq;

namespace Scorpion.Lib
{
    /// <summary>
    /// Lagrange Interpolation class
    /// </summary>
    public class LagrangeInterpolation
    {
        #region Fields
        /// <summary>
        /// Source values
        /// </summary>
        private readonly Point2D[] _sourceValues;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for Lagrange Interpolation calculate class
        /// </summary>
        /// <param name="sourceValues">Source values</param>
        public LagrangeInterpolation(Point2D[] sourceValues)
        {
            if (sourceValues == null)
            {
                throw new ArgumentNullException("sourceValues");
            }

            // The array is kept by reference, so later changes by the caller alter the results.
            _sourceValues = sourceValues;
        }

        #endregion

        #region Methods
        #region Private
        /// <summary>
        /// Calculate of base value
        /// </summary>
        /// <param name="x">Parameter x</param>
        /// <param name="i">i</param>
        /// <returns>Base value</returns>
        private double calcBase(double x, int i)
        {
            // The basis polynomial for point i is the product of (x - xj) / (xi - xj) over all j
            // other than i. Two points with the same X give a division by zero.
            return _sourceValues.Where((t, j) => j != i).Aggregate(1.0, (current, t) => current * ((x - t.X) / (_sourceValues[i].X - t.X)));
        }
        #endregion

        #region Public
        /// <summary>
        /// Calculate function
        /// </summary>
        /// <param name="x">Parameter x</param>
        /// <returns>Clculate value</returns>
        public double Calculate(double x)
        {
            // Each call costs O(n^2) and rebuilds every basis polynomial. For example, points
            // (0,1) and (2,3) give 1*(x-2)/(-2) + 3*x/2, which is 2 at x = 1. An empty array
            // returns 0.
            return _sourceValues.Select((t, i) => t.Y * calcBase(x, i)).Sum();
        }
        #endregion
        #endregion
    }
}
