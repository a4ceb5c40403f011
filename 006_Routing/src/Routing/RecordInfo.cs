using System;
using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Identification section of a recording: its size and type, where and by what it was taken,
    /// and when it starts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RecordInfo
    {
        public uint Size;
        public byte Type;
        public ushort Station;
        public ushort Channel;
        public ushort Location;
        public ushort Network;
        public ushort Instrument;
        public DateTime StartTime;
        public byte Comment;
        public byte Operator;
    }
}
