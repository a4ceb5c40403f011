/*
 * Stores integer start and end bounds for X and Y; the ScaledPoint constructor takes the raw
 * scaled coordinates of two corners, and only the X bounds are exposed.
 */
namespace Routing
{
	internal struct IntRect
	{
		private int startX;

		private int endX;

		private int startY;

		private int endY;

		public IntRect(int startX, int endX, int startY, int endY)
		{
			this.startX = startX;
			this.endX = endX;
			this.startY = startY;
			this.endY = endY;
		}

		public IntRect(ScaledPoint start, ScaledPoint end)
			: this(start.RawX, end.RawX, start.RawY, end.RawY)
		{
		}

		public int StartX
		{
			get
			{
				return startX;
			}
		}

		public int EndX
		{
			get
			{
				return endX;
			}
		}
	}
}
