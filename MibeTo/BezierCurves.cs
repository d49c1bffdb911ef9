/*
 * Enumerates curve degrees: straight line, quadratic and cubic Bézier segments.
 */
namespace MibeTo
{
   public enum BezierCurves
   {
       Line,
       Quadratic,
       Cubic
   }
}
