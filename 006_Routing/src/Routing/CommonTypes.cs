/*
 * Declares the routing code's shared vocabulary of enums, interfaces and constants, which hold no
 * state and call nothing except the three Windows loader functions. The interfaces are contracts
 * only: weather and chart views that convert between geographic and screen coordinates, location
 * lookups, gridded weather data, chart installation and asynchronous loading or validation. Most
 * enums take implicit values, so a zero-based enum's default value is its first member, while
 * enums starting at 1 have no member for default zero. The native wrapper expects a module handle
 * from LoadLibrary before GetProcAddress or FreeLibrary are called with it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using LORVETRO.NorreDor.Data;
using OBBEBEX.Charts;

namespace Routing
{
	/// <summary>
	/// Calm through High take the implicit values 0 to 5, and Storm, Severe and Extreme jump to 13,
	/// 50 and 90, so a cast such as (SeaStateCode)7 yields an unnamed value that no member matches.
	/// </summary>
	internal enum SeaStateCode
	{
		Calm,
		Light,
		Moderate,
		Rough,
		VeryRough,
		High,
		Storm = 13,
		Severe = 50,
		Extreme = 90
	}

	internal enum ChartMode
	{
		Off,
		On,
		Auto
	}

	internal interface IWeatherSource
	{
		/// <summary>
		/// Each Try method puts its out result first and returns whether the conversion or clip
		/// worked; the output is only meaningful when it returns true.
		/// </summary>
		bool TryProject(out Vector2 result, Coordinate3 coordinate);

		bool TryProject(out Vector2 result, GeoPoint point);

		bool TryUnproject(out GeoPoint result, Vector2 point);

		Vector2 Project(GeoPoint point);

		int Scale
		{
			get;
		}

		/// <summary>
		/// Scale, center and heading are read as properties but changed only through these setters,
		/// each of which also takes a CellIndex anchor.
		/// </summary>
		void SetScale(int scale, CellIndex anchor);

		Coordinate3 Center
		{
			get;
		}

		GeoBox OuterSearchArea
		{
			get;
		}

		GeoBox InnerSearchArea
		{
			get;
		}

		void SetCenter(Coordinate3 center, CellIndex anchor);

		void ZoomToArea(GeoBox area);

		Angle Heading
		{
			get;
		}

		void SetHeading(Angle heading, CellIndex anchor);

		GeoBox VisibleArea
		{
			get;
		}

		bool TryClipEdge(out Polyline result, SphericalEdge edge);

		bool TryClipEdges(out Polyline result, IEnumerable<SphericalEdge> edges);

		bool TryClipPolygon(out RingSet result, SphericalPolygon polygon);

		RingSet ClipRing(List<GeoPoint> points);

		Length2 SegmentTolerance
		{
			get;
		}

		bool FitTo(GeoBox area);

		bool Pan(PixelOffset offset, bool force);

		Length2 BaseResolution
		{
			get;
			set;
		}

		int SearchMargin
		{
			get;
			set;
		}

		PixelOffset ViewSize
		{
			get;
			set;
		}

		GeoBox UnprojectArea(IntRect2 area, IntRect2 margin);

		IntRect2 ViewBounds
		{
			get;
		}
	}

	/// <summary>
	/// Members start at 1, so default(SortOrder) is 0 and equals neither Ascending nor Descending;
	/// the same holds for Orientation, Priority2 and Direction2.
	/// </summary>
	internal enum SortOrder
	{
		Ascending = 1,
		Descending
	}

	internal interface ILocationLookup<T>
	{
		/// <summary>
		/// The Try forms report a failed lookup through their bool result, while Lookup and
		/// LookupFromSource must return a T directly; the FromSource variants take an explicit
		/// IWeatherSource2 instead of whichever one the implementation holds.
		/// </summary>
		bool TryLookup(double latitude, double longitude, DateTime time, out T value);

		bool TryLookupFromSource(double latitude, double longitude, DateTime time, IWeatherSource2 source, out T value);

		T Lookup(double latitude, double longitude, DateTime time);

		T LookupFromSource(double latitude, double longitude, DateTime time, IWeatherSource2 source);
	}

	/// <summary>
	/// Unlike its neighbours this enum is public, so it can appear in the public members of this
	/// assembly.
	/// </summary>
	public enum ResultStatus
	{
		Success,
		Partial,
		Failed
	}

	internal enum ExportFormat
	{
		Csv,
		Json,
		Xml,
		Pdf
	}

	internal enum DisplayMode
	{
		Compact,
		Detailed,
		SummaryView
	}

	/// <summary>
	/// T is covariant and restricted to value types. X, Y, Z and Length all share the item type
	/// T.
	/// </summary>
	public interface IExtremes<out T> : IItemSource<T> where T : struct
	{
		T X {
			get;
		}

		T Y {
			get;
		}

		T Z {
			get;
		}

		T Length {
			get;
		}
	}

	public interface IGridDefinition
	{
		int ValuesPerPoint {
			get;
		}

		double StartLatitude {
			get;
		}

		double StartLongitude {
			get;
		}

		double EndLatitude {
			get;
		}

		double EndLongitude {
			get;
		}

		double LatitudeStep {
			get;
		}

		double LongitudeStep {
			get;
		}

		int LatitudeCount {
			get;
		}

		int LongitudeCount {
			get;
		}

		int TimeCount {
			get;
		}

		DateTime StartTime {
			get;
		}

		DateTime EndTime {
			get;
		}

		bool IsEmpty {
			get;
		}

		/// <summary>
		/// Reports the time window through two out indices, so callers read both lower and upper
		/// after the call.
		/// </summary>
		void GetIndices(DateTime time, out int lower, out int upper);

		DateTime GetTime(int index);

		/// <summary>
		/// The time, latitude and longitude indices are bounded by TimeCount, LatitudeCount and
		/// LongitudeCount. The Try form returns false instead of throwing.
		/// </summary>
		bool TryGetRecord(int timeIndex, int latitudeIndex, int longitudeIndex, out WeatherDataShort record);

		bool TryGetDouble(int timeIndex, int latitudeIndex, int longitudeIndex, out double value);
	}

	internal enum ChartPeriod
	{
		Hourly,
		Daily,
		Weekly,
		Monthly,
		Quarterly,
		Yearly,
		Decade
	}

	internal enum Orientation
	{
		Horizontal = 1,
		Vertical
	}

	internal interface IRecordSource<T>
	{
		IEnumerator<T> Enumerate(LatLngRect bounds);
	}

	internal interface IChartInstallManager
	{
		IEnumerable<InstalledChartEntry> List
		{
			get;
		}

		bool WorkingHard {
			get;
		}

		bool AllowDelete {
			get;
		}

		bool SuppressAvcsHoldingManagement {
			get;
		}

		void Refresh();

		void Reset();

		void Install(string[] names);

		void Uninstall(string[] names);
	}

	internal enum SelectionState
	{
		None,
		Selected
	}

	/// <summary>
	/// The struct constraint limits T to value types.
	/// </summary>
	internal interface IValueSet<out T> where T : struct
	{
		T[] Values {
			get;
		}
	}

	/// <summary>
	/// GridAndLabels is 3, the bitwise union of ShowGrid (1) and ShowLabels (2), so HasFlag tests
	/// for either of those bits succeed on it.
	/// </summary>
	[Flags]
	internal enum ChartFlags
	{
		None = 0,
		ShowGrid = 1,
		ShowLabels = 2,
		ShowLegend = 4,
		ShowAll = 3,
		GridAndLabels = 3
	}

	internal interface IAsyncLoader
	{
		Task<ITransferSession> LoadAsync(ApiRequest request, CancellationToken cancellationToken);
	}

	internal enum Priority2
	{
		Low = 1,
		Normal,
		High
	}

	internal enum ColorScheme
	{
		Default,
		Light,
		Dark,
		Contrast,
		Custom,
		Monochrome
	}

	internal enum ZoomLevel
	{
		Nearest,
		Near,
		Far,
		Farthest
	}

	internal static class NativeLibrary
	{
		/// <summary>
		/// The string parameter is marshalled as an ANSI string, and because exact spelling is not
		/// required the runtime can bind this entry point to the ANSI export of the function.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
		public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string fileName);

		[DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
		public static extern IntPtr GetProcAddress(IntPtr module, [MarshalAs(UnmanagedType.LPStr)] string procName);

		[DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
		public static extern bool FreeLibrary(IntPtr module);
	}

	internal static class ChartConstants
	{
		internal const int SmallStep = 10;

		internal const int LargeStep = 11;

		internal const int LayerBase = 0;

		internal const int LayerOverlay = 1;

		internal const int ViewNorth = 0;

		internal const int ViewSouth = 1;

		internal const int AxisX = 0;

		internal const int AxisY = 1;

		internal const int AxisZ = 2;

		internal const int AxisTime = 3;

		internal const int AxisDepth = 4;

		internal const int PhaseStart = 0;

		internal const int PhaseMiddle = 1;

		internal const int PhaseEnd = 2;

		/// <summary>
		/// PhaseLast and PhaseEnd are both 2, so they compare equal and cannot both label cases in
		/// one switch statement.
		/// </summary>
		internal const int PhaseLast = 2;

		internal const int PhaseExtra = 3;

		internal const int PhaseFinal = 4;

		internal const int QualityLow = 0;

		internal const int QualityMedium = 1;

		internal const int QualityHigh = 2;

		internal const int SizeSmall = 0;

		internal const int SizeMedium = 1;

		internal const int SizeLarge = 2;

		internal const int SizeXLarge = 3;
	}

	/// <summary>
	/// Backed by byte, so each value must lie between 0 and 255; the largest here is 130.
	/// </summary>
	internal enum Threshold : byte
	{
		Low10 = 10,
		Medium20 = 20,
		High100 = 100,
		Severe110 = 110,
		Critical120 = 120,
		Extreme130 = 130
	}

	internal interface IAsyncValidator
	{
		Task<AuthSession> ValidateAsync(bool force);
	}

	internal interface IAsyncItem
	{
		string Name {
			get;
		}

		string ErrorDisplayTarget {
			get;
		}

		bool Busy {
			get;
		}

		Task CheckOnlineAsync();

		Task CheckFolderAsync(string folder);

		void HandleDroppedFiles(string[] files);
	}

	/// <summary>
	/// Levels run 0 to 5 in rising severity, so a numeric comparison such as level &gt;=
	/// LogLevel.Warning selects Warning, Error and Fatal.
	/// </summary>
	internal enum LogLevel
	{
		Trace,
		Debug,
		Information,
		Warning,
		Error,
		Fatal
	}

	internal interface IKeyFormatter
	{
		string FormatKey(IRateRecord record);
	}

	/// <summary>
	/// Marked obsolete, so using this interface produces a compiler warning.
	/// </summary>
	[Obsolete("Don't use this in new code")]
	internal interface ILegacyReader
	{
		/// <summary>
		/// Sources are passed with the in modifier, a read-only reference the implementation cannot
		/// reassign.
		/// </summary>
		bool TryProject(out FloatPoint result, [Tag] in GeoCoordinate source);

		bool TryProject(out FloatPoint result, [Tag] in HexCoordinate source);

		bool TryUnproject(out HexCoordinate result, [Tag] in FloatPoint source);

		FloatPoint Project([Tag] in HexCoordinate source);

		bool TryClipEdge(out PolylineSet result, Interval interval);

		bool TryClipEdges(out PolylineSet result, IEnumerable<Interval> intervals);

		bool TryClipPolygon(out RingSet2 result, Polygon2 polygon);

		RingSet2 ClipRing(List<HexCoordinate> points);
	}

	internal enum Direction2
	{
		Forward = 1,
		Backward
	}

	internal interface IPageSource
	{
		GeoBox Bounds
		{
			get;
		}
	}
}
