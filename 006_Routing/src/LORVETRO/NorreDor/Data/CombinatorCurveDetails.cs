using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class CombinatorCurveDetails
    {
        public CombinatorCurveDetails()
        { }

        /// <summary>
        /// Id - Alias until Code First works, should then be ID
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        /// <summary>
        /// One point of the combinator curve: a control level with its RPM and pitch/diameter
        /// ratio.
        /// </summary>
        public double LevelControl { get; set; }
        public double RevolutionsPerMinute { get; set; }
        public double PitchDiameterRatio { get; set; }

        [XmlIgnore]
        public virtual CombinatorCurve CombinatorCurve { get; set; }
    }
}
