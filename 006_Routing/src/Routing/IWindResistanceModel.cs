/*
 * Wind resistance model contract holding a WindCoeff list; its members set a ship type or load
 * sample coefficients, then compute resistance from draft, ship speed, temperature, pressure, wind
 * speed and direction.
 */
using System.Collections.Generic;

namespace Routing
{
	internal interface IWindResistanceModel
	{
		List<WindCoefficient> WindCoeff
		{
			get;
			set;
		}

		void SetShipType(long shipType);

		void LoadSamples(double height, double areaFactor, List<WindCoefficientModel> points);

		double ComputeResistance(double draft, double shipSpeed, double temperature, double pressure, double windSpeed, double windDirection);

		double InterpolateCoefficient(double direction, int index);

		void BuildShipTypeCurves(long shipType);

		void AddBuiltInCurve(int index, double height);

		double ComputePower(double value1, double value2, double value3, double value4, double value5, double value6, double value7);

		double GetCoefficient(int index);

		int ClassifySeaState(double value);
	}
}
