/*
 * Describes a vessel by name, description and dimensions, with a settable licence period and a
 * read-only notifier exposed as Routing.
 */
using System.Runtime.InteropServices;
using OBBEBEX.Model;

namespace Routing
{
    [ComVisible(false)]
    public interface IVessel
    {
        IVesselDimensions Dimensions { get; }

        string Name { get; }

        string Description { get; }

        LicencePeriodOption LicencePeriod { get; set; }

        INotifier Routing { get; }

    }
}
