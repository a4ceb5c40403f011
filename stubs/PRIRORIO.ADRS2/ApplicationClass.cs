// Stand-in for the ADRS2 application's COM type library (namespace PRIRORIO.ADRS2), another program
// that can't be had here. It holds only what this code uses: creating ApplicationClass, whose
// licence areas are then asked for late-bound. The program counts as not installed: creating the
// class fails as COM does for a class that is not registered, so it reports no licence at all.
using System.Runtime.InteropServices;

namespace PRIRORIO.ADRS2
{
    public class ApplicationClass
    {
        public ApplicationClass()
        {
            throw new COMException("The ADRS2 application is not installed.", unchecked((int)0x80040154));
        }
    }
}
