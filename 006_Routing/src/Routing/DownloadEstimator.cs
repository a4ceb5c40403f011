namespace Routing
{
	using System;
	using System.Diagnostics;
	using System.Globalization;

	/// <summary>
	/// Estimates the time left from the rate since the estimator was made.
	/// </summary>
	internal class DownloadEstimator
	{
		private readonly Stopwatch _watch = Stopwatch.StartNew();

		/// <summary>
		/// Empty until something is done.
		/// </summary>
		public string FormatEstimate(int done, int total)
		{
			if (done <= 0)
			{
				return string.Empty;
			}
			TimeSpan left = TimeSpan.FromTicks(_watch.Elapsed.Ticks / done * Math.Max(total - done, 0));
			return left.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
		}
	}
}
