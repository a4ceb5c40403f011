/*
 * Holds a single numeric value under an identifier that is serialized as the XML element Id.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class DieselEngineMode
    {
        [XmlElement("Id")]
        public int ID { get; set; }

        public double Value { get; set; }
    }
}
