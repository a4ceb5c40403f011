using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Optional sample-count section: its size and the number of samples. A zero size means the
    /// section is absent.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SampleCount
    {
        public uint Size;
        public byte Type;
        public uint Count;
    }
}
