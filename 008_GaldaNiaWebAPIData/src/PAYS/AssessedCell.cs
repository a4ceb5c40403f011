/*
 * Pairs a cell name with a from time and position and a to time and position. SetCellsRequest
 * carries a collection of these.
 */
using System;

namespace GaldaNia.Web.APIData.PAYS
{
    public class AssessedCell
    {
        public string CellName { get; set; }
        public DateTime FromDate { get; set; }
        public double FromLat { get; set; }
        public double FromLon { get; set; }
        public DateTime ToDate { get; set; }
        public double ToLat { get; set; }
        public double ToLon { get; set; }
    }
}
