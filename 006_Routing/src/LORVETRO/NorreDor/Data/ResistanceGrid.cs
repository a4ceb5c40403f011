/*
 * Stores precomputed resistance results on a regular three-axis grid of mean draught, trim and
 * speed, kept in one flat list. Each axis is described by its first value, its step and its count.
 * The Get methods turn an index into an axis value, or an axis value into the lower index that
 * surrounds it.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
	[Serializable]
	[ComVisible(false)]
	public class ResistanceGrid
	{
		public ResistanceGrid() {
			Data = new System.Collections.ObjectModel.Collection<ResistanceGridData>();
		}

		public long Id { get; set; }


		#region GridData

		// number of values per dimension
		public int MeanDraughtCount { get; set; }
		public int TrimCount { get; set; }
		public int SpeedCount { get; set; }
		// eg. increments per dimension
		public double MeanDraughtIncrement { get; set; }
		public double TrimIncrement { get; set; }
		public double SpeedIncrement { get; set; }
		// eg. first values per dimension
		public double MeanDaughtFirst { get; set; }
		public double TrimFirst { get; set; }
		public double SpeedFirst { get; set; }


		public System.Collections.ObjectModel.Collection<ResistanceGridData> Data { get; set; }
		#endregion

		/// <summary>
		/// Speed changes fastest, then draught, then trim. With MeanDraughtCount 3 and SpeedCount
		/// 4, indices (t 2, trim 1, v 3) map to (1*3+2)*4+3 = 23. Data must hold
		/// MeanDraughtCount*TrimCount*SpeedCount entries in this order.
		/// </summary>
		public ResistanceGridData this[int tIdx, int trimIdx, int vIdx] {
			get {
				// Each index must lie between 0 and its count minus 1; only these bounds are
				// checked, not the length of Data.
				if (tIdx < 0 || trimIdx < 0 || vIdx < 0 || tIdx > (MeanDraughtCount - 1) || trimIdx > (TrimCount - 1) || vIdx > (SpeedCount - 1)) {
					throw new ArgumentException("Index not in range");
				}
				return Data[(trimIdx * MeanDraughtCount + tIdx) * SpeedCount + vIdx];
			}
		}

		/// <summary>
		/// Axis value at an index: the first value plus the index times the step.
		/// </summary>
		public double GetMeanDraught(int tIdx) {
			return MeanDaughtFirst + tIdx * MeanDraughtIncrement;
		}
		public double GetTrim(int trimIdx) {
			return TrimFirst + trimIdx * TrimIncrement;
		}
		public double GetSpeed(int vIdx) {
			return SpeedFirst + vIdx * SpeedIncrement;
		}

		public int GetLowerMeanDraughtIndex(double t) {
			return GetLowerIndex(t, MeanDaughtFirst, MeanDraughtIncrement);
		}

		public int GetLowerTrimIndex(double trim) {
			return GetLowerIndex(trim, TrimFirst, TrimIncrement);
		}

		public int GetLowerSpeedIndex(double v) {
			return GetLowerIndex(v, SpeedFirst, SpeedIncrement);
		}

		/// <summary>
		/// The cast truncates toward zero. With first 5 and step 0.5, a value of 6.2 gives 2. A
		/// value just below the first gives 0 rather than -1, and the result is not checked against
		/// the count.
		/// </summary>
		private static int GetLowerIndex(double value, double min, double increment) {
			return (int)((value - min) / increment);
		}
	}
}
