/*
 * Holds one route point: its name, id, position and the kind of leg that starts from it, which
 * Route4 reads when joining it to the next point. Id can change through SetId, while name,
 * position and leg kind are fixed after construction.
 */
namespace Routing
{
    internal class WayPoint2
    {
        public WayPoint2(string name, string id, Coordinate3 position, RouteLeg2.LegKind legType)
        {
            this.Name = name;
            this.Id = id;
            this.Position = position;
            this.LegType = legType;
        }

        public Coordinate3 Position { get; private set; }
        public string Name { get; private set; }
        public string Id { get; private set; }
        public Length2 PortXte { get; set; }
        public Length2 StbXte { get; set; }
        public Length2 SafeDepth { get; set; }

        public RouteLeg2.LegKind LegType { get; private set; }

        public void SetId(string id)
        {
            this.Id = id;
        }
    }
}
