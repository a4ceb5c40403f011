using System;
using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Timing section of a recording: its header and the sampling (Group, also read as Sampling):
    /// start and interval in seconds, and the number of intervals. ImageEncoder reads the header's
    /// Mode as the count of vertical coordinates, StartTime and Interval as the parameter category
    /// and number (as Recording.Key does), the generating process, and Count intervals of TimeUnit
    /// as the forecast time.
    /// </summary>
    internal class TimingData
    {
        public SectionPart Header;
        public SamplingPart Group;

        public SamplingPart Sampling => Group;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SectionPart
        {
            public uint Size;
            public byte Type;
            public byte Mode;
            public byte Reference;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SamplingPart
        {
            public int StartTime;
            public int Interval;
            public byte GeneratingProcess;
            public byte TimeUnit;
            public int Count;

            /// <summary>
            /// The span the samples cover: Count intervals.
            /// </summary>
            public TimeSpan Duration()
            {
                return TimeSpan.FromSeconds((double)Interval * Count);
            }
        }
    }
}
