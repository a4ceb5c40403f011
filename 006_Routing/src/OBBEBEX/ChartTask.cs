using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Routing;

namespace OBBEBEX
{
    /// <summary>
    /// A request to install or update the charts of a region: the polygons the host adds (an
    /// area), the charts along a route, a set of charts, or all holdings. The charts pane runs it
    /// through ChartUpdateViewModel.StartChartUpdate.
    /// </summary>
    [Guid("DC11DEBC-6CAD-46CC-BAF2-A6ABBDC29658")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ChartTask : IChartTask
    {
        private readonly List<OverlayShape> polygons = new List<OverlayShape>();

        private readonly EntryFilter region;

        private LicenceSummaryBuilder.MissingLicenceMode missingLicenceMode = LicenceSummaryBuilder.MissingLicenceMode.Include;

        /// <summary>
        /// The host creates an empty task, names it and adds its polygons.
        /// </summary>
        public ChartTask()
        {
            Name = string.Empty;
        }

        internal ChartTask(EntryFilter region, string name)
        {
            this.region = region;
            Name = name;
        }

        internal ChartTask(EntryFilter region, Route5 route)
            : this(region, route.Name)
        {
            ForRoute = true;
        }

        public string Name { get; set; }

        /// <summary>
        /// The polygon is the "polygon" element with an "exterior" of "latitude,longitude" pairs
        /// that GeoXmlExtensions reads.
        /// </summary>
        public void AddPolygon(string polygonName, int overlayId, string polygonXml)
        {
            polygons.Add(new OverlayShape { Name = polygonName, OverlayId = overlayId, PolygonXml = polygonXml });
        }

        internal List<OverlayShape> Polygons
        {
            get
            {
                return polygons;
            }
        }

        internal bool ForRoute { get; private set; }

        /// <summary>
        /// Kept with an order made from this task, so the order says what it was for.
        /// </summary>
        internal XElement Purpose
        {
            get
            {
                return new XElement("ChartTask", new XAttribute("Name", Name ?? string.Empty),
                    polygons.Select(polygon => XElement.Parse(polygon.PolygonXml)));
            }
        }

        /// <summary>
        /// The filter given to the task, or else the charts inside any of its polygons.
        /// </summary>
        internal EntryFilter GetRegion()
        {
            if (region != null)
            {
                return region;
            }
            return EntryFilter.Intersection(polygons.Select(polygon => EntryFilter.FromSource(XElement.Parse(polygon.PolygonXml).ToLatLonPath())).ToArray());
        }

        internal EntryFilter GetChartSelection()
        {
            return GetRegion();
        }

        /// <summary>
        /// Charts of the region that have no licence are offered for purchase, except when every
        /// holding is updated.
        /// </summary>
        internal LicenceSummaryBuilder.MissingLicenceMode GetMissingLicenceMode()
        {
            return missingLicenceMode;
        }

        /// <summary>
        /// Updates every chart held.
        /// </summary>
        internal static ChartTask CreateUpdateAll()
        {
            return new ChartTask(EntryFilter.ForAll(), string.Empty) { missingLicenceMode = LicenceSummaryBuilder.MissingLicenceMode.Exclude };
        }

        internal static ChartTask CreateDefault()
        {
            return CreateUpdateAll();
        }

        internal static ChartTask Create()
        {
            return CreateUpdateAll();
        }
    }
}
