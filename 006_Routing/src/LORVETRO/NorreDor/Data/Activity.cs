using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class Activity
    {
        /// <summary>
        /// Each new instance gets a fresh Guid, so two unsaved activities never share an identity.
        /// </summary>
        public Activity()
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

        public string Remarks { get; set; }

        // Each event must belong to one report
        public virtual SeaReport SeaReport { get; set; }

        public virtual ActivityType ActivityType { get; set; }
    }
}
