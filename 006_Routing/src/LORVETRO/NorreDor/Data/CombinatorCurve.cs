/*
 * A named combinator curve whose detail rows give revolutions per minute and pitch-diameter ratio
 * per level-control value, plus the propulsion trains that use it.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class CombinatorCurve
    {
        /// <summary>
        /// Starts as an empty collection, unlike PropulsionTrains, which is null until assigned.
        /// </summary>
        public virtual Collection<CombinatorCurveDetails> Details { get; set; } = new Collection<CombinatorCurveDetails>();
        public CombinatorCurve()
        { }

        /// <summary>
        /// Id - Alias until Code First works, should then be ID
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        public string Name { get; set; }
        public virtual Collection<PropulsionTrain> PropulsionTrains { get; set; }
    }
}
