/*
 * Wraps InterpolatingWeatherProvider so that a query past a grid's last time gets the data for the
 * last time, while an empty grid returns null.
 */
using System;

using LORVETRO.NorreDor.Data;

namespace Routing
{
    internal class ClampedWeatherProvider : IWeatherSource2
	{
		private readonly IWeatherSource2 m_Provider;

		public ClampedWeatherProvider()
		{
			m_Provider = new InterpolatingWeatherProvider();
		}

		public WeatherDataShort GetWeatherData( IGridDefinition coefficients, double latitude, double longitude, DateTime time )
		{
			if( coefficients.IsEmpty )
			{
				return null;
			}

			// Only late times are clamped; a time before StartTime passes through unchanged and is
			// left to the inner provider's range check.
			return m_Provider.GetWeatherData( coefficients, latitude, longitude, time >= coefficients.EndTime ? coefficients.EndTime : time );
		}
	}
}
