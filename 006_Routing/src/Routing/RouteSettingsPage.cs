/*
 * Exposes a vessel's settings: a ShipDimensions and a RouteManager are each built with Report as
 * their change callback. Description, Name and LicencePeriod read and write the static
 * PricingConfig directly, so every instance shares them. Report raises the event hub's
 * NotifyChanged and then queues a message on the messenger. Any exception in Report goes to the
 * crash log file instead of propagating.
 */
using System;
using System.Runtime.InteropServices;
using OBBEBEX.Model;

namespace Routing
{
    [ComVisible(false)]
    public class RouteSettingsPage : IVessel
    {
        WindowMessenger slc;
        EventDispatcher eventHub;
        IVesselDimensions dimensions;
        INotifier routing;

        internal RouteSettingsPage(LicenseManager drs, WindowMessenger slc, EventDispatcher ff)
        {
            this.slc = slc;
            this.EventHub = ff;

            // ShipDimensions calls Report after a setter actually changes a stored value.
            this.dimensions = new ShipDimensions(this.Report);
            this.routing = new RouteManager(drs, this.Report);
        }

        internal EventDispatcher EventHub
        {
            get { return eventHub; }
            private set { eventHub = value; }
        }

        public IVesselDimensions Dimensions
        {
            get { return dimensions; }
        }

        public INotifier Routing
        {
            get { return routing; }
        }

        public string Description
        {
            get
            {
                return PricingConfig.SiteName;
            }
        }

        public string Name
        {
            get
            {
                return PricingConfig.SiteMark;
            }
        }

        public LicencePeriodOption LicencePeriod
        {
            get { return PricingConfig.LicencePeriod; }
            set { PricingConfig.LicencePeriod = value; }
        }

        /// <summary>
        /// Null-conditional calls make a missing hub or messenger a silent no-op.
        /// </summary>
        void Report()
        {
            try
            {
                EventHub?.NotifyChanged();

                slc?.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(17115)));
            }
            catch (Exception e)
            {
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(17164), e));
            }
        }

        /// <summary>
        /// Writes the static values that Description and Name read back.
        /// </summary>
        internal static void SaveTitles(string description, string name)
        {
            PricingConfig.SiteName = description;
            PricingConfig.SiteMark = name;
        }
    }
}
