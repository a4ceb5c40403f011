/*
 * Builds a time-ordered list of tropical-low analysis points from an XmlTropicalLow.
 * WeatherAnalysis.FromTropicalLow walks the valid-time list and creates one AnalysisPoint per
 * entry, filling speed, gust and position from parallel lists wherever those lists reach that far.
 * Points can only be added through that factory, so callers read the result through Count, GetItem
 * or foreach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LORVETRO.NorreDor.Bathymetry;
using LORVETRO.NorreDor.Weather.WeatherDMI;

namespace Routing
{
	/// <summary>
	/// 時系列進路情報を受け持つコレクション
	/// </summary>
	internal class WeatherAnalysis : IEnumerable< AnalysisPoint >
	{
		#region メンバー定義

		/// <summary>
		/// Filled only by the private Add, so the order of points matches source.ValidTimeList.
		/// </summary>
		private readonly List< AnalysisPoint > points;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public WeatherAnalysis()
		{
			points = new List< AnalysisPoint >();
		}
		#endregion

		#region プロパティ

		/// <summary>
		/// 名前
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// 説明
		/// </summary>
		public string Description { get; private set; }

		/// <summary>
		/// 解析時間
		/// </summary>
		public DateTime AnalyseTime { get; private set; }

		/// <summary>
		/// 要素数を取得する
		/// </summary>
		public int Count
		{
			get { return points.Count; }
		}
		#endregion

		#region メソッド

		/// <summary>
		/// 指定位置の要素を取得する
		/// </summary>
		/// <param name="index">添字</param>
		public AnalysisPoint GetItem( int index )
		{
			// The index goes straight to List<T>, so a value outside 0..Count-1 throws
			// ArgumentOutOfRangeException.
			return points[index];
		}

		/// <summary>
		/// Addメソッド
		/// </summary>
		/// <remarks>
		/// <para>このメソッドはパブリックではない。</para>
		/// </remarks>
		/// <param name="point">要素</param>
		private void Add( AnalysisPoint point )
		{
			points.Add( point );
		}

		/// <summary>
		/// 熱帯低気圧の情報から作成する
		/// </summary>
		/// <param name="source">熱帯低気圧の情報</param>
		public static WeatherAnalysis FromTropicalLow( XmlTropicalLow source )
		{
			// Name, Description and AnalyseTime have private setters and are set only here. An
			// instance made with the public constructor keeps null strings and DateTime.MinValue.
			WeatherAnalysis result = new WeatherAnalysis() {
				Name = source.Name,
				Description = source.Description,
				AnalyseTime = source.AnalyseTime
			};

			// ValidTimeList alone sets the number of points, and the other lists are indexed in
			// parallel and may be shorter. For example, 5 times and 3 speeds leave points 3 and 4
			// with a Speed of 0.
			for( int i = 0; i < source.ValidTimeList.Count; ++i ) {
				AnalysisPoint point = new AnalysisPoint() {
					Time = source.ValidTimeList[i]
				};

				if( i < source.SpeedList.Count )
					point.Speed = source.SpeedList[i];

				if( i < source.GustList.Count )
					point.Ghust = source.GustList[i];

				// A position needs both a latitude and a longitude at index i. Otherwise
				// Coordinate stays null, so readers must check it.
				if( i < source.LatitudeList.Count )
					if( i < source.LongitudeList.Count ) {
						Coordinate coordinate = new Coordinate();
						coordinate.AssignDegrees( source.LatitudeList[i], source.LongitudeList[i] );
						point.Coordinate = coordinate;
					}

				result.Add( point );
			}
			return result;
		}
		#endregion

		#region IEnumerable<T> メンバ

		/// <summary>
		/// for each対応
		/// </summary>
		public IEnumerator< AnalysisPoint > GetEnumerator()
		{
			return points.GetEnumerator();
		}
		#endregion

		#region IEnumerable メンバ

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion
	}

	/// <summary>
	/// 単独の時系列要素を受け持つクラス
	/// </summary>
	internal class AnalysisPoint
	{
		#region メンバー定義

		private Coordinate coordinate;
		private double speed;
		private double ghust;
		private DateTime time;

		#endregion

		#region プロパティ

		/// <summary>
		/// 座標
		/// </summary>
		public Coordinate Coordinate
		{
			get { return coordinate; }
			set { coordinate = value; }
		}

		/// <summary>
		/// 速力
		/// </summary>
		public double Speed
		{
			get { return speed; }
			set { speed = value; }
		}

		/// <summary>
		/// ガスト風速
		/// </summary>
		public double Ghust
		{
			get { return ghust; }
			set { ghust = value; }
		}

		/// <summary>
		/// 時刻
		/// </summary>
		public DateTime Time
		{
			get { return time; }
			set { time = value; }
		}
		#endregion
	}
}
