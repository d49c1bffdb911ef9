using System;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// A Bézier curve through control points, sampled at evenly spaced parameters: spreads a cost along
    /// the shape of a spending curve.
    /// </summary>
    public class BezierCurve
    {
        /// <summary>
        /// Samples the curve of the control points <paramref name="b"/> (x0, y0, x1, y1, …) at
        /// <paramref name="cpts"/> evenly spaced parameters from 0 to 1, writing the points to
        /// <paramref name="p"/> (x0, y0, x1, y1, …).
        /// </summary>
        public void Bezier2D(double[] b, int cpts, double[] p)
        {
            // Degree of the curve: 4 control points (8 doubles) give n = 3, a cubic. p must hold 2
            // × cpts values.
            int n = b.Length / 2 - 1;
            // With cpts 1 the only sample is t = 0, the first control point. With cpts 0 nothing
            // is written.
            double step = cpts > 1 ? 1.0 / (cpts - 1) : 0;
            for (int k = 0; k < cpts; k++)
            {
                // Min keeps rounding in k × step from pushing t past 1.
                double t = Math.Min(1.0, k * step);
                double x = 0, y = 0;
                for (int i = 0; i <= n; i++)
                {
                    double basis = binomial(n, i) * Math.Pow(t, i) * Math.Pow(1 - t, n - i);
                    x += basis * b[2 * i];
                    y += basis * b[2 * i + 1];
                }
                p[2 * k] = x;
                p[2 * k + 1] = y;
            }
        }

        /// <summary>
        /// Binomial coefficient built multiplicatively: n 3, i 2 gives 1·2/1 = 2, then 2·3/2 = 3.
        /// </summary>
        private static double binomial(int n, int i)
        {
            double result = 1;
            for (int j = 1; j <= i; j++)
                result = result * (n - i + j) / j;
            return result;
        }
    }
}
