using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Contract terms that apply from From onward; a null To leaves the end open.
    /// </summary>
    [ComVisible(false)]
    public class CharterParty
    {
        public CharterParty()
        {
        }

        /// <summary>
        /// Id - Alias until Code First works, should then be ID
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        public DateTime From { get; set; }

        public DateTime? To { get; set; }

        public double SpeedBallast { get; set; }

        public double SpeedLaden { get; set; }

        public bool SpeedAbout { get; set; }

        public double ConsumptionAtSeaPropulsionBallast { get; set; }

        /// <summary>
        /// Consumption at sea per day
        /// </summary>
        public double ConsumptionAtSeaPropulsionLaden { get; set; }

        /// <summary>
        /// Consumption at sea per day
        /// </summary>
        public double ConsumptionAtSeaAuxiliary { get; set; }

        public int WindBeaufort { get; set; }

        public int? DouglasSeaStates { get; set; }

        public double? BallastLadenDraught { get; set; }

        [XmlIgnore]
        public virtual Vessel Vessel { get; set; }
    }
}
