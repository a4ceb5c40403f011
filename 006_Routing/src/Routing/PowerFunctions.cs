/*
 * Raises a double to the powers two through six by repeated multiplication, with Fourth and Sixth
 * composing Square and Cube; ThrustPolynomial takes its powers from these.
 */
namespace Routing {
  internal static class PowerFunctions {
    public static double Square(double a) {
      return a * a;
    }
    public static double Cube(double a) {
      return a * a * a;
    }
    public static double Fifth(double a) {
      return a * a * a * a * a;
    }
    public static double Sixth(double a) {
      return Cube(Square(a));
    }
    public static double Fourth(double a) {
      return Square(Square(a));
    }
  }
}
