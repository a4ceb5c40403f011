/*
 * Returns a value's square or cube by repeated multiplication.
 */
namespace Routing
{
	internal static class Powers
	{
		public static double Square(double value)
		{
			return value*value;
		}

		public static double Cube(double value)
		{
			return value*value*value;
		}
	}
}
