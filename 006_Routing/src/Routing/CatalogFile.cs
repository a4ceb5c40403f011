/*
 * Collects catalogue entries in memory and serialises them as records through a RecordWriter built
 * on a descriptor parsed from an embedded byte array. Callers add entries with Add and then call
 * WriteTo. Each entry becomes one record with a single field, and its subfields are filled from
 * the entry's properties in a fixed order. Records are numbered from 1 in insertion order on every
 * write. The list is never cleared, so a second WriteTo call writes every entry again.
 */
namespace Routing {
    internal class CatalogFile {
        /// <summary>
        /// Entries kept in insertion order, and WriteTo emits them in this order.
        /// </summary>
        private System.Collections.Generic.List<VesselPosition> entries = new System.Collections.Generic.List<VesselPosition>(
            );
        /// <summary>
        /// Parsed once, when the class is initialised, and shared by every WriteTo call; each call
        /// hands it to a new RecordWriter.
        /// </summary>
        private static readonly DataFile catalogDescriptor =
            RecordContainer.ParseRecord(
                new byte[] {
                    48, 48, 50, 54, 50, 51, 76, 69, 49, 32, 48, 57, 48, 48, 48, 55, 51, 32, 32, 32,
                    54, 54, 48, 52, 48, 48, 48, 48, 48, 48, 48, 48, 49, 57, 48, 48, 48, 48, 48, 48,
                    48, 48, 48, 49, 48, 48, 48, 48, 52, 56, 48, 48, 48, 48, 49, 57, 67, 65, 84, 68,
                    48, 48, 48, 49, 50, 50, 48, 48, 48, 48, 54, 55, 30, 48, 48, 48, 48, 59, 38, 32,
                    32, 32, 31, 48, 48, 48, 49, 67, 65, 84, 68, 30, 48, 49, 48, 48, 59, 38, 32, 32,
                    32, 73, 83, 79, 47, 73, 69, 67, 32, 56, 50, 49, 49, 32, 82, 101, 99, 111, 114, 100,
                    32, 73, 100, 101, 110, 116, 105, 102, 105, 101, 114, 31, 31, 40, 73, 40, 53, 41, 41, 30,
                    49, 54, 48, 48, 59, 38, 32, 32, 32, 67, 97, 116, 97, 108, 111, 103, 117, 101, 32, 68,
                    105, 114, 101, 99, 116, 111, 114, 121, 32, 70, 105, 101, 108, 100, 31, 82, 67, 78, 77, 33,
                    82, 67, 73, 68, 33, 70, 73, 76, 69, 33, 76, 70, 73, 76, 33, 86, 79, 76, 77, 33,
                    73, 77, 80, 76, 33, 83, 76, 65, 84, 33, 87, 76, 79, 78, 33, 78, 76, 65, 84, 33,
                    69, 76, 79, 78, 33, 67, 82, 67, 83, 33, 67, 79, 77, 84, 31, 40, 65, 40, 50, 41,
                    44, 73, 40, 49, 48, 41, 44, 51, 65, 44, 65, 40, 51, 41, 44, 52, 82, 44, 50, 65,
                    41, 30 });
        /// <summary>
        /// Appends without validation or deduplication; the entry's properties are only read later,
        /// when WriteTo runs.
        /// </summary>
        public void Add(VesselPosition entry) {
            this.entries.Add(
                entry);
        }
        /// <summary>
        /// Writes the catalogue entries as a catalogue file to the stream
        /// </summary>
        /// <param name="output">output Stream</param>
        public void WriteTo(System.IO.Stream output) {
            // The third argument leaves the caller's stream open after the writer is disposed, so
            // the caller keeps ownership of the stream and must close it.
            using(
                var writer = new System.IO.BinaryWriter(
                        output,
                        System.Text.Encoding.UTF8,
                        true)) {
                var recordWriter = new RecordWriter(
                        CatalogFile.catalogDescriptor);
                // The counter is local, so numbering restarts at 1 on each WriteTo call; with
                // three entries the records get 1, 2 and 3 because the post-increment hands out
                // the value before raising it.
                var recordId = 1u;
                foreach(
                    var entry in this.entries) {
                    // Builds one record per entry: the first subfield gets a constant value, the
                    // second the running record number, and the rest the entry's text and numeric
                    // properties. A null Latitude, Longitude, Speed or Heading is written as 0.
                    var field = recordWriter.AddRecord(
                        ).AddField(
                            ResourceStrings.GetString(
                                149939)).SetSubfield(
                                ResourceStrings.GetString(
                                    149948),
                                ResourceStrings.GetString(
                                    116486)).SetSubfield(
                                    ResourceStrings.GetString(
                                        149957),
                                        recordId++).SetSubfield(
                                        ResourceStrings.GetString(
                                            149966),
                                            entry.Identifier).SetSubfield(
                                            ResourceStrings.GetString(
                                                149975),
                                                entry.Callsign).SetSubfield(
                                                ResourceStrings.GetString(
                                                    149984),
                                                    entry.Name).SetSubfield(
                                                    ResourceStrings.GetString(
                                                        149993),
                                                        entry.Destination).SetSubfield(
                                                        ResourceStrings.GetString(
                                                            150029),
                                                            entry.Latitude ?? 0).SetSubfield(
                                                            ResourceStrings.GetString(
                                                                150038),
                                                                entry.Longitude ?? 0).SetSubfield(
                                                                ResourceStrings.GetString(
                                                                    150020),
                                                                    entry.Speed ?? 0).SetSubfield(
                                                                    ResourceStrings.GetString(
                                                                        150047),
                                                                        entry.Heading ?? 0).SetSubfield(
                                                                        ResourceStrings.GetString(
                                                                            150002),
                                                                            entry.Status).SetSubfield(
                                                                            ResourceStrings.GetString(
                                                                                150011),
                                                                                entry.Comment);
                }
                // Serialises all records at once after the loop; with no entries, no records have
                // been added before this call.
                recordWriter.WriteTo(
                    writer);
            }
        }
    }
}
