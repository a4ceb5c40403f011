/*
 * Zone gives a named region of one ProcessStage kind a list of polygon areas and a description.
 * CodedZone adds a code string and shows its description in ToString.
 */
namespace Routing
{
    internal class Zone
    {
        private ProcessStage zoneType;
        private string name;
        private string description;
        private System.Collections.Generic.List<Polygon2> areas;

        internal Zone(ProcessStage type, string zoneName, Polygon2 area, string zoneDescription)
        {
            ZoneType = type;
            Name = zoneName;
            // The list always starts with the constructor's polygon, and AddArea appends further
            // polygons for the same named zone.
            Areas = new System.Collections.Generic.List<Polygon2> { area };
            Description = zoneDescription;
        }

        public ProcessStage ZoneType { get { return zoneType; } internal set { zoneType = value; } }
        public string Name { get { return name; } internal set { name = value; } }
        public string Description { get { return description; } internal set { description = value; } }
        public System.Collections.Generic.List<Polygon2> Areas { get { return areas; } internal set { areas = value; } }

        /// <summary>
        /// Appends to the list that Areas returns, so any caller already holding that list sees the
        /// new polygon.
        /// </summary>
        internal void AddArea(Polygon2 area) { Areas.Add(area); }

        public override string ToString() { return Name; }
    }

    internal class CodedZone : Zone
    {
        private string code;

        internal CodedZone(ProcessStage type, string zoneName, Polygon2 area, string zoneDescription, string zoneCode) : base(type, zoneName, area, zoneDescription) { Code = zoneCode; }

        public string Code { get { return code; } internal set { code = value; } }

        /// <summary>
        /// Unlike Zone, the text includes the description, but Code is not part of it.
        /// </summary>
        public override string ToString() { return Name + " - " + Description; }
    }
}
