/*
 * Reads one update record from an XML element: a handle, a from and a to week-and-year pair, and
 * the update ID, hash and size found under DataDownload.
 */
using System;
using System.Xml.Linq;

namespace Routing {
    internal class UpdateEntry
    {
        public int Handle { get; set; }
        public int FromWeek { get; set; }
        public int FromYear { get; set; }
        public int ToWeek { get; set; }
        public int ToYear { get; set; }
        public string UpdateID { get; set; }
        public string Hash { get; set; }
        public int Size { get; set; }

        /// <summary>
        /// A missing element gives a null whose Value access throws, and int.Parse throws on a bad
        /// number. Either way the error is wrapped in one generic exception whose inner exception
        /// holds the real cause, so the outer message never names the failing field.
        /// </summary>
        public UpdateEntry(XElement node) {
            try {
                Handle = int.Parse(node.Element("Handle").Value);
                var fWeek = node.Element("FromWeek");
                FromWeek = int.Parse(fWeek.Element("Week").Value);
                FromYear = int.Parse(fWeek.Element("Year").Value);
                var tWeek = node.Element("ToWeek");
                ToWeek = int.Parse(tWeek.Element("Week").Value);
                ToYear = int.Parse(tWeek.Element("Year").Value);
                var data = node.Element("DataDownload");
                UpdateID = data.Element("UpdateID").Value;
                Hash = data.Element("Hash").Value;
                Size = int.Parse(data.Element("Size").Value);
            } catch(Exception exception) {
                throw new Exception("Bad Wind Entity!", exception);
            }
        }
    }
}
