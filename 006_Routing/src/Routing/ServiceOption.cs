/*
 * Holds one option's code, name, current open state and default open state.
 */
using System.Runtime.InteropServices;

namespace Routing
{
    [ComVisible(false)]
    public class ServiceOption
    {
        string shortCode;
        string name;
        bool open;
        bool openByDefault;

        public ServiceOption() { }

        public string ShortCode
        {
            get { return shortCode; }
            set { shortCode = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public bool Open
        {
            get { return open; }
            set { open = value; }
        }

        public bool OpenByDefault
        {
            get { return openByDefault; }
            set { openByDefault = value; }
        }

        /// <summary>
        /// True whenever both flags match, so Open and OpenByDefault both false counts as default.
        /// </summary>
        public bool isDefault { get { return Open == OpenByDefault; } }

        /// <summary>
        /// Chooses between two resource strings by Open alone, not by whether Open matches the
        /// default.
        /// </summary>
        public string defaultText { get { return Open ? ResourceStrings.GetString(11705) : ResourceStrings.GetString(17102); } }
    }
}
