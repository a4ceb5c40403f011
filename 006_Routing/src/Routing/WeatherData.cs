/*
 * Holds the weather values that routing reads for one place and time. WeatherSnapshot bundles
 * wave, swell, dominant-wave, wind and current parts with temperatures, pressure and the two
 * source flags. Each class copies value by value in CopyFrom, and each Clone builds a fresh object
 * and calls CopyFrom. WeatherSnapshot.CopyFrom clones every part, so a cloned snapshot shares no
 * part objects with its source.
 */
using System;

using LORVETRO.NorreDor.Weather;

namespace Routing
{
	public class WeatherSnapshot : ICloneable
    {
        WaveParameters _waveData;
        WaveParameters _swellData;
        WaveParameters _dominantWaveData;

        WindData _windData;
        CurrentData _currentData;

        double _waterTemperature;
        double _airTemperature;
        double _barometricPressure;

        /// <summary>
        /// The flags record which source filled the snapshot; hindcast starts false as an unset
        /// bool.
        /// </summary>
        bool _usingWeatherDataProvider;
        bool _usingHindcastProvider;

		/// <summary>
		/// The defaults match the fixed values GetWeatherData writes: provider flag on, hindcast
		/// off, 15.0 for both temperatures, 1.0 for pressure, and a zeroed object for each of the
		/// five parts, so no part is null after construction.
		/// </summary>
		public WeatherSnapshot()
        {
            _usingWeatherDataProvider = true;
            _barometricPressure = 1.0;
            _airTemperature = 15.0;
			_waterTemperature = 15.0;
			_waveData = new WaveParameters();
            _swellData = new WaveParameters();
            _dominantWaveData = new WaveParameters();
            _windData = new WindData();
            _currentData = new CurrentData();
        }

		public WaveParameters WaveData
        {
            get
            {
                return _waveData;
            }
            set
            {
                _waveData = value;
            }
        }

		public WaveParameters SwellData
        {
            get
            {
                return _swellData;
            }
            set
            {
                _swellData = value;
            }
        }

		/// <summary>
		/// The snapshot does not derive this from WaveData or SwellData; whoever fills the snapshot
		/// sets it, and like every part setter here it accepts any value, including null.
		/// </summary>
		public WaveParameters DominantWaveData
        {
            get
            {
                return _dominantWaveData;
            }
            set
            {
                _dominantWaveData = value;
            }
        }

		public WindData WindData
        {
            get
            {
                return _windData;
            }
            set
            {
                _windData = value;
            }
        }

		public CurrentData CurrentData
        {
            get
            {
                return _currentData;
            }
            set
            {
                _currentData = value;
            }
        }

		public double WaterTemperature
        {
            get
            {
                return _waterTemperature;
            }
            set
            {
                _waterTemperature = value;
            }
        }

		public double AirTemperature
        {
            get
            {
                return _airTemperature;
            }
            set
            {
                _airTemperature = value;
            }
        }

		public double BarometricPressure
        {
            get
            {
                return _barometricPressure;
            }
            set
            {
                _barometricPressure = value;
            }
        }

		public bool UsingWeatherDataProvider
        { 
            get
            { 
                return _usingWeatherDataProvider;
            }
            set
            {
				_usingWeatherDataProvider = value;
            }
		}

		public bool UsingHindcastProvider
        { 
            get
            { 
                return _usingHindcastProvider;
            }
            set
            {
				_usingHindcastProvider = value;
            }
        }

		/// <summary>
		/// Each part is copied through its own Clone, so the target holds separate objects. Every
		/// part of from must be non-null, because calling Clone on a null part throws
		/// NullReferenceException.
		/// </summary>
		public void CopyFrom( WeatherSnapshot from )
        {
            WaveData = from.WaveData.Clone() as WaveParameters;
            SwellData = from.SwellData.Clone() as WaveParameters;
            DominantWaveData = from.DominantWaveData.Clone() as WaveParameters;
			WindData = from.WindData.Clone() as WindData;
			CurrentData = from.CurrentData.Clone() as CurrentData;
			WaterTemperature = from.WaterTemperature;
			AirTemperature = from.AirTemperature;
			BarometricPressure = from.BarometricPressure;
			UsingWeatherDataProvider = from.UsingWeatherDataProvider;
			UsingHindcastProvider = from.UsingHindcastProvider;
        }

		#region ICloneable Members 

		public object Clone()
		{
			// Cloning goes through CopyFrom, so changing a part of the clone, such as its
			// WindData.MeanSpeed, leaves the source untouched.
			WeatherSnapshot cwd = new WeatherSnapshot();
			cwd.CopyFrom( this);
			return cwd;
		}

		#endregion		
	}

	/// <summary>
	/// Describes one wave system. Period and PeakPeriod are separate values, and the hindcast path
	/// in GetWeatherData fills only PeakPeriod.
	/// </summary>
	public class WaveParameters : ICloneable
	{
		public double Height { get; set; }

		public double Period { get; set; }

		public double PeakPeriod { get; set; }

		public double Direction { get; set; }

		/// <summary>
		/// Copies all four values; from must be non-null.
		/// </summary>
		public void CopyFrom( WaveParameters from )
        {
            Height = from.Height;
			Period = from.Period;
			PeakPeriod = from.PeakPeriod;
			Direction = from.Direction;
		}

		#region ICloneable Members 

		public object Clone()
		{
			WaveParameters wd = new WaveParameters();
			wd.CopyFrom( this);
			return wd;
		}

		#endregion		
	}
}

namespace LORVETRO.NorreDor.Weather
{
	/// <summary>
	/// Wind values. GustSpeed is copied like the others, but both the hindcast and the
	/// disabled-provider paths in GetWeatherData leave it at zero.
	/// </summary>
	[Serializable]
	public class WindData : ICloneable
    {
		public double MeanSpeed { get; set; }

		public double GustSpeed { get; set; }

		public double Direction { get; set; }

		public void CopyFrom( WindData from )
        {
            MeanSpeed = from.MeanSpeed;
			GustSpeed = from.GustSpeed;
			Direction = from.Direction;
		}

		#region ICloneable Members 

		public object Clone()
		{
			WindData cwd = new WindData();
			cwd.CopyFrom( this);
			return cwd;
		}

		#endregion		
	}

	/// <summary>
	/// Current speed and direction, copied and cloned by value in the same way as WindData.
	/// </summary>
	[Serializable]
	public class CurrentData : ICloneable
    {
		public double Speed { get; set; }

		public double Direction { get; set; }

		public void CopyFrom( CurrentData from )
        {
            Speed = from.Speed;
			Direction = from.Direction;
		}

		#region ICloneable Members 

        public object Clone()
        {
            CurrentData cwd = new CurrentData();
			cwd.CopyFrom( this);
			return cwd;
		}

		#endregion		
	}
}
