/*
 * Wraps a Zone in a view built for binding. The constructor copies each area's vertices once into
 * new point sequences. Name and ZoneType read through to the wrapped zone on every access, and
 * ZoneType maps the zone's stage to a toggle state.
 */
using System.Collections.Generic;
using System.Linq;
namespace Routing
{
    // Like Zone, but conducive for binding
    internal class ZoneDescriptor
    {
        private readonly Zone zone;

        // Populated in constructor
        private IEnumerable<ItemSequence> areas;
        public IEnumerable<ItemSequence> Areas { get { return areas; } private set { areas = value; } }

        internal ZoneDescriptor(Zone sourceZone)
        {
            // Kept so that Name and ZoneType are read live from the zone, whereas Areas holds a
            // copy taken here.
            zone = sourceZone;

            // Populate Areas
            var areas = new List<ItemSequence>();
            foreach (var area in sourceZone.Areas)
            {
                var destinations = new List<GeoPoint4>();
                foreach (var destination in area.Vertices)
                {
                    double origin = destination.Latitude.Degrees;
                    double destination1 = destination.Longitude.Degrees;
                    // Each vertex becomes a latitude/longitude pair, latitude first, so the view
                    // holds no references to the underlying points.
                    destinations.Add(new GeoPoint4(
                        origin,
                        destination1));
                }
                areas.Add(new ItemSequence(destinations));
            }
            // The private setter means Areas is fixed after construction.
            Areas = areas.AsEnumerable();
        }

        public string Name { get { return zone.Name; } }
        public ToggleState ZoneType
        {
            get
            {
                switch (zone.ZoneType)
                {
                    case ProcessStage.Avoid:
                        return ToggleState.Avoid;
                    case ProcessStage.Prefer:
                        return ToggleState.Prefer;
                    // Any stage other than Avoid or Prefer throws when ZoneType is read, not when
                    // the descriptor is built.
                    default:
                        throw new LicensingException(EmbeddedStringTable.ReadString(1032));
                }
            }
        }
    }
}
