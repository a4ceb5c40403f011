/*
 * Wraps a chosen TimeZoneInformation with a daylight flag and converts between UTC and local time
 * by adding or subtracting a fixed offset. When no zone is chosen, it falls back to the machine's
 * local zone. Candidate zones come from the Windows registry time zone list, read once into a
 * shared list with one entry per UTC offset and sorted by offset. Each instance keeps its own
 * copies, stamped with its daylight flag, and lookups by name or offset search those copies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    [Serializable]
    public class TimeZoneExt
    {
        /// <summary>
        /// Sorts zones by ascending UtcOffset. Two nulls compare equal, and a null sorts before any
        /// value because the lifted comparisons return false.
        /// </summary>
        public class TimeZoneComparer : IComparer<TimeZoneInformation>
        {
            public int Compare(TimeZoneInformation x, TimeZoneInformation y)
            {
                if (x?.UtcOffset == y?.UtcOffset)
                {
                    return 0;
                }

                if (x?.UtcOffset > y?.UtcOffset)
                {
                    return 1;
                }

                return -1;
            }
        }

        #pragma warning disable 0169, 0649
        /// <summary>
        /// Mirrors the registry "TZI" binary value: three 32-bit biases in minutes, followed by the
        /// standard and daylight transition dates. Field order and sizes must match because the
        /// bytes are marshalled in sequence.
        /// </summary>
        struct TZI_STRUCT
        {
            public readonly int bias;
            public readonly int standardBias;
            public readonly int daylightBias;
            public readonly SYSTEMTIME_STRUCT standardDate;
            public readonly SYSTEMTIME_STRUCT daylightDate;
        }

        struct SYSTEMTIME_STRUCT
        {
            public readonly ushort wYear;
            public readonly ushort wMonth;
            public readonly ushort wDayOfWeek;
            public readonly ushort wDay;
            public readonly ushort wHour;
            public readonly ushort wMinute;
            public readonly ushort wSecond;
            public readonly ushort wMilliseconds;
        }
        #pragma warning restore 0169, 0649

        List<TimeZoneInformation> zones;

        /// <summary>
        /// Shared by all instances and filled once from the registry. Nothing in this class
        /// rebuilds it later.
        /// </summary>
        static List<TimeZoneInformation> staticZones;
        
        /// <summary>
        /// The daylight flag is stored before the zone is chosen, so if this call is the first to
        /// touch Zones, the copies are stamped with it.
        /// </summary>
        public TimeZoneExt(TimeZoneInformation timeZoneInformation)
        {
            isDaylightTime = timeZoneInformation?.IsDaylightTime == true;

            TimeZoneInformation = timeZoneInformation;
        }

        public TimeZoneExt(TimeZoneInfo timeZone)
        {
            // Matches only on the base offset, without daylight saving, against the
            // standard offset. The first zone in sorted order wins, and no match leaves the zone
            // null.
            TimeZoneInformation = Zones.FirstOrDefault(z => z.UtcOffsetStandard.Ticks == timeZone.BaseUtcOffset.Ticks);

            // Zones is built before the flag is set here, so its copies take the flag while it is
            // still null.
            isDaylightTime = timeZoneInformation?.IsDaylightTime == true;
        }

        /// <summary>
        /// Looks up a zone by exact standard name. If none matches, the zone stays null and the
        /// flag becomes false.
        /// </summary>
        public TimeZoneExt(string standardName)
        {
            TimeZoneInformation = Zones.FirstOrDefault(info => info.StandardName == standardName);

            isDaylightTime = timeZoneInformation?.IsDaylightTime == true;
        }

        public static TimeZoneInfo CurrentTimeZone => TimeZoneInfo.Local;

        public TimeZoneExt() : this(CurrentTimeZone)
        {
        }

        [NonSerialized]
        TimeZoneInformation timeZoneInformation;

        /// <summary>
        /// Reads the chosen zone's standard offset in hours. Setting it picks the first zone whose
        /// standard offset is within double.Epsilon of the value, which is in effect an exact
        /// match: 5.5 finds a +05:30 zone, but 5.49 finds nothing. A null value or no match leaves
        /// the choice unchanged, because the zone setter ignores null.
        /// </summary>
        public double? Offset
        {
            get => timeZoneInformation?.UtcOffsetStandard.TotalHours;
            set => TimeZoneInformation = Zones.FirstOrDefault(z => value != null && Math.Abs(z.UtcOffsetStandard.TotalHours - value.Value) < double.Epsilon);
        }

        bool? isDaylightTime;

        public bool? IsDaylightTime
        {
            get => isDaylightTime;
            // The flag is copied into every zone, loading Zones if needed, so each copy agrees
            // with this instance.
            set
            {
                isDaylightTime = value;

                foreach (var zone in Zones)
                {
                    zone.IsDaylightTime = value;
                }
            }
        }

        [XmlIgnore]
        public string StandardName => timeZoneInformation != null ? timeZoneInformation.StandardName : CurrentTimeZone.StandardName;

        [XmlIgnore]
        public string DaylightName => timeZoneInformation != null ? timeZoneInformation.DaylightName : CurrentTimeZone.DaylightName;

        public TimeSpan GetUtcOffset(DateTime time)
        {
            return new TimeSpan(0);
        }

        public DaylightTime GetDaylightChanges(int year)
        {
            throw new Exception("GetDaylightChanges does not seem to be working properly.");
        }

        /// <summary>
        /// With a zone chosen, adds the daylight offset when the flag is true and the standard
        /// offset otherwise. For example, 10:00 with +1 h standard and +2 h daylight gives 11:00 or
        /// 12:00. Without a zone, the system converts from UTC to the local zone.
        /// </summary>
        public DateTime ToLocalTime(DateTime time)
        {
            return timeZoneInformation != null ? time + (IsDaylightTime == true ? timeZoneInformation.UtcOffsetDaylight : timeZoneInformation.UtcOffsetStandard) : TimeZoneInfo.ConvertTimeFromUtc(time, CurrentTimeZone);
        }

        /// <summary>
        /// The inverse of ToLocalTime, using the same choice of offset. The fallback relies on the
        /// DateTime Kind to decide how to convert.
        /// </summary>
        public DateTime ToUniversalTime(DateTime time)
        {
            return timeZoneInformation != null ? time - (IsDaylightTime == true ? timeZoneInformation.UtcOffsetDaylight : timeZoneInformation.UtcOffsetStandard) : TimeZoneInfo.ConvertTimeToUtc(time);
        }

        [XmlIgnore]
        public TimeZoneInformation TimeZoneInformation
        {
            get => timeZoneInformation;
            // Null is ignored and keeps the current choice. A value found in Zones is used as is.
            // Otherwise the zone becomes the last copy with the same standard offset, and if there
            // is none, the choice stays as it was.
            set
            {
                if (value == null)
                {
                    return;
                }

                if (Zones.Contains(value))
                {
                    timeZoneInformation = value;

                    return;
                }

                foreach (var tzi in Zones.Where(tzi => tzi.UtcOffsetStandard == value.UtcOffsetStandard))
                {
                    timeZoneInformation = tzi;
                }
            }
        }

        /// <summary>
        /// Both methods pass straight through to the chosen zone without a null check, so a zone
        /// must be chosen first.
        /// </summary>
        public override string ToString() => TimeZoneInformation.ToString();

        public string ToStringShort() => TimeZoneInformation.ToStringShort();

        [XmlIgnore]
        public ICollection<TimeZoneInformation> Zones
        {
            get
            {
                if (zones == null)
                {
                    // The registry is read only while the shared list is unset. A missing registry
                    // key still sets the list, to an empty one, so it is not read again.
                    if (staticZones == null)
                    {
                        var staticTmp = new List<TimeZoneInformation>();

                        using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones"))
                        {
                            if (key != null)
                            {
                                foreach (string id in key.GetSubKeyNames())
                                {
                                    using (var k = key.OpenSubKey(id))
                                    {
                                        if (k != null)
                                        {
                                            var information = new TimeZoneInformation
                                            {
                                                Name = id,
                                                DisplayName = (string)k.GetValue("Display"),
                                                StandardName = (string)k.GetValue("Std"),
                                                DaylightName = (string)k.GetValue("Dlt")
                                            };

                                            var bytes = (byte[])k.GetValue("TZI");

                                            // The byte array is pinned so its address stays valid
                                            // while PtrToStructure reads it. The finally block
                                            // frees the handle even if marshalling throws.
                                            var dataHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);

                                            TZI_STRUCT tzi;

                                            try
                                            {
                                                tzi = (TZI_STRUCT)Marshal.PtrToStructure(dataHandle.AddrOfPinnedObject(), typeof(TZI_STRUCT));
                                            }
                                            finally
                                            {
                                                dataHandle.Free();
                                            }

                                            // Offsets come from the negated bias in minutes. For
                                            // example, bias -60, standardBias 0 and daylightBias
                                            // -60 give UtcOffset and UtcOffsetStandard of +1 h and
                                            // UtcOffsetDaylight of +2 h.
                                            information.UtcOffset = new TimeSpan(0, -tzi.bias, 0);
                                            information.UtcOffsetStandard = new TimeSpan(0, -tzi.bias + tzi.standardBias, 0);
                                            information.UtcOffsetDaylight = new TimeSpan(0, -tzi.bias - tzi.daylightBias, 0);
                                            information.IsDaylightTime = false;

                                            // Keeps only the first registry entry for each
                                            // UtcOffset. Zones that share an offset collapse into
                                            // one, so a lookup by one of the dropped names finds
                                            // nothing.
                                            if (staticTmp.All(tmzi => tmzi.UtcOffset != information.UtcOffset))
                                            {
                                                staticTmp.Add(information);
                                            }
                                        }
                                    }
                                }
                            }

                            staticZones = new List<TimeZoneInformation>(staticTmp);

                            staticZones.Sort(new TimeZoneComparer());
                        }
                    }

                    zones = new List<TimeZoneInformation>();

                    foreach (var staticZone in staticZones)
                    {
                        // Each instance gets fresh copies, so changing the daylight flag on one
                        // instance's zones leaves the shared list and other instances untouched.
                        zones.Add(new TimeZoneInformation
                        {
                            DaylightName = staticZone.DaylightName,
                            DisplayName = staticZone.DisplayName,
                            IsDaylightTime = IsDaylightTime,
                            IsNumber = staticZone.IsNumber,
                            Name = staticZone.Name,
                            StandardName = staticZone.StandardName,
                            UtcOffset = staticZone.UtcOffset,
                            UtcOffsetDaylight = staticZone.UtcOffsetDaylight,
                            UtcOffsetStandard = staticZone.UtcOffsetStandard
                        });
                    }
                }
                return zones;
            }
        }

        /// <summary>
        /// Takes the other instance's flag first, then chooses the copy with the same UtcOffset.
        /// The list holds one entry per UtcOffset, so at most one copy matches. The other instance
        /// must have a zone chosen.
        /// </summary>
        public void Assign(TimeZoneExt timeZone)
        {
            IsDaylightTime = timeZone.IsDaylightTime;

            foreach (var tzi in Zones.Where(info => info.UtcOffset == timeZone.TimeZoneInformation.UtcOffset))
            {
                TimeZoneInformation = tzi;
            }
        }

        /// <summary>
        /// The new instance takes its flag from the zone object rather than from this instance's
        /// flag, and it chooses from its own copies.
        /// </summary>
        public TimeZoneExt Clone()
        {
            return new TimeZoneExt(TimeZoneInformation);
        }
    }
}
