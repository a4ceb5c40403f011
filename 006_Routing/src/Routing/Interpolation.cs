/*
 * Linearly interpolates, or extrapolates, y at x through (x0, y0) and (x1, y1); when x0 equals x1
 * it returns the mean of y0 and y1.
 */
namespace Routing {
  internal static class Interpolation {
    public static double Interpolate(double x0, double x1, double x, double y0, double y1) {
      if (!(System.Math.Abs(x1 - x0) < double.Epsilon)) {
        return y0 + (x - x0) / (x1 - x0) * (y1 - y0);
      }
      return (y0 + y1) / 2d;
    }
  }
}
