/*
 * Holds a single-precision two-dimensional offset, set directly or as end minus start of two
 * FloatPoint values; DeltaX and DeltaY just read X and Y.
 */
using System;
using System.Globalization;

namespace Routing
{
	internal struct FloatVector
	{
		public float X;

		public float Y;

		public FloatVector(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// End comes first: start (1,2) and end (4,6) give (3,4).
		/// </summary>
		public FloatVector(FloatPoint end, FloatPoint start)
		{
			X = end.X - start.X;
			Y = end.Y - start.Y;
		}

		public float DeltaX
		{
			get
			{
				return X;
			}
		}

		public float DeltaY
		{
			get
			{
				return Y;
			}
		}

		public override string ToString()
		{
			return X.ToString(StringHeap.ReadString(1585), (IFormatProvider)CultureInfo.InvariantCulture) + StringHeap.ReadString(1590) + Y.ToString(StringHeap.ReadString(1585), (IFormatProvider)CultureInfo.InvariantCulture);
		}
	}
}
