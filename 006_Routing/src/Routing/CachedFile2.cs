using System;

namespace Routing
{
    /// <summary>
    /// One cached week file of a vessel's fixes: its file name, the week start it is keyed by, the
    /// span of fixes it holds, and whether that span still falls short of the whole week.
    /// </summary>
    internal class CachedFile2
    {
        private string fileName;
        private DateTime fileDate;
        private DateTime fromDate;
        private DateTime toDate;
        private bool incomplete;

        public string FileName { get => fileName; set => fileName = value; }
        public DateTime FileDate { get => fileDate; set => fileDate = value; }
        public DateTime FromDate { get => fromDate; set => fromDate = value; }
        public DateTime ToDate { get => toDate; set => toDate = value; }
        public bool Incomplete { get => incomplete; set => incomplete = value; }
    }
}
