/*
 * Builds a natural cubic spline through the given points and evaluates it at any x. The
 * constructor solves once for per-node coefficients and stores them in _splines. Calculate then
 * finds the segment that holds x by binary search. It evaluates that segment's cubic around the
 * segment's right-hand node, and no state changes after construction.
 */
using System;

namespace Scorpion.Lib
{
    /// <summary>
    /// Cubic Spline Interpolation class
    /// </summary>
    public class CubicSplineInterpolation
    {
        #region Fields
        #region Private
        /// <summary>
        /// Spline tuple
        /// </summary>
        private struct SplineTuple
        {
            /// <summary>
            /// a holds the node's Y value. b, c and d are the first, second and third derivatives
            /// of the segment ending at this node's x, in the Taylor form Calculate evaluates.
            /// </summary>
            public double a;

            public double b;

            public double c;

            public double d;

            public double x;
        }

        /// <summary>
        /// Spline tuples
        /// </summary>
        private SplineTuple[] _splines;
        #endregion
        #endregion

        #region Constructors
        #region Public
        /// <summary>
        /// Constructor for Cubic Spline Interpolation calculate class
        /// </summary>
        /// <param name="sourceValues">Source values</param>
        public CubicSplineInterpolation(Point2D[] sourceValues)
        {
            if (sourceValues == null)
            {
                throw new ArgumentNullException("sourceValues");
            }

            buildSpline(sourceValues);
        }
        #endregion
        #endregion

        #region Methods
        #region Private
        /// <summary>
        /// Build of spline
        /// </summary>
        /// <param name="points">Input points</param>
        private void buildSpline(Point2D[] points)
        {
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }

            // Points are expected in strictly increasing X order, at least two of them.
            int count = points.Length;
            _splines = new SplineTuple[count];

            for (int i = 0; i < count; ++i)
            {
                _splines[i].x = points[i].X;
                _splines[i].a = points[i].Y;
            }

            // The natural boundary condition sets the second derivative to zero at both ends.
            _splines[0].c = _splines[count - 1].c = 0.0F;

            double[] alpha = new double[count - 1];
            double[] beta = new double[count - 1];

            alpha[0] = beta[0] = 0.0F;

            // This forward sweep solves the tridiagonal system h_i c_(i-1) + 2(h_i + h_(i+1)) c_i
            // + h_(i+1) c_(i+1) = F_i, keeping c_i = alpha_i c_(i+1) + beta_i. For example, with
            // (0,0),(1,1),(2,0): F = -12, z = 4, alpha[1] = -0.25 and beta[1] = -3.
            for (int i = 1; i < count - 1; ++i)
            {
                double hi = points[i].X - points[i - 1].X;
                double hi1 = points[i + 1].X - points[i].X;
                double A = hi;
                double B = 2.0F * (hi + hi1);
                double C = hi1;
                double F = 6 * ((points[i + 1].Y - points[i].Y) / hi1 - (points[i].Y - points[i - 1].Y) / hi);
                double z = (A * alpha[i - 1] + B);

                alpha[i] = -C / z;
                beta[i] = (F - A * beta[i - 1]) / z;
            }

            // Back substitution starts from c[count-1] = 0; in the example c[1] = -3.
            for (int i = count - 2; i > 0; --i)
            {
                _splines[i].c = alpha[i] * _splines[i + 1].c + beta[i];
            }

            // In the example this gives d[1] = -3, b[1] = 0, d[2] = 3 and b[2] = -1.5.
            for (int i = count - 1; i > 0; --i)
            {
                double hi = points[i].X - points[i - 1].X;
                _splines[i].d = (_splines[i].c - _splines[i - 1].c) / hi;
                _splines[i].b = hi * (2.0F * _splines[i].c + _splines[i - 1].c) / 6.0F + (points[i].Y - points[i - 1].Y) / hi;
            }
        }
        #endregion
        
        #region Public
        /// <summary>
        /// Calculate function
        /// </summary>
        /// <param name="x">Parameter x</param>
        /// <returns>Calculate value</returns>
        public double Calculate(double x)
        {
            if (_splines == null)
            {
                return Double.NaN;
            }

            int x_size = _splines.Length;

            var s = new SplineTuple();

            // Below the first node, the first segment's cubic (stored at index 1) is extrapolated;
            // above the last node, the last segment's cubic is.
            if (x <= _splines[0].x)
            {
                s = _splines[1];
            }
            else if (x >= _splines[x_size - 1].x)
            {
                s = _splines[x_size - 1];
            }
            else
            {
                int i = 0, j = x_size - 1;

                // The loop keeps x_i < x <= x_j until i and j are adjacent, so j ends up naming
                // the segment's right node.
                while (i + 1 < j)
                {
                    int k = i + (j - i) / 2;

                    if (x <= _splines[k].x)
                    {
                        j = k;
                    }
                    else
                    {
                        i = k;
                    }
                }

                s = _splines[j];
            }

            double dx = x - s.x;

            // For example, x = 0.5 picks node 1 with dx = -0.5, giving 1 + (0 + (-1.5 +
            // 0.25)(-0.5))(-0.5) = 0.6875.
            return s.a + (s.b + (s.c / 2.0f + s.d * dx / 6.0f) * dx) * dx;
        }
        #endregion
        #endregion
    }
}
