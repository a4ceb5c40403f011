using System;
using SD;
using LORVETRO.NorreDor.Bathymetry;
using LORVETRO.NorreDor.Weather;
using LORVETRO.Calculations;

namespace Routing
{
	/// <summary>
	/// 海流を算出するクラス
	/// </summary>
	public class CurrentProvider : ILocationLookup< CurrentData >
	{
		private IGridDefinition directionGrid;
		/// <summary>
		/// Cached pairing of SpeedGrid (magnitude) and DirectionGrid; built on first lookup and
		/// cleared whenever either grid is replaced, so it never pairs a stale grid.
		/// </summary>
		private CombinedGrid combinedGrid;
		private IGridDefinition speedGrid;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CurrentProvider()
		{
		}

		/// <summary>
		/// 向きのグリッド
		/// </summary>
		public IGridDefinition DirectionGrid
		{
			get { return directionGrid; }
			set
			{
				directionGrid = value;
				// Drop the cached combined grid so the next lookup rebuilds it from the new
				// direction grid.
				combinedGrid = null;
			}
		}

		/// <summary>
		/// 速さのグリッド
		/// </summary>
		public IGridDefinition SpeedGrid
		{
			get { return speedGrid; }
			set
			{
				speedGrid = value;
				// Drop the cached combined grid so the next lookup rebuilds it from the new speed
				// grid.
				combinedGrid = null;
			}
		}

		/// <summary>
		/// 算出
		/// </summary>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		/// <param name="time">日時</param>
		/// <param name="result">結果</param>
		public bool TryLookup( double latitude, double longitude, DateTime time, out CurrentData result )
		{
			return TryLookupFromSource( latitude, longitude, time, GridSeries.DefaultAccessor, out result );
		}

		/// <summary>
		/// 算出
		/// </summary>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		/// <param name="time">日時</param>
		/// <param name="source">取得に使用するアクセサ</param>
		/// <param name="result">結果</param>
		public bool TryLookupFromSource( double latitude, double longitude, DateTime time, IWeatherSource2 source, out CurrentData result )
		{
			// Both grids must be present and non-empty; otherwise the lookup fails with a null
			// result rather than building a combined grid.
			if( GridSeries.IsNullOrEmpty( DirectionGrid ) || GridSeries.IsNullOrEmpty( SpeedGrid ) ) {
				result = null;
				return false;
			}

			if( source == null )
				source = GridSeries.DefaultAccessor;

			// 合成グリッドが未作成の場合は作成
			if( combinedGrid == null )
				combinedGrid = new CombinedGrid( SpeedGrid, DirectionGrid );

			// 算出
			double speed, direction;
			// The combined grid yields magnitude, sine and cosine, so direction is interpolated as
			// components and a 350° and 10° pair averages to 0°, not 180°.
			LORVETRO.NorreDor.Data.WeatherDataShort data = source.GetWeatherData( combinedGrid, latitude, longitude, time );
			if( !CombinedGrid.TryGetDirection( data, out speed, out direction ) ) {
				result = null;
				return false;
			}

			// 結果を作成
			result = new CurrentData() {
				Speed = speed,
				Direction = direction
			};

			return true;
		}

		/// <summary>
		/// 算出
		/// </summary>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		/// <param name="time">日時</param>
		public CurrentData Lookup( double latitude, double longitude, DateTime time )
		{
			return LookupFromSource( latitude, longitude, time, GridSeries.DefaultAccessor );
		}

		/// <summary>
		/// 算出
		/// </summary>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		/// <param name="time">日時</param>
		/// <param name="source">取得に使用するアクセサ</param>
		public CurrentData LookupFromSource( double latitude, double longitude, DateTime time, IWeatherSource2 source )
		{
			// A null accessor falls back to the default one, as in TryLookupFromSource.
			if( source == null )
				source = GridSeries.DefaultAccessor;

			// Unlike TryLookupFromSource, this never returns null: with a missing grid or failed
			// interpolation the caller gets a CurrentData with unset Speed and Direction.
			CurrentData result = new CurrentData();
			// Only null is checked here, not emptiness, so an empty grid still reaches the
			// combined-grid lookup.
			if( null != DirectionGrid ) {
				if( null != SpeedGrid ) {

					// 合成グリッドが未作成の場合は作成
					if( combinedGrid == null )
						combinedGrid = new CombinedGrid( SpeedGrid, DirectionGrid );

					// 算出
					double speed, direction;
					LORVETRO.NorreDor.Data.WeatherDataShort data = source.GetWeatherData( combinedGrid, latitude, longitude, time );
					if( CombinedGrid.TryGetDirection( data, out speed, out direction ) ) {
						result.Speed = speed;
						result.Direction = direction;
					}
				}
			}
			return result;
		}
	}
}
