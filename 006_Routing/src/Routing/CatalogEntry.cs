using System;

namespace Routing
{
    /// <summary>
    /// One catalogue directory record (CATD) of an exchange set's catalogue file: the file it
    /// lists, its implementation, coverage, checksum and comment. Each value is read from the
    /// record when its property is first used.
    /// </summary>
    internal class CatalogEntry
    {
        private readonly ValueRecord _catd;

        internal CatalogEntry(Package source)
        {
            _catd = source.Entries.Find("CATD");
        }

        public string Filename => Text("FILE");
        public string LongFilename => Text("LFIL");
        public string ImplementationMethod => Text("IMPL");
        public string CRC => Text("CRCS");
        public double SouthLat => _catd.GetItem("SLAT").AsDouble();
        public double WestLon => _catd.GetItem("WLON").AsDouble();
        public double NorthLat => _catd.GetItem("NLAT").AsDouble();
        public double EastLon => _catd.GetItem("ELON").AsDouble();

        /// <summary>
        /// The comment, which carries the edition, update and dates as key=value pairs.
        /// </summary>
        public string GetADMNIPath()
        {
            return Text("COMT");
        }

        /// <summary>
        /// An absent subfield reads as null.
        /// </summary>
        private string Text(string tag)
        {
            TaggedValue value = _catd.GetItem(tag);
            return value == null ? null : value.AsString();
        }
    }
}
