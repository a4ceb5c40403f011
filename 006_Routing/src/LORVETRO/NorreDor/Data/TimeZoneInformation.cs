/*
 * Holds a time zone's names and UTC offsets and turns them into labels such as "UTC+02h00m".
 * ToString picks the daylight offset and DaylightName when IsDaylightTime is true. Otherwise it
 * uses the standard offset and appends StandardName, unless IsNumber is set, in which case it adds
 * no name. ShortName gives the same offset text as ToString but never adds a name.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class TimeZoneInformation
    {
        public TimeZoneInformation()
        {
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string StandardName { get; set; }

        public string DaylightName { get; set; }

        /// <summary>
        /// Computed on every read, so it follows later changes to the offsets or flags.
        /// </summary>
        public string ShortName => ToStringShort();

        public TimeSpan UtcOffset { get; set; }

        public TimeSpan UtcOffsetStandard { get; set; }

        public TimeSpan UtcOffsetDaylight { get; set; }

        /// <summary>
        /// A null value is handled the same as false, so the standard offset is used.
        /// </summary>
        public bool? IsDaylightTime { get; set; }

        public bool IsNumber { get; set; }

        public override string ToString()
        {
            if (IsDaylightTime != null && (bool)IsDaylightTime)
            {
                // Hours gives the sign and Minutes is made positive, so a daylight offset of -5h
                // gives "UTC-05h00m " followed by DaylightName.
                return "UTC" + (Math.Sign(UtcOffsetDaylight.Hours) == -1 ? "-" : "+") + Math.Abs(UtcOffsetDaylight.Hours).ToString("00") + "h" + Math.Abs(UtcOffsetDaylight.Minutes).ToString("00") + "m " + DaylightName;
            }
            // IsNumber leaves the name out, so the label is only the numeric offset.
            if (!IsNumber)
                return "UTC" + (Math.Sign(UtcOffsetStandard.Hours) == -1 ? "-" : "+") + Math.Abs(UtcOffsetStandard.Hours).ToString("00") + "h" + Math.Abs(UtcOffsetStandard.Minutes).ToString("00") + "m " + StandardName;

            return "UTC" + (Math.Sign(UtcOffsetStandard.Hours) == -1 ? "-" : "+") + Math.Abs(UtcOffsetStandard.Hours).ToString("00") + "h" + Math.Abs(UtcOffsetStandard.Minutes).ToString("00") + "m";
        }

        public string ToStringShort()
        {
            if (IsDaylightTime != null && (bool)IsDaylightTime)
            {
                return "UTC" + (Math.Sign(UtcOffsetDaylight.Hours) == -1 ? "-" : "+") + Math.Abs(UtcOffsetDaylight.Hours).ToString("00") + "h" + Math.Abs(UtcOffsetDaylight.Minutes).ToString("00") + "m";
            }
            if (!IsNumber)
                return "UTC" + (Math.Sign(UtcOffsetStandard.Hours) == -1 ? "-" : "+") + Math.Abs(UtcOffsetStandard.Hours).ToString("00") + "h" + Math.Abs(UtcOffsetStandard.Minutes).ToString("00") + "m";

            return "UTC" + (Math.Sign(UtcOffsetStandard.Hours) == -1 ? "-" : "+") + Math.Abs(UtcOffsetStandard.Hours).ToString("00") + "h" + Math.Abs(UtcOffsetStandard.Minutes).ToString("00") + "m";
        }
    }
}
