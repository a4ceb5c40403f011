/*
 * Combines wind, current, wave and swell providers behind one query that returns a WeatherSnapshot
 * for a time and position. GetWeatherData picks one of three paths from the two flags: gridded
 * lookups from the four held providers, a hindcast record, or zeroed default values when the
 * provider flag is off. The provider objects and the significant-height series are held only as
 * references, and CopyFrom and Clone pass those same references on, so a clone and its source
 * query the same data objects. The two flags are the only state the constructors write.
 */
using System;

using LORVETRO.NorreDor.Bathymetry;

using Routing;

namespace LORVETRO.NorreDor.Weather
{
	[Serializable]
	public class WeatherDataFacade : ICloneable
    {
		/// <summary>
		/// Field initializers fill each provider slot. The NonSerialized marks keep these slots out
		/// of binary serialization, and the matching properties carry XmlIgnore, so only the two
		/// flags travel with a serialized facade.
		/// </summary>
		[NonSerialized]
        private WindSampler _windDataStorage = new WindSampler();
		[NonSerialized]
        private CurrentProvider _currentDataStorage = new CurrentProvider();
		[NonSerialized]
        private WaveProvider _waveDataStorage = new WaveProvider();
		[NonSerialized]
        private WaveProvider _swellDataStorage = new WaveProvider();
		[NonSerialized]
        private GridSeries _significantHeights = new GridSeries();

		/// <summary>
		/// By default the gridded providers are used and the hindcast path is off.
		/// </summary>
		public WeatherDataFacade()
        {
            UsingWeatherHindcastProvider = false;
            UsingWeatherDataProvider = true;
        }

		public WeatherDataFacade( bool usingWeatherDataProvider ) : this()
        {
            UsingWeatherDataProvider = usingWeatherDataProvider;
        }

		public WeatherDataFacade( bool usingWeatherDataProvider, bool usingWeatherHindcastProvider, String currentDataFile ) : this( usingWeatherDataProvider )
        {
            UsingWeatherHindcastProvider = usingWeatherHindcastProvider;
        }

		[System.Xml.Serialization.XmlIgnore]
		public WindSampler WindDataStorage
		{
			get
			{
				return _windDataStorage;

			}
			set
			{
				_windDataStorage = value;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public CurrentProvider CurrentDataStorage
		{
			get
			{
				return _currentDataStorage;
			}
			set
			{
				_currentDataStorage = value;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public WaveProvider WaveDataStorage
		{
			get
			{
				return _waveDataStorage;
			}
			set
			{
				_waveDataStorage = value;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public WaveProvider SwellDataStorage
		{
			get
			{
				return _swellDataStorage;
			}
			set
			{
				_swellDataStorage = value;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public GridSeries SignificantHeights
		{
			get
			{
				return _significantHeights;
			}
			set
			{
				_significantHeights = value;
			}
		}

		public bool UsingWeatherDataProvider { get; set; }

		public bool UsingWeatherHindcastProvider { get; set; }

		public WeatherSnapshot GetWeatherData( DateTime date, Coordinate position )
        {
            WaveParameters wave;
            WaveParameters swell;
            WaveParameters dominantWave;
            WindData wind;
            CurrentData current;

            // With the provider flag off, the else branch below returns zeroed wave, swell, wind
            // and current objects instead of looking anything up.
            if( UsingWeatherDataProvider )
            {
                if( UsingWeatherHindcastProvider )
				{
					// Any failure inside the hindcast path, including the WeatherExceptions thrown
					// in this block, is caught below and rethrown as a new WeatherException whose
					// message is HindcastReadError followed by the caught message.
					try
					{
						LORVETRO.NorreDor.Data.WeatherData weatherData = null;

						if( weatherData == null )
						{
							throw new WeatherException( WeatherConstants.HindcastReadError );
						}

						// A hindcast record is usable only when significant height, peak period
						// and peak direction are all present; a missing one ends the query with an
						// exception rather than a partial snapshot.
						if( weatherData.SignificantWaveHeight != null && weatherData.PeakWavePeriod != null &&
							weatherData.PeakWaveDirection.Degrees != null )
						{
							dominantWave = new WaveParameters
							{
								Height = weatherData.SignificantWaveHeight.Value,
								PeakPeriod = weatherData.PeakWavePeriod.Value,
								Direction = weatherData.PeakWaveDirection.Degrees.Value
							};
						}
						else
						{
							throw new WeatherException( WeatherConstants.HindcastReadError );
						}

						// Wind needs both speed and direction; GustSpeed is not set and stays at
						// zero.
						if( weatherData.WindSpeed != null && weatherData.WindDirection.Degrees != null )
						{
							wind = new WindData
							{
								MeanSpeed = weatherData.WindSpeed.Value,
								Direction = weatherData.WindDirection.Degrees.Value
							};
						}
						else
						{
							throw new WeatherException( WeatherConstants.HindcastReadError );
						}

						// Hindcast data fills only the dominant wave and the wind; the separate
						// wave, swell and current parts stay at zero.
						wave = new WaveParameters();
						swell = new WaveParameters();
						current = new CurrentData();
					}
					catch( Exception ex )
					{
						throw new WeatherException( WeatherConstants.HindcastReadError + ex.Message );
					}
				}
                else
                {
                    wave = _waveDataStorage.Lookup( position.Latitude, position.Longitude, date );
                    swell = _swellDataStorage.Lookup( position.Latitude, position.Longitude, date );
                    wind = _windDataStorage.Lookup( position.Latitude, position.Longitude, date );
                    current = _currentDataStorage.Lookup( position.Latitude, position.Longitude, date );

                    // The higher of wave and swell becomes the dominant wave, and on a tie, such
                    // as both at 1.5, swell wins because the test is strict. The pick is cloned so
                    // that a later change to DominantWaveData does not alter WaveData or
                    // SwellData.
                    dominantWave = wave.Height > swell.Height ? ( WaveParameters )wave.Clone() : ( WaveParameters )swell.Clone();
                }
            }
            else
            {
                wind = new WindData();
                wave = new WaveParameters();
                swell = new WaveParameters();
                current = new CurrentData();
                dominantWave = new WaveParameters();
            }

            // Temperatures and pressure get the same fixed values on every path, matching
            // WeatherSnapshot's own constructor defaults.
            WeatherSnapshot weather = new WeatherSnapshot()
            {
                UsingWeatherDataProvider = UsingWeatherDataProvider,
                UsingHindcastProvider = UsingWeatherHindcastProvider,
                WaveData = wave,
                SwellData = swell,
                DominantWaveData = dominantWave,
                WindData = wind,
                CurrentData = current,
                WaterTemperature = 15.0,
                AirTemperature = 15.0,
				BarometricPressure = 1.0
            };

            return weather;
        }

		public override String ToString()
		{
			return String.Empty;
		}

		/// <summary>
		/// Copies references, not contents: afterwards both facades hold the same provider and
		/// series objects, so a change made through one is seen by the other.
		/// </summary>
		public void CopyFrom( WeatherDataFacade from )
		{
			_windDataStorage = from._windDataStorage;
			_currentDataStorage = from._currentDataStorage;
			_waveDataStorage = from._waveDataStorage;
			_swellDataStorage = from._swellDataStorage;
			_significantHeights = from._significantHeights;
			UsingWeatherDataProvider = from.UsingWeatherDataProvider;
			UsingWeatherHindcastProvider = from.UsingWeatherHindcastProvider;
		}

		#region ICloneable Members

		public object Clone()
		{
			WeatherDataFacade copy = new WeatherDataFacade();
			copy.CopyFrom( this );
			return copy;
		}

		#endregion
	}
}
