/*
 * Looks up wave height, direction and period at a position and time from three grids. Height and
 * direction are paired in a cached CombinedGrid, which stores direction as sine and cosine. The
 * accessor reads that grid, and CombinedGrid.TryGetDirection turns the result back into an angle
 * in [0, 360). Period is read separately from its own grid. Assigning any grid drops the cached
 * CombinedGrid, so the next lookup rebuilds it from the current grids.
 */
using System;
using LORVETRO.NorreDor.Bathymetry;
using SD;
using LORVETRO.NorreDor.Data;

namespace Routing
{
	/// <summary>
	/// 波の情報を算出するクラス
	/// </summary>
	public class WaveProvider : ILocationLookup< WaveParameters >
	{
		private IGridDefinition periodGrid;
		private IGridDefinition heightGrid;
		private IGridDefinition directionGrid;
		/// <summary>
		/// Built on the first lookup from HeightGrid and DirectionGrid, and reused until a grid
		/// setter sets it back to null.
		/// </summary>
		private CombinedGrid combinedGrid;

		/// <summary>
		///  コンストラクタ
		/// </summary>
		public WaveProvider()
		{
		}

		/// <summary>
		/// 波周期のグリッド
		/// </summary>
		public IGridDefinition PeriodGrid
		{
			get { return periodGrid; }
			set
			{
				periodGrid = value;
				combinedGrid = null;
			}
		}

		/// <summary>
		/// 波高のグリッド
		/// </summary>
		public IGridDefinition HeightGrid
		{
			get { return heightGrid; }
			set
			{
				heightGrid = value;
				combinedGrid = null;
			}
		}

		/// <summary>
		/// 波向のグリッド
		/// </summary>
		public IGridDefinition DirectionGrid
		{
			get { return directionGrid; }
			set
			{
				directionGrid = value;
				combinedGrid = null;
			}
		}

		/// <summary>
		/// 内挿を行う。
		/// </summary>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		/// <param name="time">日時</param>
		/// <param name="result">結果</param>
		public bool TryLookup( double latitude, double longitude, DateTime time, out WaveParameters result )
		{
			return TryLookupFromSource( latitude, longitude, time, GridSeries.DefaultAccessor, out result );
		}

		/// <summary>
		/// 内挿を行う。
		/// </summary>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		/// <param name="time">日時</param>
		/// <param name="source">内挿に使用するアクセサ</param>
		/// <param name="result">結果</param>
		public bool TryLookupFromSource( double latitude, double longitude, DateTime time, IWeatherSource2 source, out WaveParameters result )
		{
			// A missing or empty grid fails the lookup with a null result, and this includes the
			// period grid, even though a bad period value later does not cause a failure.
			if( GridSeries.IsNullOrEmpty( PeriodGrid )
			|| GridSeries.IsNullOrEmpty( HeightGrid )
			|| GridSeries.IsNullOrEmpty( DirectionGrid ) ) {
				result = null;
				return false;
			}

			if( source == null )
				source = GridSeries.DefaultAccessor;

			// 合成グリッドが無い場合は作成する
			if( combinedGrid == null )
				combinedGrid = new CombinedGrid( HeightGrid, DirectionGrid );

			// 計算
			WeatherDataShort data = source.GetWeatherData( combinedGrid, latitude, longitude, time );
			double height, direction;
			// Fails when the accessor gives null, a record without exactly three values, or any
			// NaN, infinite or missing value. For example, a sine of -0.5 and a cosine of 0.866
			// give an atan2 result of -30°, which is returned as 330°.
			if( !CombinedGrid.TryGetDirection( data, out height, out direction ) ) {
				result = null;
				return false; 
			}

			// 結果格納
			result = new WaveParameters {
				Height = height,
				Direction = direction,
			};

			// 波周期
			data = source.GetWeatherData( PeriodGrid, latitude, longitude, time );
			// A missing, NaN or infinite period leaves Period unset, but the method still returns
			// true because height and direction have already succeeded.
			if( ( data != null ) && ( data.Values.Length != 0 ) && ( data.Values[ 0 ].HasValue ) ) {
				double period = data.Values[ 0 ].Value;
				if( !double.IsNaN( period ) && !double.IsInfinity( period ) )
					result.Period = period;
			}

			return true;
		}

		/// <summary>
		/// 結果を値で返す
		/// </summary>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		/// <param name="time">日時</param>
		public WaveParameters Lookup( double latitude, double longitude, DateTime time )
		{
			return LookupFromSource( latitude, longitude, time, GridSeries.DefaultAccessor );
		}

		/// <summary>
		/// 結果を値で返す
		/// </summary>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		/// <param name="time">日時</param>
		/// <param name="source">補間方法</param>
		public WaveParameters LookupFromSource( double latitude, double longitude, DateTime time, IWeatherSource2 source )
		{
			if( source == null )
				source = GridSeries.DefaultAccessor;

			// This object is always returned and is never null. Any field that could not be read
			// keeps the value a new WaveParameters starts with.
			WaveParameters result = new WaveParameters();

			// Only null is checked here, not emptiness, unlike TryLookupFromSource.
			if( PeriodGrid != null )
			if( HeightGrid != null )
			if( DirectionGrid != null ) {

				// 合成グリッドが無い場合は作成する
				if( combinedGrid == null )
					combinedGrid = new CombinedGrid( HeightGrid, DirectionGrid );

				// 有義波
				WeatherDataShort data = source.GetWeatherData( combinedGrid, latitude, longitude, time );
				double height, direction;
				// Height and direction are set together or not at all, and the period below is
				// read whether or not this step succeeded.
				if( CombinedGrid.TryGetDirection( data, out height, out direction ) ) {
					result.Height = height;
					result.Direction = direction;
				}

				// 波周期
				data = source.GetWeatherData( PeriodGrid, latitude, longitude, time );
				if( ( data != null ) && ( data.Values.Length != 0 ) && ( data.Values[ 0 ].HasValue ) ) {
					double period = data.Values[ 0 ].Value;
					if( !double.IsNaN( period ) && !double.IsInfinity( period ) )
						result.Period = period;
				}
			}

			return result;
		}
	}
}
