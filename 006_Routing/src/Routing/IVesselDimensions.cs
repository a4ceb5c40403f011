/*
 * Exposes settable beam, length, safe depth, corridor width and default speed, with their units.
 * It adds read-only maximums for depth, length, beam and corridor width, and a minimum for
 * corridor width. Nothing in the interface ties the settable values to those limits.
 */
using System.Runtime.InteropServices;

namespace Routing
{
    [ComVisible(false)]
    public interface IVesselDimensions
    {
        double Beam { get; set; }

        double DefaultSpeed { get; set; }

        Length2.LengthUnit DistanceUnits { get; set; }
        
        double Length { get; set; }
        
        double SafeDepth { get; set; }

        Angle3.AngleUnit SpeedUnits { get; set; }

        double SafeDepthMax { get; }

        double LengthMax { get; }

        double BeamMax { get; }

        double CorridorWidth { get; set; }

        double CorridorWidthMax { get; }

        double CorridorWidthMin { get; }

    }
}
