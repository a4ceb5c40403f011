/*
 * A single-member currency enum; GBP is value 0 and the default.
 */
using System.Runtime.InteropServices;

namespace OBBEBEX.Enums
{
    [ComVisible(false)]
    public enum Currency
    {
        GBP
    }
}
