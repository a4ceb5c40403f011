using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class AuxiliaryEngineConsumption
    {
        /// <summary>
        /// Each new consumption record gets a fresh Guid.
        /// </summary>
        public AuxiliaryEngineConsumption()
        {
            Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Id - Alias until Code First works, should then be ID
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }

        public Guid Guid { get; set; }

        // the date and time when the event starts: Define Event Start
        public Time StartTime { get; set; }
        // the date and time when the event finishes: Define Event End
        public Time EndTime { get; set; }

        // total [mTon] consumption during event
        public double Amount { get; set; }
        // percentage of full load of FuelConsumer
        public double Load { get; set; }
        public string Remarks { get; set; }

        public virtual FuelConsumer FuelConsumer { get; set; }
        public virtual AuxiliaryEngine AuxiliaryEngine { get; set; }

        public virtual FuelDetail FuelDetail { get; set; }

        // Each event must belong to one report
        public virtual SeaReport SeaReport { get; set; }

        /// <summary>
        /// The getter always builds a new proxy, so setting properties on the returned object does
        /// not change this record; assign a whole proxy to change the engine and consumer.
        /// </summary>
        [XmlIgnore]
        public FuelConsumerProxy FuelConsumerProxy
        {
            get
            {
                return new FuelConsumerProxy(AuxiliaryEngine, FuelConsumer);
            }
            set
            {
                // A null proxy clears both AuxiliaryEngine and FuelConsumer.
                AuxiliaryEngine = value == null ? null : value.AuxiliaryEngine;
                FuelConsumer = value?.FuelConsumer;
            }
        }
    }
}
