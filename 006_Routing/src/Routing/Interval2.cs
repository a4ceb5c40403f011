/*
 * Immutable min/max pair that the solvers attach to RootSolverException to report the interval
 * involved.
 */
namespace Routing
{
	internal struct Interval2
	{
		private readonly double _min;
		private readonly double _max;

		public Interval2(double min, double max)
		{
			_min = min;
			_max = max;
		}

		public double Min => _min;

		public double Max => _max;
	}
}
