using System.Collections.Generic;

namespace Routing
{
	/// <summary>
	/// The wave part of a vessel model: response data points, the added resistance in waves, the
	/// ship motions and the wave height for a given added resistance. CumulativeTables implements it.
	/// </summary>
	internal interface IWaveResponseModel
	{
		bool UseResponseTable
		{
			get;
			set;
		}

		void AddWavePoints(double Drt, double Trim, double Kg, double Kmt, double Kml, double Kxx, double Kyy, double Kzz, double Speed, IEnumerable<DirectionalResponse> Direction);

		double ComputeAddedResistance(double length, double waterlineLength, double breadth, double draught, double trim, double verticalCentre, double coefficient, double speed, double waveHeight, double heading, double? period, double waveHeight2, double heading2, double? period2);

		CumulativeTables.MotionStatistics[] ComputeMotions(double length, double draught, double trim, double kmt, double speed, double primaryWaveHeight, double primaryWaveDirection, double primaryWavePeriod, double secondaryWaveHeight, double secondaryWaveDirection, double secondaryWavePeriod, double statisticsParameter1, double statisticsParameter2, CumulativeTables.MotionOffset[] offsets, CumulativeTables.HeadingCase headingCase);

		double SolveWaveHeight(double length, double waterlineLength, double breadth, double draught, double trim, double verticalCentre, double coefficient, double speed, double target, double heading, double? period);
	}
}
