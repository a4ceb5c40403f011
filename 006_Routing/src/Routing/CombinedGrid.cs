using System;
using System.Collections.Generic;
using LORVETRO.Calculations;
using LORVETRO.NorreDor.Config;
using SD;
using LORVETRO.NorreDor.Data;
using LORVETRO.NorreDor.Weather;
using LORVETRO.NorreDor.WeatherModifier;
using LORVETRO.NorreDor.Data.Weather;


namespace Routing
{
	/// <summary>
	/// 大きさと方向の二つのグリッドを組み合わせるクラス
	/// </summary>
	internal partial class CombinedGrid : IGridDefinition
	{
		/// <summary>
		/// Supplies all geometry and time axes of the combined grid; the direction grid is assumed
		/// to share its layout and indices.
		/// </summary>
		private readonly IGridDefinition magnitudeGrid;
		private readonly IGridDefinition directionGrid;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="magnitude">大きさ</param>
		/// <param name="direction">方向</param>
		public CombinedGrid( IGridDefinition magnitude, IGridDefinition direction )
		{
			magnitudeGrid = magnitude;
			directionGrid = direction;
		}

		/// <summary>
		/// <see cref="IGridDefinition.ValuesPerPoint"/>の実装
		/// </summary>
		public int ValuesPerPoint
		{
			// Each record of this grid holds three values: magnitude, sine and cosine of the
			// direction.
			get { return 3; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.StartLatitude"/>の実装
		/// </summary>
		public double StartLatitude
		{
			get { return magnitudeGrid.StartLatitude; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.StartLongitude"/>の実装
		/// </summary>
		public double StartLongitude
		{
			get { return magnitudeGrid.StartLongitude; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.EndLatitude"/>の実装
		/// </summary>
		public double EndLatitude
		{
			get { return magnitudeGrid.EndLatitude; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.EndLongitude"/>の実装
		/// </summary>
		public double EndLongitude
		{
			get { return magnitudeGrid.EndLongitude; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.LatitudeStep"/>の実装
		/// </summary>
		public double LatitudeStep
		{
			get { return magnitudeGrid.LatitudeStep; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.LongitudeStep"/>の実装
		/// </summary>
		public double LongitudeStep
		{
			get { return magnitudeGrid.LongitudeStep; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.LatitudeCount"/>の実装
		/// </summary>
		public int LatitudeCount
		{
			get { return magnitudeGrid.LatitudeCount; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.LongitudeCount"/>の実装
		/// </summary>
		public int LongitudeCount
		{
			get { return magnitudeGrid.LongitudeCount; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.TimeCount"/>の実装
		/// </summary>
		public int TimeCount
		{
			get { return magnitudeGrid.TimeCount; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.StartTime"/>の実装
		/// </summary>
		public DateTime StartTime
		{
			get { return magnitudeGrid.StartTime; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.EndTime"/>の実装
		/// </summary>
		public DateTime EndTime
		{
			get { return magnitudeGrid.EndTime; }
		}

		/// <summary>
		/// <see cref="IGridDefinition.IsEmpty"/>の実装
		/// </summary>
		public bool IsEmpty
		{
			// Follows the magnitude grid, which supplies all geometry.
			get { return magnitudeGrid.IsEmpty; }
		}
		#region private static bool IsValid(double? value)
		/// <summary>
		/// 判定
		/// </summary>
		/// <param name="value">値</param>
		private static bool IsValid( double? value )
		{
			// A missing value, NaN or infinity each count as invalid.
			if( value.HasValue ) {
				if( !double.IsNaN( value.Value ) ) {
					return !double.IsInfinity( value.Value );
				}
				return false;
			}
			return false;
		}
		#endregion
		#region public static bool TryGetDirection(LORVETRO.NorreDor.Data.WeatherDataShort record, out double magnitude, out double direction)
		/// <summary>
		/// 大きさと方向を算出する
		/// </summary>
		/// <param name="record">大きさと方向成分のデータ</param>
		/// <param name="magnitude">大きさ</param>
		/// <param name="direction">方向</param>
		public static bool TryGetDirection( LORVETRO.NorreDor.Data.WeatherDataShort record, out double magnitude, out double direction )
		{
			// All three values must be present and finite; anything else yields false with zero
			// outputs.
			if( record == null || record.Values.Length != 3 || !IsValid( record.Values[ 0 ] ) || !IsValid( record.Values[ 1 ] ) || !IsValid( record.Values[ 2 ] ) ) {
				magnitude = direction = 0;
				return false;
			}
			magnitude = record.Values[ 0 ].GetValueOrDefault();
			double sin = record.Values[ 1 ].GetValueOrDefault();
			double cos = record.Values[ 2 ].GetValueOrDefault();
			// Sine and cosine need not be unit length after interpolation; Atan2 uses only their
			// ratio and signs.
			direction = ToAngle( sin, cos );
			return true;
		}
		#endregion
		#region 角度と成分の変換
		/// <summary>
		/// 角度を成分に変換する
		/// </summary>
		/// <param name="angle">角度</param>
		/// <param name="sin">正弦</param>
		/// <param name="cos">余弦</param>
		private static void ToUnitVector( double angle, out double sin, out double cos )
		{
			// Degrees to radians, e.g. 90° gives sin 1 and cos 0.
			double radian = angle * Math.PI / 180;
			sin = Math.Sin( radian );
			cos = Math.Cos( radian );
		}
		private static double ToAngle( double sin, double cos )
		{
			// Atan2 returns -180..180; negatives are shifted so the result lies in 0..360, e.g.
			// -90 becomes 270.
			double angle = Math.Atan2( sin, cos ) * 180 / Math.PI;
			if( angle < 0 )
				angle = angle + 360;
			return angle;
		}
		#endregion
		#region public bool TryGetRecord( int timeIndex, int latitudeIndex, int longitudeIndex, out WeatherDataShort record )
		/// <summary>
		/// <see cref="IGridDefinition.TryGetRecord"/>の実装
		/// 指定された格子点の大きさと方向成分を取得する。
		/// </summary>
		/// <param name="timeIndex">時間番号</param>
		/// <param name="latitudeIndex">緯度番号</param>
		/// <param name="longitudeIndex">経度番号</param>
		/// <param name="record">取得したデータ</param>
		/// <returns>成功の場合はtrue</returns>
		public bool TryGetRecord( int timeIndex, int latitudeIndex, int longitudeIndex, out WeatherDataShort record )
		{
			// A new record per call, so callers never share the values array.
			record = new WeatherDataShort( ValuesPerPoint );
			double magnitude, direction, sin, cos;

			// 大きさと方向を取得
			if( magnitudeGrid.TryGetDouble( timeIndex, latitudeIndex, longitudeIndex, out magnitude )
			 && directionGrid.TryGetDouble( timeIndex, latitudeIndex, longitudeIndex, out direction ) ) {

				// 方向を成分に変換
				ToUnitVector( direction, out sin, out cos );

				// 結果を作成
				record.Values[ 0 ] = magnitude;
				record.Values[ 1 ] = sin;
				record.Values[ 2 ] = cos;
				return true;
			}

			// 失敗なので全部nullをセットしておく
			record.Values[ 0 ] = record.Values[ 1 ] = record.Values[ 2 ] = null;
			return false;
		}

		/// <summary>
		/// <see cref="IGridDefinition.TryGetDouble"/>の実装: the magnitude at the grid point.
		/// </summary>
		public bool TryGetDouble( int timeIndex, int latitudeIndex, int longitudeIndex, out double value )
		{
			return magnitudeGrid.TryGetDouble( timeIndex, latitudeIndex, longitudeIndex, out value );
		}
		#endregion

		#region IGridDefinitionの実装
		/// <summary>
		/// <see cref="IGridDefinition.GetIndices"/>の実装
		/// </summary>
		/// <param name="time">日時</param>
		/// <param name="lowerIndex">前側の番号</param>
		/// <param name="upperIndex">後側の番号</param>
		public void GetIndices( DateTime time, out int lowerIndex, out int upperIndex )
		{
			// Time indices come from the magnitude grid only.
			magnitudeGrid.GetIndices( time, out lowerIndex, out upperIndex );
		}

		/// <summary>
		/// <see cref="IGridDefinition.GetTime"/>の実装
		/// </summary>
		/// <param name="index">時間番号</param>
		public DateTime GetTime( int index )
		{
			return magnitudeGrid.GetTime( index );
		}
		#endregion
	}
}
