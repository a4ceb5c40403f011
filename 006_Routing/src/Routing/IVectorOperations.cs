/*
 * Abstracts box geometry over a point struct: containment, clamping, centers, overlap, corners,
 * expansion and conversion between points and x/y doubles.
 */
using System;
using System.Runtime.InteropServices;

namespace Routing
{
	[ComVisible(false)]
	internal interface IVectorOperations<TPoint> where TPoint : struct
	{
		/// <summary>
		/// Points pass as in-references, so large structs are read without copying.
		/// </summary>
		bool IsInside(in TPoint min, in TPoint max, in TPoint point);

		void ClampToBox(in TPoint min, in TPoint max, ref TPoint point);

		void ClampToBox(in TPoint min, in TPoint max, TPoint[] points);

		void Decompose(in TPoint point, out double x, out double y);

		void Split(out TPoint start, out TPoint end, ReadOnlySpan<TPoint> corners);

		TPoint Center(in TPoint start, in TPoint end);

		bool Overlaps(in TPoint firstMin, in TPoint firstMax, in TPoint secondMin, in TPoint secondMax);

		void GetOtherCorners(in TPoint first, in TPoint second, out TPoint third, out TPoint fourth);

		Envelope<TPoint> Expand(in TPoint min, in TPoint max, in TPoint margin);

		void Compose(double x, double y, out TPoint point);
	}
}
