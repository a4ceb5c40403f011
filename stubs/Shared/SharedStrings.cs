// Stand-in for Shared.Properties.SharedStrings, the string resources of the maker's shared
// library. Only the members that the route plan rows read, with plain texts of this stand-in.
namespace Shared.Properties
{
    public static class SharedStrings
    {
        /// <summary>Date and time format of a waypoint ETA.</summary>
        public static string EtaFormat => "yyyy-MM-dd HH:mm";

        /// <summary>Tooltip of an ETA that a tracker supplies; {0} is the ETA.</summary>
        public static string ETAWhenTrackerToolTip => "ETA from tracker: {0}";

        public static string ETA_ToolTip => "Estimated time of arrival";
    }
}
