namespace Routing
{
    using System;

    /// <summary>
    /// One chart of a catalogue or holding: name, title, scale, edition and update, dates.
    /// </summary>
    public class CellRecord
    {
        public string CellName { get; set; }
        public string Description { get; set; }
        public int Scale { get; set; }
        public int Edition { get; set; }
        public int Update { get; set; }
        public DateTimeOffset? Issued { get; set; }
        public DateTimeOffset? BaseIssued { get; set; }
        public bool Withdrawn { get; set; }
    }
}
