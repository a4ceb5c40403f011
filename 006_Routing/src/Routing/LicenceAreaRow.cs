using System;

namespace Routing
{
    /// <summary>
    /// One tracked vessel in the fleet list, with the time of its last position fix (null when it
    /// has none). Opening the row sends the vessel to the host, as the list does for a vessel it
    /// updates.
    /// </summary>
    internal class LicenceAreaRow
    {
        private readonly WindowMessenger messenger;

        public LicenceAreaRow(GaldaNia.Web.APIData.VesselInfo vessel, DateTime? lastFixTime, WindowMessenger messenger)
        {
            VesselID = vessel.VesselID;
            Name = vessel.Name;
            IMONumber = vessel.IMONumber;
            CompanyName = vessel.CompanyName;
            LastFixTime = lastFixTime;
            this.messenger = messenger;
        }

        public int VesselID { get; }

        public string Name { get; }

        public string IMONumber { get; }

        public string CompanyName { get; }

        public DateTime? LastFixTime { get; }

        /// <summary>
        /// A vessel without a fix has nothing to show, and a row without a messenger (the design
        /// data) has no host to tell.
        /// </summary>
        public void Open()
        {
            if (messenger == null || LastFixTime == null)
            {
                return;
            }
            XmlMessage message = new XmlMessage(ResourceStrings.GetString(43374));
            message.AddField(ResourceStrings.GetString(43411), VesselID);
            message.AddField(ResourceStrings.GetString(43428), Name);
            message.AddField(ResourceStrings.GetString(43534), IMONumber);
            message.AddField(ResourceStrings.GetString(43468), CompanyName);
            messenger.QueueAndNotify(message);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
