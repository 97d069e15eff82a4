// Stand-in: the members of alglib.spline1d (version-2 API) that the program calls;
// MathNet.Numerics builds and evaluates the splines.
using MathNet.Numerics.Interpolation;

namespace alglib
{
  public class spline1d
  {
    /// <summary>
    /// A built spline (a struct, as callers start it with default(...) and pass it by ref).
    /// </summary>
    public struct spline1dinterpolant
    {
      internal IInterpolation m_Spline;
    }

    /// <summary>
    /// Cubic spline through the first n points. Boundary type 1 means the first derivative
    /// is given (boundl/boundr), 2 the second derivative, 0 a parabolically terminated end.
    /// </summary>
    public static void spline1dbuildcubic(double[] x, double[] y, int n, int boundltype, double boundl, int boundrtype, double boundr, ref spline1dinterpolant c)
    {
      c.m_Spline = CubicSpline.InterpolateBoundaries(Take(x, n), Take(y, n),
        Boundary(boundltype), boundl, Boundary(boundrtype), boundr);
    }

    /// <summary>
    /// Akima spline through the first n points (n >= 5).
    /// </summary>
    public static void spline1dbuildakima(double[] x, double[] y, int n, ref spline1dinterpolant c)
    {
      c.m_Spline = CubicSpline.InterpolateAkima(Take(x, n), Take(y, n));
    }

    /// <summary>
    /// Value of the spline at x (outside the points the end pieces are extended).
    /// </summary>
    public static double spline1dcalc(ref spline1dinterpolant c, double x)
    {
      return c.m_Spline.Interpolate(x);
    }

    private static SplineBoundaryCondition Boundary(int type)
    {
      if (type == 1)
        return SplineBoundaryCondition.FirstDerivative;
      if (type == 2)
        return SplineBoundaryCondition.SecondDerivative;
      return SplineBoundaryCondition.ParabolicallyTerminated;
    }

    private static double[] Take(double[] a, int n)
    {
      double[] r = new double[n];
      System.Array.Copy(a, r, n);
      return r;
    }
  }
}
