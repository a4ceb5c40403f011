/*
 * Stores one instant as a local wall-clock time together with a TimeZoneExt, and works out UTC on
 * demand by converting through that zone. Changing the zone or its daylight flag therefore changes
 * the UTC result. Setting UniversalTime converts the value to local time and stores that. Assign
 * and Clone copy the local time, the zone choice and the daylight flag into this instance's own
 * zone object.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    [Serializable]
    public class Time
    {
        public Time() : this(new DateTime(1900, 1, 1), new TimeZoneExt(TimeZoneInfo.Local), true)
        {
        }

        public Time(DateTime universalTime) : this(universalTime, new TimeZoneExt(TimeZoneInfo.Local), true)
        {
        }

        public Time(TimeZoneExt timeZone) : this(new DateTime(1900, 1, 1), timeZone, true)
        {
        }

        /// <summary>
        /// The zone and the daylight flag are set before UniversalTime because its setter converts
        /// through them. With a +1 h standard zone and no daylight, 12:00 UTC is stored as 13:00
        /// local.
        /// </summary>
        public Time(DateTime universalTime, TimeZoneExt timeZone, bool isDaylightTime)
        {
            this.timeZone = timeZone;
            IsDaylightTime = isDaylightTime;
            UniversalTime = DateTime.SpecifyKind(universalTime, DateTimeKind.Utc);
        }

        DateTime? localTime;

        [XmlIgnore]
        public DateTime? LocalTime
        {
            get => localTime;
            set => localTime = value == null ? default(DateTime?) : DateTime.SpecifyKind(value.Value, DateTimeKind.Local);
        }

        TimeZoneExt timeZone;

        public TimeZoneExt TimeZone
        {
            // A null zone is replaced on first read by one built from the machine's local zone, so
            // callers never receive null.
            get => timeZone ?? (timeZone = new TimeZoneExt(TimeZoneExt.CurrentTimeZone));
            set => timeZone = value;
        }

        /// <summary>
        /// Converting back uses the zone's current offset, so 13:00 local gives 12:00 UTC again
        /// only while the zone and flag stay the same.
        /// </summary>
        public DateTime? UniversalTime
        {
            get
            {
                if(LocalTime == null)
                {
                    return default;
                }

                return DateTime.SpecifyKind(TimeZone.ToUniversalTime(LocalTime.Value), DateTimeKind.Utc);
            }

            set => LocalTime = value == null ? default(DateTime?) : DateTime.SpecifyKind(TimeZone.ToLocalTime(value.Value), DateTimeKind.Local);
        }

        [XmlIgnore]
        public bool? IsDaylightTime
        {
            get => TimeZone.IsDaylightTime;
            set => TimeZone.IsDaylightTime = value;
        }

        [XmlIgnore]
        public TimeZoneInformation TimeZoneInformation
        {
            get => TimeZone.TimeZoneInformation;
            set => TimeZone.TimeZoneInformation = value;
        }

        /// <summary>
        /// Copies the local time rather than UTC, so the result converts through this instance's
        /// zone once it has been matched to the source's zone.
        /// </summary>
        public void Assign(Time time)
        {
            LocalTime = time.LocalTime;
            TimeZone.Assign(time.TimeZone);
            IsDaylightTime = time.IsDaylightTime;
        }

        public Time Clone()
        {
            var time = new Time();

            time.Assign(this);

            return time;
        }

        /// <summary>
        /// Truncates in place and returns this for chaining. For example, 10:15:42.500 becomes
        /// 10:15:00.000.
        /// </summary>
        public Time RemoveSeconds()
        {
            if (LocalTime != null)
            {
                LocalTime = LocalTime.Value.AddSeconds(-LocalTime.Value.Second).AddMilliseconds(-LocalTime.Value.Millisecond);
            }

            return this;
        }

        public override string ToString()
        {
            return UniversalTime == null ? "" : $"{UniversalTime.Value:yyyy-MM-dd HH:mm}";
        }
    }
}
