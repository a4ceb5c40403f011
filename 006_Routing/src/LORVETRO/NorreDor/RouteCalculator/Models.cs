/*
 * Holds the input model for route calculation: polygon exclusion areas, and a container that
 * bundles propulsion, bathymetry, weather and exclusion-area data. ExclusionAreaFacade keeps a
 * list of ExclusionArea polygons and answers point and segment queries by passing each area's test
 * to PolygonGeometry. Facade owns one of each data facade. Its Clone builds a fresh Facade, and
 * CopyFrom then replaces every member with the result of that member's own Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Routing;

namespace LORVETRO.NorreDor.RouteCalculator {

    [Serializable]
    public class ExclusionAreaFacade : System.ICloneable {
        /// <summary>
        /// Starts empty; CopyFrom replaces the whole list instead of editing it in place.
        /// </summary>
        public List<ExclusionArea> Areas { get; private set; } = new List<ExclusionArea>();

        public ExclusionAreaFacade() { }

        /// <summary>
        /// Builds a facade holding one area: a fixed four-corner polygon named from the resource
        /// table and typed Failed, so CrossesAreas gives Option5 for any segment crossing it.
        /// </summary>
        public ExclusionAreaFacade(string tag) {
            var polygon = new Polygon();
            polygon.AddPoint(new Bathymetry.Coordinate(0.959931, 0.052359));
            polygon.AddPoint(new Bathymetry.Coordinate(0.959931, 0.069813));
            polygon.AddPoint(new Bathymetry.Coordinate(0.977384, 0.069813));
            polygon.AddPoint(new Bathymetry.Coordinate(0.977384, 0.052359));
            Areas.Add(new ExclusionArea(ResourceStrings.GetString(407652), ResultStatus.Failed, polygon));
        }

        public void AddArea(ExclusionArea area) {
            Areas.Add(area);
        }

        public void Clear2() {
            Areas?.Clear();
        }

        public bool ContainsPoint(Bathymetry.Coordinate position) {
            // False for a null or empty list; otherwise true as soon as any area's Contains test
            // succeeds.
            return Areas != null && Areas.Count > 0 && Areas.Any(it => it.Contains(position));
        }

        /// <summary>
        /// Only the first crossed area in list order decides the result, because every path inside
        /// the loop returns: Partial gives Option4, Failed gives Option5 and any other type gives
        /// Option6. With no list, no areas or no crossing the result is Option0. Example: a segment
        /// crossing a Success area listed before a Failed one gives Option6.
        /// </summary>
        public Weekday2 CrossesAreas(Bathymetry.Coordinate c0, Bathymetry.Coordinate c1) {
            if (Areas != null) {
                if (Areas.Count > 0) {
                    foreach (var area in Areas.Where(it => it.Crosses(c0, c1))) {
                        switch (area.Type) {
                            case ResultStatus.Partial:
                                return Weekday2.Option4;

                            case ResultStatus.Failed:
                                return Weekday2.Option5;
                        }

                        return Weekday2.Option6;
                    }
                }
            }

            return Weekday2.Option0;
        }

        public override string ToString() {
            return Areas.ToString();
        }

        public void CopyFrom(ExclusionAreaFacade exclusionAreaFacade) {
            // Each source area goes through ExclusionArea.Clone, so the new list holds new
            // ExclusionArea objects in the same order.
            Areas = exclusionAreaFacade.Areas.Select(it => it.Clone() as ExclusionArea).ToList();
        }

        public object Clone() {
            var facade = new ExclusionAreaFacade();
            facade.CopyFrom(this);
            return facade;
        }
    }

    [Serializable]
    public class ExclusionArea : System.ICloneable {
        public string Name { get; set; }
        public ResultStatus Type { get; set; }
        public Polygon Boundary { get; set; }

        /// <summary>
        /// Defaults give an unnamed Success area with an empty boundary; Clone overwrites all three
        /// through CopyFrom.
        /// </summary>
        public ExclusionArea() {
            Name = string.Empty;
            Type = ResultStatus.Success;
            Boundary = new Polygon();
        }

        public ExclusionArea(string name, ResultStatus type, Polygon polygon) {
            Name = name;
            Type = type;
            Boundary = polygon;
        }

        public void Clear() {
            Boundary.Clear();
        }

        public void AddPoint(Bathymetry.Coordinate position) {
            Boundary.AddPoint(position);
        }

        public bool Contains(Bathymetry.Coordinate position) {
            return PolygonGeometry.PointInPolygon(position, Boundary);
        }

        public bool Crosses(Bathymetry.Coordinate c0, Bathymetry.Coordinate c1) {
            return PolygonGeometry.SegmentCrossesPolygon(c0, c1, Boundary);
        }

        public override string ToString() {
            return Name + Type.ToString() + Boundary.ToString();
        }

        /// <summary>
        /// Copies the three properties by assignment; Boundary is assigned directly, without a
        /// Clone call.
        /// </summary>
        public void CopyFrom(ExclusionArea exclusionArea) {
            Name = exclusionArea.Name;
            Type = exclusionArea.Type;
            Boundary = exclusionArea.Boundary;
        }

        public object Clone() {
            var area = new ExclusionArea();
            area.CopyFrom(this);
            return area;
        }
    }

    #region Facade
    [Serializable]
    public class Facade : System.ICloneable {
        #region Public Properties
        public PropulsionCalculatorFacade PropulsionCalculator { get; set; }
        public Bathymetry.BathymetryDataFacade BathymetryData { get; set; }
        public Weather.WeatherDataFacade WeatherData { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays null until assigned; ToString and CopyFrom reach
        /// it only through null-conditional access.
        /// </summary>
        public ExclusionAreaFacade ExclusionAreas { get; set; }
        #endregion

        #region Construction
        /// <summary>
        /// Default Construction.
        /// </summary>
        public Facade() {
            PropulsionCalculator = new PropulsionCalculatorFacade();
            BathymetryData = new Bathymetry.BathymetryDataFacade();
            WeatherData = new Weather.WeatherDataFacade();
        }

        /// <summary>
        /// Minimal Construction
        /// </summary>
        public Facade(bool readVesselModelData) {
            // The flag goes straight to the propulsion facade; the other members are built as in
            // the default constructor.
            PropulsionCalculator = new PropulsionCalculatorFacade(readVesselModelData);
            BathymetryData = new Bathymetry.BathymetryDataFacade();
            WeatherData = new Weather.WeatherDataFacade();
        }

        /// <summary>
        /// Runs the default constructor first, then replaces the weather facade it just built with
        /// the given one.
        /// </summary>
        public Facade(Weather.WeatherDataFacade wdf) : this() {
            WeatherData = wdf;
        }

        public Facade(Data.VesselModel vesselModel, Weather.WeatherDataFacade wdf, bool readSpeedPowerModelData, bool readPropellerModelData, bool readPropulsionModelData) {
            PropulsionCalculator = new PropulsionCalculatorFacade(vesselModel, readSpeedPowerModelData, readPropellerModelData, readPropulsionModelData);
            BathymetryData = new Bathymetry.BathymetryDataFacade();
            WeatherData = wdf;
        }
        #endregion

        #region Public Methods
        public override string ToString() {
            // Joins the four members' texts with the same resource string as separator; a null
            // bathymetry, weather or exclusion member adds an empty string.
            return PropulsionCalculator.ToString() + ResourceStrings.GetString(17223) + BathymetryData?.ToString() + ResourceStrings.GetString(17223) + WeatherData?.ToString() + ResourceStrings.GetString(17223) + ExclusionAreas?.ToString();
        }

        public void CopyFrom(Facade facade) {
            // The first three members are read without null checks, so the source must have them
            // set; ExclusionAreas stays null when the source's is null.
            PropulsionCalculator = facade.PropulsionCalculator.Clone() as PropulsionCalculatorFacade;
            BathymetryData = facade.BathymetryData.Clone() as Bathymetry.BathymetryDataFacade;
            WeatherData = facade.WeatherData.Clone() as Weather.WeatherDataFacade;
            ExclusionAreas = facade.ExclusionAreas?.Clone() as ExclusionAreaFacade;
        }

        public object Clone() {
            // The members built by the default constructor are replaced at once by CopyFrom.
            var facade = new Facade();
            facade.CopyFrom(this);
            return facade;
        }
        #endregion
    }
    #endregion
}
