using System;

namespace Routing
{
	/// <summary>
	/// Marked obsolete, so any use outside this interface draws a compiler warning.
	/// </summary>
	[Obsolete("Don't use this in new code")]
	internal interface IVoyageLeg : ILegacyReader
	{
		/// <summary>
		/// Properties are read-only except Speed, Wind and Index, which also have setters.
		/// </summary>
		LatLngRect StartPoint
		{
			get;
		}

		LatLngRect EndPoint
		{
			get;
		}

		GeoCoordinate Distance
		{
			get;
		}

		Angle2 Duration
		{
			get;
		}

		int LegNumber
		{
			get;
		}

		/// <summary>
		/// Speed can be set, while TargetSpeed below is read-only.
		/// </summary>
		Length3 Speed
		{
			get;
			set;
		}

		Length3 TargetSpeed
		{
			get;
		}

		LatLngRect Midpoint
		{
			get;
		}

		IntBounds Route
		{
			get;
		}

		IntVector Wind
		{
			get;
			set;
		}

		int Index
		{
			get;
			set;
		}

		LatLngRect Combine(IntBounds first, IntBounds second);

		bool Apply(IntVector vector, bool force);

		/// <summary>
		/// SetDistance, SetDuration and SetLegIndex each also take a GridPoint.
		/// </summary>
		void SetDistance(GeoCoordinate distance, GridPoint point);

		void SetDuration(Angle2 duration, GridPoint point);

		void SetLegIndex(int index, GridPoint point);

		void Append(LatLngRect rect);

		bool Contains(LatLngRect rect);
	}
}
