using System;
using System.Collections.Generic;
using LORVETRO.Calculations;

namespace Routing
{
    public partial class CumulativeTables
    {
        /// <summary>
        /// The shared delegates that AddWavePoints and ComputeTotal hand to LINQ.
        /// </summary>
        private sealed class DelegateCache
        {
            public static readonly DelegateCache Instance = new DelegateCache();

            /// <summary>
            /// Headings strictly between head and following seas, the ones that have a mirror on
            /// the other side of the ship.
            /// </summary>
            internal bool IsOblique(DirectionalResponse response)
            {
                return response.Dir > 0.0001 && response.Dir < 179.9999;
            }

            /// <summary>
            /// A copy to be turned to the other side, so the given heading stays as it is.
            /// </summary>
            internal DirectionalResponse MirrorHeading(DirectionalResponse response)
            {
                return response.Clone();
            }

            /// <summary>
            /// On the mirrored side sway, roll and yaw change sign: their phases move by half a
            /// period (pi radians).
            /// </summary>
            internal MotionResponse HalfPhaseShift(MotionResponse response)
            {
                response.SwayPhase += Math.PI;
                response.RollPhase += Math.PI;
                response.YawPhase += Math.PI;
                return response;
            }

            internal Point ToPolarPoint(KeyValuePair<double, double> angleValue)
            {
                return new Point(angleValue.Key, angleValue.Value);
            }
        }

        /// <summary>
        /// Finds the draught block and the heading group that SetBoundaries adds a sample to.
        /// </summary>
        private sealed class CaseMatchers
        {
            public double targetDraught;
            public double targetAngle;

            internal bool MatchesDraught(DraughtCase draughtCase)
            {
                return Math.Abs(draughtCase.Draught - targetDraught) < double.Epsilon;
            }

            internal bool MatchesAngle(AngleGroup group)
            {
                return Math.Abs(group.Angle - targetAngle) < double.Epsilon;
            }
        }

        /// <summary>
        /// Holds ComputeTotal's arguments so that each heading group gives its (angle, response)
        /// pair through ComputeSingle.
        /// </summary>
        private sealed class InterpolationContext
        {
            public CumulativeTables Owner;
            public double Height;
            public double Period;
            public double Depth;
            public double Speed;
            public double? Heading;

            internal KeyValuePair<double, double> Create(AngleGroup group)
            {
                return new KeyValuePair<double, double>(group.Angle, Owner.ComputeSingle(group, Height, Period, Depth, Speed, Heading));
            }
        }
    }
}
