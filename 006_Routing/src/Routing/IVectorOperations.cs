using System;
using System.Runtime.InteropServices;

namespace Routing
{
	/// <summary>
	/// Points are passed with in, so struct points are read without copying.
	/// </summary>
	[ComVisible(false)]
	internal interface IVectorOperations<TPoint> where TPoint : struct
	{
		bool IsInside(in TPoint point, in TPoint first, in TPoint second);

		void Accumulate(in TPoint first, in TPoint second, ref TPoint result);

		void Accumulate(in TPoint first, in TPoint second, TPoint[] points);

		void ToPolar(in TPoint point, out double angle, out double length);

		/// <summary>
		/// Takes a ReadOnlySpan, so callers can pass an array or a slice of one.
		/// </summary>
		void Split(out TPoint first, out TPoint second, ReadOnlySpan<TPoint> points);

		TPoint Difference(in TPoint first, in TPoint second);

		bool IsCollinear(in TPoint first, in TPoint second, in TPoint third, in TPoint fourth);

		void Intersect(in TPoint first, in TPoint second, out TPoint lower, out TPoint upper);

		Envelope<TPoint> Blend(in TPoint first, in TPoint second, in TPoint third);

		void Compose(double angle, double length, out TPoint result);
	}
}
