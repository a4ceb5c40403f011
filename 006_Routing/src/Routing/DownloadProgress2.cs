/*
 * Holds the counters of a chart cell download. Code in the same assembly sets them through
 * internal setters, while outside callers can only read them. It also derives a completed
 * fraction, a time estimate and a summary line from those counters.
 */
using System;

namespace Routing
{
	internal class DownloadProgress2
	{
        private int totalCells;
        private long totalBytes;
        private int cellsDownloaded;
        private long bytesDownloaded;
        private int cellsInstalled;
        private int baseCellsInstalled;
        private int updateCellsInstalled;
        private long bytesDownloadedPerSecond;

		public int TotalCells
		{
			get 
			{
				return this.totalCells;
			}
			internal set
			{
				this.totalCells = value;
			}
		}

		public long TotalBytes
		{
			get 
			{
				return this.totalBytes;
			}
			internal set
			{
				this.totalBytes = value;
			}
		}

		public int CellsDownloaded
		{
			get 
			{
				return this.cellsDownloaded;
			}
			internal set
			{
				this.cellsDownloaded = value;
			}
		}

		public long BytesDownloaded
		{
			get 
			{
				return this.bytesDownloaded;
			}
			internal set
			{
				this.bytesDownloaded = value;
			}
		}

		public int CellsInstalled
		{
			get 
			{
				return this.cellsInstalled;
			}
			internal set
			{
				this.cellsInstalled = value;
			}
		}

		public int BaseCellsInstalled
		{
			get 
			{
				return this.baseCellsInstalled;
			}
			internal set
			{
				this.baseCellsInstalled = value;
			}
		}

		public int UpdateCellsInstalled
		{
			get 
			{
				return this.updateCellsInstalled;
			}
			internal set
			{
				this.updateCellsInstalled = value;
			}
		}

		public long BytesDownloadedPerSecond
		{
			get 
			{
				return this.bytesDownloadedPerSecond;
			}
			internal set
			{
				this.bytesDownloadedPerSecond = value;
			}
		}

		/// <summary>
		/// Fraction of bytes received, so 250 of 1000 bytes gives 0.25; zero total bytes returns 0
		/// rather than dividing by zero.
		/// </summary>
		public double Progress
		{
			get
			{
				if (this.TotalBytes == 0L)
				{
					return 0.0;
				}
				return (double)this.BytesDownloaded / (double)this.TotalBytes;
			}
		}

		/// <summary>
		/// Bytes still to fetch divided by the current rate, so 750 remaining bytes at 50 bytes per
		/// second gives 15 seconds; a zero rate returns zero instead of an endless span.
		/// </summary>
		public TimeSpan EstimatedTimeRemaining
		{
			get
			{
				if (this.BytesDownloadedPerSecond == 0L)
				{
					return TimeSpan.Zero;
				}
				return TimeSpan.FromSeconds((double)(this.TotalBytes - this.BytesDownloaded) / (double)this.BytesDownloadedPerSecond);
			}
		}

		/// <summary>
		/// The rate is shown after integer division by 1024, so 3000 bytes per second prints as 2
		/// KB/s.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Cells: {0}, Downloaded {1}, Installed {2}, {3} KB/s", new object[]
			{
				this.TotalCells,
				this.CellsDownloaded,
				this.CellsInstalled,
				this.BytesDownloadedPerSecond / 1024L
			});
		}
	}
}
