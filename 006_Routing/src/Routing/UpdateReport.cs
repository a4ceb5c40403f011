/*
 * Holds the outcome of an update check as five cell and version lists, combines several such
 * reports, and turns the updated versions into an entry list. Every list starts as an empty array,
 * so Merge, CreatePlan and AllCells can enumerate them without null checks. Merge concatenates
 * each list across the input reports and removes duplicates. CreatePlan builds the plan from
 * updated versions only, adding unlicensed ones when asked, and AllCells joins up-to-date, updated
 * and unlicensed cells.
 */
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class UpdateReport
    {
        private IEnumerable<IRateRecord> updatedVersions;
        private IEnumerable<IRateRecord> updatedUnlicensedVersions;
        private IEnumerable<IDataSeries> missingLicenses;
        private IEnumerable<OrderedMeasure> cellsRequiringUpdate;
        private IEnumerable<IDataSeries> upToDateCells;

        public UpdateReport()
        {
            UpdatedVersions = new IRateRecord[0];
            UpdatedUnlicensedVersions = new IRateRecord[0];
            CellsRequiringUpdate = new OrderedMeasure[0];
            UpToDateCells = new IDataSeries[0];
            MissingLicenses = new IDataSeries[0];
        }


        public static UpdateReport Merge(
            IEnumerable<UpdateReport> reports)
        {
            var merged = new UpdateReport();
            // Each merged list is materialised with ToList, so it does not re-run the queries over
            // the source reports; an empty input gives a report whose lists are all empty.
            merged.UpdatedVersions = reports.SelectMany(report => report.UpdatedVersions).Distinct().ToList();
            merged.UpdatedUnlicensedVersions = reports.SelectMany(report => report.UpdatedUnlicensedVersions).Distinct().ToList();
            merged.CellsRequiringUpdate =
                reports.SelectMany(report => report.CellsRequiringUpdate).DistinctBy(measure => measure.Underlying)
                    .ToList();
            merged.UpToDateCells = reports.SelectMany(report => report.UpToDateCells).Distinct().ToList();
            merged.MissingLicenses = reports.SelectMany(report => report.MissingLicenses).Distinct().ToList();
            return merged;
        }


        public IEnumerable<IRateRecord> UpdatedVersions
        {
            get { return updatedVersions; }
            internal set { updatedVersions = value; }
        }

        public IEnumerable<IRateRecord> UpdatedUnlicensedVersions
        {
            get { return updatedUnlicensedVersions; }
            internal set { updatedUnlicensedVersions = value; }
        }

        public IEnumerable<IDataSeries> MissingLicenses
        {
            get { return missingLicenses; }
            internal set { missingLicenses = value; }
        }

        public IEnumerable<OrderedMeasure> CellsRequiringUpdate
        {
            get { return cellsRequiringUpdate; }
            internal set { cellsRequiringUpdate = value; }
        }

        public IEnumerable<IDataSeries> UpToDateCells
        {
            get { return upToDateCells; }
            internal set { upToDateCells = value; }
        }

        public EntryList CreatePlan(bool includeUnlicensed = false)
        {
            return CreatePlan(null, includeUnlicensed);
        }

        public EntryList CreatePlan(IKeyFormatter formatter,
            bool includeUnlicensed = false)
        {
            // Unlicensed versions are appended after the licensed ones only when includeUnlicensed
            // is true.
            var versions = includeUnlicensed ? UpdatedVersions.Concat(UpdatedUnlicensedVersions) : UpdatedVersions;
            // A null formatter selects the EntryList constructor that takes no formatter.
            return formatter == null
                ? new EntryList(versions)
                : new EntryList(versions, formatter);
        }

        public IEnumerable<IDataSeries> AllCells
        {
            get
            {
                // Several versions can refer to the same cell, so their cells are deduplicated;
                // the three parts are not deduplicated against each other, CellsRequiringUpdate is
                // not included, and the sequence is rebuilt on every read.
                return UpToDateCells.Concat(UpdatedVersions.Select(version => version.Cell).Distinct()).Concat(MissingLicenses);
            }
        }
    }
}
