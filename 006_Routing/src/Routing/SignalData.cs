using System;
using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Grid section of a recording: its header and the grid dimensions (Size, also read as
    /// Dimensions). ImageEncoder reads the grid's first point (UnitsX latitude, UnitsY longitude),
    /// resolution flags (MinimumValue), last point (MaximumValue, MeanValue), increments (StepX
    /// along a parallel, StepY along a meridian) and scanning mode (Origin); the points and
    /// increments are millionths of a degree.
    /// </summary>
    internal class SignalData
    {
        public SectionPart Header;
        public GridPart Size;

        public GridPart Dimensions => Size;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SectionPart
        {
            public uint Size;
            public byte Type;
            public DateTime Created;
            public DateTime Modified;
            public ushort Source;
            public ushort Description;
            public ushort Units;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct GridPart
        {
            public double Left;
            public double Top;
            public double Right;
            public double Bottom;
            public double ScaleX;
            public double ScaleY;
            public double Rotation;
            public uint Width;
            public uint Height;
            public double OffsetX;
            public double OffsetY;
            public MicroSpan UnitsX;
            public MicroSpan UnitsY;
            public byte MinimumValue;
            public MicroSpan MaximumValue;
            public MicroSpan MeanValue;
            public MicroSpan StepX;
            public MicroSpan StepY;
            public byte Origin;
        }
    }
}
