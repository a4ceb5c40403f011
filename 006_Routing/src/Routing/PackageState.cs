/*
 * Lists eight package states numbered 0 to 7 and hides them from COM; the default value is
 * Pending.
 */
namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum PackageState : int
    {
        Pending = 0,
        Downloading = 1,
        Downloaded = 2,
        Installing = 3,
        Installed = 4,
        Failed = 5,
        Cancelled = 6,
        Removed = 7,
    }
}
