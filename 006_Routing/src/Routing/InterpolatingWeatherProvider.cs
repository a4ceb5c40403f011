/*
 * Reads one weather record at a position and time from a regular latitude, longitude and time
 * grid. It checks the bounds, takes a 4 by 4 block of grid points around the position at the two
 * stored times that bracket the query, interpolates each block in space, and then interpolates the
 * two results in time. A position or time out of range, or an InvalidOperationException during
 * interpolation, gives null.
 */
using System;
using System.Collections.ObjectModel;

using LORVETRO.NorreDor.Data;

namespace Routing
{
	internal class InterpolatingWeatherProvider : IWeatherSource2
    {
		public const double TwoPi = 2 * Math.PI;

		public InterpolatingWeatherProvider()
		{
		}

		public WeatherDataShort GetWeatherData( IGridDefinition coefficients, double latitude, double longitude, DateTime time )
        {
            if( coefficients.TimeCount < 1 )
            {
                return null;
            }

			double minLongitude = coefficients.StartLongitude;
			double maxLongitude = coefficients.EndLongitude;
			double minLatitude = coefficients.StartLatitude;
			double maxLatitude = coefficients.EndLatitude;

			double deltaLatitude = coefficients.LatitudeStep;
			double deltaLongitude = coefficients.LongitudeStep;

			DateTime minDate = coefficients.StartTime;
			DateTime maxDate = coefficients.EndTime;

			// The shift by TwoPi means longitudes are in radians. A value below both bounds moves
			// up one full turn and a value above both moves down one turn, so a longitude given
			// one turn away from the grid's range can still fall inside it.
			if( longitude < minLongitude && longitude < maxLongitude )
			{
				longitude += TwoPi;
			}

			if( longitude > minLongitude && longitude > maxLongitude )
			{
				longitude -= TwoPi;
			}

            // Positions and times outside the grid return null; values exactly on an edge count as
            // inside.
            if( latitude < minLatitude || latitude > maxLatitude ||
                longitude < minLongitude || longitude > maxLongitude )
            {
                return null;	    
            }

            if( time < minDate || time > maxDate )
            {
                return null;
            }

            // Truncation gives the cell below the latitude, and the +2 makes latIndex the top row
            // of the four rows the loop counts down. Example: a latitude 2.5 steps above the
            // minimum gives cell 2 and latIndex 4, so rows 4, 3, 2 and 1 are used.
            int latIndex = ( int )( ( latitude - minLatitude ) / deltaLatitude ) + 2;

			// A latitude exactly on the upper edge uses LatitudeCount as the top row instead of
			// the truncated value.
			if( Math.Abs( latitude - maxLatitude ) < Double.Epsilon )
			{
				latIndex = coefficients.LatitudeCount;
			}

			// The first column is one left of the cell: a longitude 2.5 steps from the minimum
			// gives cell 2 and lonIndex 1, so columns 1 to 4 are used.
			int lonIndex = ( int )( ( longitude - minLongitude ) / deltaLongitude ) - 1;
			if( Math.Abs( longitude - maxLongitude ) < Double.Epsilon )
			{
				lonIndex = coefficients.LongitudeCount - 3;
			}

            int minIndex, maxIndex;
			// minIndex and maxIndex are the stored time steps the grid returns for this time;
			// their times stamp the two spatial results so the time interpolation knows where each
			// one lies.
			coefficients.GetIndices( time, out minIndex, out maxIndex );

			DateTime dateMin = coefficients.GetTime( minIndex );
			DateTime dateMax = coefficients.GetTime( maxIndex );

            Collection<WeatherDataShort> dataMin = new Collection<WeatherDataShort>();
            Collection<WeatherDataShort> dataMax = new Collection<WeatherDataShort>();

			int i;

			// i / 4 steps down the rows and i % 4 steps across the columns, so records are added
			// row by row, four to a row, in the same order for both times.
			for( i = 0; i < 16; i++ )
			{
				int latInd = latIndex - i / 4;
				int lonInd = lonIndex + i % 4;

				coefficients.TryGetRecord( minIndex, latInd, lonInd, out var indMin );

				coefficients.TryGetRecord( maxIndex, latInd, lonInd, out var indMax );

				// Each record's position is overwritten with its grid point's coordinates,
				// computed from the index and step, before it goes to the interpolator.
				var latHere = minLatitude + latInd * deltaLatitude;
				var lonHere = minLongitude + lonInd * deltaLongitude;

		        indMin.Latitude = latHere;
		        indMin.Longitude = lonHere;
		        indMax.Latitude = latHere;
		        indMax.Longitude = lonHere;

				dataMin.Add( indMin );
				dataMax.Add( indMax );
			}

			// The interpolator is sized by ValuesPerPoint and given 4 and an all-false flag array
			// with one flag per value.
			var interpolator = new LORVETRO.NorreDor.Data.Interpolator( coefficients.ValuesPerPoint, 4, new bool[coefficients.ValuesPerPoint] );

			try
			{
			    WeatherDataShort indMinTime = interpolator.InterpolateByPositionWithoutRestoring( dataMin, latitude, longitude );
				indMinTime.Date = dateMin;

			    WeatherDataShort indMaxTime = interpolator.InterpolateByPositionWithoutRestoring( dataMax, latitude, longitude );
				indMaxTime.Date = dateMax;

				return interpolator.InterpolateByDate( indMinTime, indMaxTime, time );
			}
			catch( InvalidOperationException )
			{
				return null;
			}
		}
	}
}
