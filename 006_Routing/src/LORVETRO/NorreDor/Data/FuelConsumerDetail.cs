/*
 * Holds one level and its SFOC value for a fuel consumer, with a link back to that consumer that
 * is kept out of XML.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class FuelConsumerDetail
    {
        [XmlElement("Id")]
        public int ID { get; set; }

        public double Level { get; set; }

        public double SFOC { get; set; }

        [XmlIgnore]
        public virtual FuelConsumer FuelConsumer { get; set; }

        public override bool Equals(object obj)
        {
            FuelConsumerDetail detail = obj as FuelConsumerDetail;
            // Level and SFOC must each differ by less than double.Epsilon, and since no two
            // distinct doubles are closer than that, they must match exactly. ID and the owning
            // consumer are ignored.
            return detail != null && Math.Abs(detail.Level - this.Level) < double.Epsilon && Math.Abs(detail.SFOC - this.SFOC) < double.Epsilon;
        }

        public override string ToString()
        {
            return $"Level: {Level}, SFOC: {SFOC}";
        }
    }
}
