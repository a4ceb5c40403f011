/*
 * Builds a data series from one XML element. FromXml reads the element from the reader and fills
 * the scalar fields through the GeneralExtensions2 helpers. It then parses the extent with
 * RouteCollection and hands the child version elements to SeriesVersion.FromXml. Each version
 * keeps a reference back to this series, so the series is created and named before its versions
 * are read. Identity is the pair of Name and Provider, used by Equals, the operators and
 * GetHashCode alike.
 */
namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Linq;

    internal class DataSeries : IDataSeries, IEquatable<IDataSeries>
    {
        private IPackageInfo2 provider;
        private string name;
        private string title;
        private long? scale;
        private string unit;
        private bool suppressed;
        private string tags;
        private RouteCollection extent;
        /// <summary>
        /// ReadVersions replaces this list as a whole; Items exposes it as a read-only view typed
        /// as IRateRecord, in document order.
        /// </summary>
        private List<SeriesVersion> versions = new List<SeriesVersion>();

        public DataSeries()
        {
        }

        public IPackageInfo2 Provider
        {
            get { return provider; }
            internal set { provider = value; }
        }

        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }

        public string Title
        {
            get { return title; }
            private set { title = value; }
        }

        public long? Scale
        {
            get { return scale; }
            private set { scale = value; }
        }

        public string Unit
        {
            get { return unit; }
            private set { unit = value; }
        }

        public bool Suppressed
        {
            get { return suppressed; }
            private set { suppressed = value; }
        }

        public string Tags
        {
            get { return tags; }
            private set { tags = value; }
        }

        public IReadOnlyList<IRateRecord> Items
        {
            get { return versions.AsReadOnly(); }
        }

        public RouteCollection Extent
        {
            get { return extent; }
            set { extent = value; }
        }

        internal static DataSeries FromXml(IPackageInfo2 package, XmlReader reader)
        {
            DataSeries series = new DataSeries { Provider = package };
            // The cast needs the reader to be on an element node; ReadFrom consumes that node, so
            // the reader ends up past the element's end tag.
            XElement element = (XElement)XNode.ReadFrom(reader);
            series.Name = GeneralExtensions2.GetElementValue(element, ResourceStrings.GetString(11696));
            series.Title = GeneralExtensions2.GetElementValue(element, ResourceStrings.GetString(27593));
            series.Scale = GeneralExtensions2.GetElementValueOrNull<long>(element, ResourceStrings.GetString(30564), long.Parse);
            series.Unit = GeneralExtensions2.GetElementValue(element, ResourceStrings.GetString(375335));
            series.Suppressed = GeneralExtensions2.GetElementBool(element, ResourceStrings.GetString(375344));
            series.Tags = GeneralExtensions2.GetElementValue(element, ResourceStrings.GetString(375365));
            series.Extent = RouteCollection.FromXml(element.Element(ResourceStrings.GetString(375316)));
            // Runs last so that each version gets a series whose Name and Provider are already
            // set, which its ToString and equality depend on.
            ReadVersions(series, element.Element(ResourceStrings.GetString(375374)));
            return series;
        }

        private static void ReadVersions(DataSeries series, XElement element)
        {
            List<SeriesVersion> list = new List<SeriesVersion>();
            // Only direct children with the version tag are taken, and their order becomes the
            // order of Items, which IsLatestWithdrawn relies on.
            foreach (XElement child in element.Elements(ResourceStrings.GetString(107901)))
            {
                SeriesVersion version = SeriesVersion.FromXml(series, child);
                list.Add(version);
            }
            series.versions = list;
        }

        /// <summary>
        /// Provider is compared with == on an interface type, which is reference equality, so equal
        /// series must share one provider object.
        /// </summary>
        public bool Equals(IDataSeries other)
        {
            return Name == other.Name && Provider == other.Provider;
        }

        public static bool operator ==(DataSeries a, DataSeries b)
        {
            // Covers both operands being null and both being the same instance before any member
            // is touched.
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (!ReferenceEquals(a, null) && !ReferenceEquals(b, null))
            {
                return a.Equals(b);
            }
            return false;
        }

        public static bool operator !=(DataSeries a, DataSeries b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is DataSeries && Equals((IDataSeries)obj);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so this is (name hash * 1987) ^ provider
            // hash, which matches the Name-plus-Provider rule of Equals.
            return Name.GetHashCode() * 1987 ^ Provider.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
