/*
 * Maps a seaPlanner XML document onto classes that XmlSerializer fills and writes. WeatherForecast
 * is the root: it holds header text and a WeatherDataContent, which holds a GridDescriptor with
 * its WeatherParameter entries plus arrays of tropical lows and critical areas. Series of numbers
 * and times are stored as whitespace-separated text inside a single element. XmlItemList handles
 * such an element through IXmlSerializable, writing items joined by single spaces and leaving
 * parsing to its typed subclasses. XmlIntList, XmlFloatList and XmlDateTimeList each split the
 * element text into words and parse each word, with floats fixed to the invariant culture.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using LORVETRO.NorreDor.Weather.WeatherDMI;
using Routing;


namespace LORVETRO.NorreDor.Weather.WeatherDMI
{
    /// <summary>
    /// Root of the document: XmlRoot names the element seaPlanner, so the serializer expects that
    /// tag when reading and writes it when writing.
    /// </summary>
    [Serializable()]
    [XmlRoot("seaPlanner")]
    [ComVisible(false)]
    public class WeatherForecast
    {
        public WeatherForecast()
        { }

        #region properties

        #region General properties

        [XmlElement("copyright")]
        public string Copyright
        {
            get;
            set;
        }

        [XmlElement("title")]
        public string Title
        {
            get;
            set;
        }

        [XmlElement("description")]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// The build time is kept as the raw element text; nothing in this class parses it into a
        /// DateTime.
        /// </summary>
        [XmlElement("buildTime")]
        public string BuildTimeString
        {
            get;
            set;
        }

        [XmlElement("xsdVersion")]
        public string XsdVersion
        {
            get;
            set;
        }
        #endregion

        #region Content
        /// <summary>
        /// The constructor sets nothing, so this stays null unless the serializer finds a content
        /// element.
        /// </summary>
        [XmlElement("content")]
        public WeatherDataContent Content
        {
            get;
            set;
        }
        #endregion
        #endregion
    }

    [ComVisible(false)]
    [Serializable()]
    public class WeatherDataContent
    {
        public WeatherDataContent()
        { }

        #region properties

        [XmlElement("gridData")]
        public GridDescriptor GridData
        {
            get;
            set;
        }

        /// <summary>
        /// XmlArray with XmlArrayItem means a tropicalLows wrapper element that holds one
        /// tropicalLow child per entry.
        /// </summary>
        [XmlArray("tropicalLows")]
        [XmlArrayItem("tropicalLow")]
        public XmlTropicalLow[] TropicalLows
        { get; set; }

        [XmlArray("criticalAreas")]
        [XmlArrayItem("criticalArea")]
        public XmlCriticalArea[] CriticalAreas
        { get; set; }

        #endregion

    }

    /// <summary>
    /// Describes one gridded parameter: id, name and unit as attributes, a marker value for
    /// undefined points, two scaling factors, and its data as repeated list elements.
    /// </summary>
    [ComVisible(false)]
    [Serializable()]
    public class WeatherParameter
    {
        #region Constructor(s)
        public WeatherParameter()
        {}
        #endregion

        #region Properties
        [XmlAttribute("id")]
        public string Id
        { get; set; }

        [XmlAttribute("name")]
        public string Name
        { get; set; }

        [XmlAttribute("unit")]
        public string Units
        { get; set; }

        [XmlAttribute("undefined")]
        public float UndefinedValueMarking
        { get; set; }

        [XmlAttribute("scalingOffset")]
        public float ScalingOffset
        { get; set; }

        [XmlAttribute("scalingMultiply")]
        public float ScalingMultiply
        { get; set; }

        /// <summary>
        /// XmlElement on an array, unlike XmlArray, adds no wrapper, so each list child of the
        /// parameter element becomes one XmlIntList, parsed by its own ReadXml.
        /// </summary>
        [XmlElement("list")]
        public XmlIntList[] DataScans
        { get; set; }
        #endregion
    }


    [ComVisible(false)]
    [Serializable()]
    public class XmlTropicalLow
    {
        public XmlTropicalLow()
        {
        }

        #region Properties

        [XmlAttribute("name")]
        public string Name
        { get; set; }

        /// <summary>
        /// Type= fixes the element type, so the list properties below are read through the list
        /// classes' own IXmlSerializable code.
        /// </summary>
        [XmlElement("analyseTime", Type=typeof(DateTime))]
        public DateTime AnalyseTime
        { get; set; }

        [XmlElement("validTimeList", Type = typeof(XmlDateTimeList))]
        public XmlDateTimeList ValidTimeList
        { get; set; }

        [XmlElement("latitudeList", Type = typeof(XmlFloatList))]
        public XmlFloatList LatitudeList
        { get; set; }

        [XmlElement("longitudeList", Type = typeof(XmlFloatList))]
        public XmlFloatList LongitudeList
        { get; set; }

        [XmlElement("speedList", Type = typeof(XmlIntList))]
        public XmlIntList SpeedList
        { get; set; }

        [XmlElement("gustList", Type = typeof(XmlIntList))]
        public XmlIntList GustList
        { get; set; }

        [XmlElement("description")]
        public string Description
        { get; set; }

        #endregion
    }

    [ComVisible(false)]
    [Serializable()]
    public class XmlCriticalArea
    {
        public XmlCriticalArea()
        {
        }

        #region Properties
        [XmlAttribute("type")]
        public string Type
        { get; set; }

        /// <summary>
        /// As an attribute, the DateTime is read and written by the serializer in xsd:dateTime text
        /// form.
        /// </summary>
        [XmlAttribute("issueTime")]
        public DateTime IssueTime
        { get; set; }

        [XmlElement("latitudeList", Type = typeof(XmlFloatList))]
        public XmlFloatList LatitudeList
        { get; set; }

        [XmlElement("longitudeList", Type = typeof(XmlFloatList))]
        public XmlFloatList LongitudeList
        { get; set; }

        [XmlElement("description")]
        public string Description
        { get; set; }
        #endregion
    }
}

namespace Routing
{
    /// <summary>
    /// Its attributes give a start latitude and longitude, a point count and an increment for each
    /// axis, and a scan order; its elements give the analysis time, the valid times and the
    /// parameters.
    /// </summary>
    [ComVisible(false)]
    public class GridDescriptor
    {
        #region Constructor(s)
        public GridDescriptor()
        {
        }
        #endregion

        #region Properties

        [XmlAttribute("firstLatitude")]
        public double FirstLatitude
        { get; set; }

        [XmlAttribute("firstLongitude")]
        public double FirstLongitude
        { get; set; }

        [XmlAttribute("numberOfLatitudes")]
        public int NumberOfLatitudes
        { get; set; }

        [XmlAttribute("numberOfLongitudes")]
        public int NumberOfLongitudes
        { get; set; }

        [XmlAttribute("latitudeIncrement")]
        public double LatitudeIncrement
        { get; set; }

        [XmlAttribute("longitudeIncrement")]
        public double LongitudeIncrement
        { get; set; }

        [XmlAttribute("scan")]
        public AxisOrder ScanOrder
        { get; set; }

        [XmlElement("analyseTime", Type = typeof(DateTime))]
        public DateTime AnalyseTime
        { get; set; }

        [XmlElement("validTimeList")]
        public XmlDateTimeList ValidTimeList
        { get; set; }

        [XmlArray("parameters")]
        [XmlArrayItem("parameter")]
        public WeatherParameter[] Parameters
        { get; set; }

        #endregion

    }

    /// <summary>
    /// Base class for lists stored as the whitespace-separated text of one element. Because it
    /// implements IXmlSerializable, the serializer passes it the reader and writer directly.
    /// Subclasses supply parsing in ReadXml and may override FormatItem for writing. Outside code
    /// reads items only through the indexer, Count and enumeration, and AddItem is the only public
    /// way to add one.
    /// </summary>
    [ComVisible(false)]
    public abstract class XmlItemList<T> : IXmlSerializable, IEnumerable<T>
    {
        #region Protected data members

        /// <summary>
        /// The getter is private, so a subclass can replace the whole list, as XmlDateTimeList
        /// does, but reads items only through the indexer, Count or enumerator.
        /// </summary>
        protected IList<T> Items
        {
            private get { return _items; }
            set { _items = value; }
        }

        private IList<T> _items;
        #endregion

        /// <summary>
        /// Starts with an empty list, so Count is 0 and WriteXml writes nothing until items are
        /// added or parsed.
        /// </summary>
        protected XmlItemList()
        {
            Items = new List<T>();
        }

        #region indexed properties
        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the underlying
        /// List&lt;T&gt;.
        /// </summary>
        public T this[int i]
        {
            get { return Items[i]; }
        }

        public int Count
        {
            get { return Items.Count; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Must consume the whole element, end tag included, so that the serializer resumes at the
        /// next sibling; the subclasses do this with ReadInnerXml.
        /// </summary>
        public abstract void ReadXml(XmlReader reader);

        public void AddItem(T e)
        {
            Items.Add(e);
        }

        /// <summary>
        /// No schema is supplied; IXmlSerializable allows null here.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// The default text form is plain ToString, which follows the current culture; XmlFloatList
        /// overrides it to use the invariant culture.
        /// </summary>
        protected virtual string FormatItem(T item)
        {
            return item.ToString();
        }

        /// <summary>
        /// Method for serializing lists
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            // An empty list writes no text, so the element the serializer opened is left with no
            // content.
            if (Items.Count > 0)
            {
                StringBuilder s = new StringBuilder();
                // The first item has no separator and each later item gets a leading space, so an
                // XmlFloatList holding 1.5, -2 and 3 writes "1.5 -2 3" with no trailing space.
                s.Append(FormatItem(Items[0]));
                for (int i = 1; i < Items.Count; i++)
                {
                    T v = Items[i];
                    s.Append(" " + FormatItem(v));
                }
                // WriteValue escapes the text for XML; the enclosing element itself is written by
                // the serializer.
                writer.WriteValue(s.ToString());
            }
        }

        ///<summary> Returns the enumerator of the contained items </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }
        
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Splits on any whitespace character and skips empty words, so leading, trailing or
        /// repeated whitespace yields no empty word. Empty input yields no words.
        /// </summary>
        protected static IEnumerable<string> SplitWords(string choppable)
        {
            return choppable.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion
    }

    [ComVisible(false)]
    public class XmlIntList : XmlItemList<int>
    {
        public XmlIntList() : base() { }

        /// <summary>
        /// Override parsing method for integers
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlReader reader)
        {
            // ReadInnerXml returns the element content and moves the reader past the end tag. Text
            // " 7  12\n-3 " yields the words 7, 12 and -3, which are appended in that order. A
            // word that is not an integer makes int.Parse throw FormatException, which ends the
            // read.
            var nodes = SplitWords(reader.ReadInnerXml());
            foreach (string node in nodes)
            {
                AddItem(int.Parse(node));
            }
        }

    }

    [ComVisible(false)]
    public class XmlFloatList : XmlItemList<float>
    {
        public XmlFloatList() : base() { }

        /// <summary>
        /// Override for serializing float items with '.' as the decimal separator
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override string FormatItem(float value)
        {
            // Uses the same culture that ReadXml parses with, so the written text parses back with
            // the same decimal separator on any machine.
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Override for parsing XML strings containing floats
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlReader reader)
        {
            var nodes = SplitWords(reader.ReadInnerXml());
            foreach (string node in nodes)
            {
                // With the invariant culture, "2.5" reads as 2.5 whatever the machine culture is;
                // parsed values are appended after any items already present.
                AddItem(float.Parse(node, System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }

    [ComVisible(false)]
    public class XmlDateTimeList : XmlItemList<DateTime>
    {
        public XmlDateTimeList() : base() { }

        /// <summary>
        /// Override for serializing DateTime items to string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override string FormatItem(DateTime value)
        {
            // The ff specifier keeps only two fractional-second digits, so finer precision is
            // dropped when writing. No zone or offset is written either.
            return value.ToString("yyyy-MM-ddTHH:mm:ss.ff");
        }
        
        /// <summary>
        /// Override for deserializing XML data to DateTime
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlReader reader)
        {
            string innerXml = reader.ReadInnerXml();
            // Splitting with an empty separator array splits on any whitespace character, as
            // SplitWords does.
            string[] nodes = innerXml.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            // Unlike the other lists, this replaces Items instead of appending through AddItem, so
            // any earlier contents are discarded. A null provider means the current culture is
            // used, and AdjustToUniversal converts values that carry a zone offset to UTC. ToList
            // runs before the assignment, so a word that fails to parse throws before Items
            // changes.
            Items = nodes.Select(node => DateTime.Parse(node, null, System.Globalization.DateTimeStyles.AdjustToUniversal)).ToList();
        }
    }
}
