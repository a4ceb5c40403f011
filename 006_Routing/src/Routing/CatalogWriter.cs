/*
 * Builds a catalogue of cells in memory and writes it to a file in one pass. WriteCatalog first
 * adds a fixed header entry. Then, depending on the toggle, it lists each cell's versions either
 * all under one edition directory with their file references deduplicated, or each version under
 * its own update subdirectory with its own file references. Both listings use AddCellEntry for the
 * per-version entry, which calls BuildComment, and both decide withdrawal the same way. Only after
 * every entry has been collected is the target file created and the CatalogFile serialised into
 * it.
 */
using System.Linq;

namespace Routing {
    /// <summary>
    /// Holds no state, so one instance can write any number of catalogues.
    /// </summary>
    internal class CatalogWriter {
        public CatalogWriter(
        )
        {
        }
        /// <summary>
        /// Writes a catalogue of the given cells to the specified file
        /// </summary>
        /// <param name="path">file to write to</param>
        /// <param name="inUseCells">Cells to add</param>
        /// <param name="catalog">Catalog</param>
        /// <param name="catalogType">Catalog type</param>
        public void WriteCatalog(
            string path,
            System.Collections.Generic.List<CellUpdateTracker> inUseCells,
            Catalog catalog,
            ToggleState2 catalogType
            )
        {
            // Entries accumulate here in the order they are added, and that order is the record
            // order in the output.
            var catalogFile = new CatalogFile(
                );
            // The same volume text becomes the Name of every entry, including the header.
            string volume = ResourceStrings.GetString(379376);
            // The header is added before any cell, so it is always the first record; it has no
            // callsign, coordinates or status.
            catalogFile.Add(
                new VesselPosition() {
                    Identifier = ResourceStrings.
                        GetString(
                            153315),
                    Name = volume,
                    Destination = ResourceStrings.
                        GetString(
                            379389),
                    Comment = ResourceStrings.
                        GetString(
                            379396) });
            // Off lists by edition and On by update; any other value throws before the file is
            // created, so an existing file at path is left untouched.
            switch(
                catalogType) 
            {
                case ToggleState2.Off: {
                    this.AddCellsByEdition(
                        inUseCells,
                        catalog,
                        catalogFile,
                        volume);
                    break;
                }
                case ToggleState2.On: {
                    this.AddCellsByUpdate(
                        inUseCells,
                        catalog,
                        catalogFile,
                        volume);
                    break;
                }
                default: {
                    throw new System.ArgumentOutOfRangeException(
                        ResourceStrings.GetString(
                            379453),
                        catalogType,
                        ResourceStrings.GetString(
                            379480) + catalogType.ToString(
                            ));
                }
            }
            // File.Create creates or truncates the file only after the whole catalogue has been
            // built, so a failure while gathering entries leaves the target as it was. Disposing
            // the stream here closes it, since CatalogFile.WriteTo leaves it open.
            using(
                var stream = System.IO.File.Create(
                        path))
            {
                catalogFile.WriteTo(
                    stream);
            }
        }
        /// <summary>
        /// Puts every version of a cell under one directory built from the first version, so all
        /// updates of an edition share a path. Cells without versions add nothing.
        /// </summary>
        private void AddCellsByEdition(
            System.Collections.Generic.List<CellUpdateTracker> cells,
            Catalog catalog,
            CatalogFile catalogFile,
            string volume
            )
        {
            foreach(
                var cell in cells) {
                var page = catalog.FindPage(
                        cell.CellName);
                var first = cell.Versions.FirstOrDefault(
                        );
                if(first != null) {
                    string countryCode = first.CountryCode;
                    string cellName = cell.CellName;
                    int edition = first.EditionNumber;
                    // Example: country code "AB", cell "CELL1" and edition 4 give AB/CELL1/4,
                    // using the platform's directory separator.
                    string editionPath = System.IO.Path.Combine(
                            countryCode,
                            cellName,
                            edition.ToString(
                                ));
                    foreach(
                        var version in cell.Versions) {
                        var filter = new {
                            Edition = version };
                        // Withdrawal rule: an explicit flag on the version wins. Otherwise the
                        // first CatCell item with an equal version number decides. With neither,
                        // the version counts as not withdrawn.
                        var withdrawn = false;
                        if(filter.Edition.IsWithdrawal.HasValue) {
                            withdrawn = filter.Edition.IsWithdrawal.Value;
                        }
                        else if(cell.CatCell != null) {
                            var record = cell.CatCell.Items.FirstOrDefault(
                                        rate => 
                                        {
                                            return rate.VersionNumber == filter.Edition.Version;
                                        });
                            if(record != null) {
                                withdrawn = record.IsWithdrawal;
                            }
                        }
                        this.AddCellEntry(
                            catalogFile,
                            volume,
                            editionPath,
                            filter.Edition,
                            withdrawn);
                    }
                    // Gathers the file references of all versions and keeps one per key built from
                    // checksum and file name, so a file shared by several versions is listed once.
                    // These entries follow all of the cell's version entries.
                    foreach(
                        var fileReference in EnumerableExtensions.DistinctBy(
                                 from cellVersion in cell.Versions
                                 from reference in cellVersion.FileReferences
                                 select reference,
                                 reference => reference.Checksum + ResourceStrings.GetString(
                                        467250) + reference.FileName)) {
                        // File entries carry no callsign, comment or coordinates; the checksum
                        // goes into Status.
                        var entry = new VesselPosition() {
                            Identifier = System.IO.Path.Combine(
                                    editionPath,
                                    fileReference.FileName),
                            Name = volume,
                            Destination = fileReference.IMPL,
                            Status = fileReference.Checksum };
                        catalogFile.Add(
                            entry);
                    }
                }
            }
        }
        /// <summary>
        /// Identifier is the directory plus cell name and extension, and Callsign holds the same
        /// resource text that opens the comment. A withdrawn version is reported with edition 0 in
        /// the comment. The bounds map SLAT to Latitude, WLON to Longitude, NLAT to Speed and ELON
        /// to Heading, which fixes their subfield positions in CatalogFile.
        /// </summary>
        private void AddCellEntry(
            CatalogFile catalogFile,
            string volume,
            string directory,
            CellInfo cellInfo,
            bool withdrawn
            )
        {
            var entry = new VesselPosition() {
                    Identifier = System.IO.Path.Combine(
                            directory,
                            cellInfo.CellName + cellInfo.CellFileExtension), Callsign =
                            ResourceStrings.GetString(
                                379511) ,
                            Name = volume,
                        Destination = cellInfo.IMPL,
                            Status = cellInfo.Checksum,
                            Comment = this.BuildComment(withdrawn ? 0 : cellInfo.EditionNumber,
                            cellInfo.UpdateNumber, CellInfo.FormatDate(cellInfo.UADT),
                            CellInfo.FormatDate(cellInfo.IssueDate)) ,
                            Latitude = cellInfo.SLAT,
                            Longitude = cellInfo.WLON,
                            Speed = cellInfo.NLAT,
                            Heading = cellInfo.ELON };
            catalogFile.Add(
                entry);
        }
        /// <summary>
        /// Unlike the edition listing, each version gets its own subdirectory, and its file
        /// references are added right after it without deduplication.
        /// </summary>
        private void AddCellsByUpdate(
            System.Collections.Generic.List<CellUpdateTracker> cells,
            Catalog catalog,
            CatalogFile catalogFile,
            string volume
            )
        {
            foreach(
                var cell in cells) {
                var page = catalog.FindPage(
                        cell.CellName);
                var first = cell.Versions.FirstOrDefault(
                        );
                if(first != null) {
                    foreach(
                        var version in cell.Versions) {
                        var filter = new {
                            Edition = version };
                        // Country code and edition come from the first version, but the last
                        // component comes from the current version's minor number: edition 4 with
                        // minor 2 gives AB/CELL1/4/2.
                        var updatePath = System.IO.Path.Combine(
                                first.CountryCode,
                                cell.CellName,
                                first.EditionNumber.ToString(
                                    ),
                                filter.Edition.Version.Minor.ToString(
                                        ));
                        // Same withdrawal rule as in the edition listing: explicit flag first,
                        // then the matching CatCell item, else false.
                        var withdrawn = false;
                        if(filter.Edition.IsWithdrawal.HasValue) {
                            withdrawn = filter.Edition.IsWithdrawal.Value;
                        }
                        else if(cell.CatCell != null) {
                            var record = cell.CatCell.Items.FirstOrDefault(
                                        rate => 
                                        {
                                            return rate.VersionNumber == filter.Edition.Version;
                                        });
                            if(record != null) {
                                withdrawn = record.IsWithdrawal;
                            }
                        }
                        this.AddCellEntry(
                            catalogFile,
                            volume,
                            updatePath,
                            filter.Edition,
                            withdrawn);
                        // A file referenced by two versions appears twice, once under each update
                        // directory.
                        foreach(
                            var fileReference in filter.Edition.FileReferences) {
                            var entry = new VesselPosition() {
                                    Identifier = System.IO.Path.Combine(
                                            updatePath,
                                            fileReference.FileName),
                                    Name = volume,
                                    Destination = fileReference.IMPL,
                                    Status = fileReference.Checksum };
                            catalogFile.Add(
                                entry);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the catalogue comment field from the cell edition, update number and dates
        /// </summary>
        /// <param name="edition">cell edition, 0 when withdrawn</param>
        /// <param name="updateNumber">cell update number</param>
        /// <param name="updateDate">formatted update application date</param>
        /// <param name="issueDate">formatted issue date</param>
        /// <returns>The comment text</returns>
        private string BuildComment(
            int edition,
            int updateNumber,
            string updateDate,
            string issueDate
            )
        {
            // Parts are added in a fixed order: prefix, edition, update, optional update date,
            // issue date, suffix.
            var builder = new System.Text.StringBuilder(
                );
            builder.Append(
                    ResourceStrings.GetString(
                        379511));
            // Example: a withdrawn cell at update 5 yields the prefix, the edition label followed
            // by 0, then the update label followed by 5.
            builder.Append(
                    ResourceStrings.GetString(
                        379534) + edition);
            builder.Append(
                    ResourceStrings.GetString(
                        379547) + updateNumber);
            // A null or empty update date drops this part, while the issue date below is appended
            // unconditionally, even when empty.
            if(!string.IsNullOrEmpty(
                        updateDate)) {
                builder.Append(
                    ResourceStrings.GetString(
                        379560) + updateDate);
            }
            builder.Append(
                    ResourceStrings.GetString(
                        379573) + issueDate);
            builder.Append(
                    ResourceStrings.GetString(
                        17223));
            return builder.ToString(
                );
        }
    }
}
