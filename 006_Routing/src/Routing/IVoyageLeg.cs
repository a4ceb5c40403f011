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
		/// Properties are read-only except BaseResolution, ViewSize and SearchMargin, which also have setters.
		/// </summary>
		LatLngRect InnerSearchArea
		{
			get;
		}

		LatLngRect OuterSearchArea
		{
			get;
		}

		GeoCoordinate Center
		{
			get;
		}

		Angle2 Rotation
		{
			get;
		}

		int ZoomLevel
		{
			get;
		}

		/// <summary>
		/// BaseResolution can be set, while SegmentTolerance below is read-only.
		/// </summary>
		Length3 BaseResolution
		{
			get;
			set;
		}

		Length3 SegmentTolerance
		{
			get;
		}

		LatLngRect VisibleArea
		{
			get;
		}

		IntBounds ViewBounds
		{
			get;
		}

		IntVector ViewSize
		{
			get;
			set;
		}

		int SearchMargin
		{
			get;
			set;
		}

		LatLngRect UnprojectArea(IntBounds area, IntBounds padding);

		bool Pan(IntVector offset, bool force);

		/// <summary>
		/// SetCenter, SetRotation and SetZoomLevel each also take a GridPoint.
		/// </summary>
		void SetCenter(GeoCoordinate center, GridPoint anchor);

		void SetRotation(Angle2 rotation, GridPoint anchor);

		void SetZoomLevel(int zoomLevel, GridPoint anchor);

		void ZoomToArea(LatLngRect area);

		bool FitTo(LatLngRect area);
	}
}
