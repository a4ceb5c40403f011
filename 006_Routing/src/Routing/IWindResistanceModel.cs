using System.Collections.Generic;

namespace Routing
{
	/// <summary>
	/// Wind coefficients are set as a whole list through WindCoeff.
	/// </summary>
	internal interface IWindResistanceModel
	{
		List<WindCoefficient> WindCoeff
		{
			get;
			set;
		}

		void SetTimestamp(long timestamp);

		/// <summary>
		/// LoadSamples takes its inputs as a list of WindCoefficientModel values.
		/// </summary>
		void LoadSamples(double first, double second, List<WindCoefficientModel> models);

		double ComputeResistance(double value1, double value2, double value3, double value4, double value5, double value6);

		double InterpolateCoefficient(double value, int index);

		void SetElapsed(long elapsed);

		void SetSpeed(int index, double speed);

		double ComputePower(double value1, double value2, double value3, double value4, double value5, double value6, double value7);

		double GetCoefficient(int index);

		int ClassifySeaState(double value);
	}
}
