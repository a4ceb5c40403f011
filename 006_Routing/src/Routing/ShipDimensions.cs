using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using OBBEBEX.Model;

namespace Routing
{
    /// <summary>
    /// Stores every value in PricingConfig in base units (degrees for speed, metres for distances)
    /// and converts to the chosen display units on each read and write.
    /// </summary>
    [ComVisible(false)]
    public class ShipDimensions : IVesselDimensions
    {
        // Private saved values
        double? speed;
        double? safeDepth;
        double? length;
        double? beam;
        double? corridorWidth;

        Action changedAction;

        Angle3.AngleUnit speedUnits;
        Length2.LengthUnit distanceUnits;

        internal ShipDimensions(Action onChanged = null)
        {
            distanceUnits = ModeProvider.GetDefaultMode();
            speedUnits = ModeProvider.GetStyle();
            changedAction = onChanged;
        }

        private static Angle3 s_MinSpeed = Angle3.FromDegrees(28.6);
        private static Length2 s_DefaultCorridorWidth = Length2.FromNullable(new double?(20000));
        private static Length2 s_DefaultSafeDepth = Length2.FromNullable(new double?(200));
        private static Length2 s_DefaultLength = Length2.FromNullable(new double?(2000));
        private static Length2 s_DefaultBeam = Length2.FromNullable(new double?(200));
        private static Length2 s_MinCorridorWidth = Length2.FromNullable(new double?(100));

        #region Speed

        /// <summary>
        /// This is the speed used for calculations, in units as defined by <see cref="SpeedUnits"/>
        /// </summary>
        public double DefaultSpeed
        {
            get
            {
                // Each read refreshes the cached value from the setting, so the setter's
                // comparison uses the last value read or written.
                speed = Angle3.FromDegrees(PricingConfig.Krav).ValueIn(speedUnits);
                return speed.Value;
            }
            set
            {
                // Before the first read or write the cache is null and compares as 0, so setting 0
                // then is ignored and no change is raised.
                if (value != speed.GetValueOrDefault(0))
                {
                    // Math.Min caps the value at s_MinSpeed, so despite its name it acts as the
                    // upper bound; for example, with degrees as the unit, 40 is stored as 28.6.
                    speed = Math.Min(value, s_MinSpeed.ValueIn(speedUnits));
                    PricingConfig.Krav = new Angle3(speed.Value, speedUnits).Degrees;
                    Changed();
                }
            }
        }

        /// <summary>
        /// This defines the units used by the Speed property. Changing speed units also changes all other
        /// speed properties to use the appropriate units as well
        /// </summary>
        public Angle3.AngleUnit SpeedUnits
        {
            get { return speedUnits; }
            set
            {
                // Only the unit changes; stored values stay in base units, so the next read
                // returns them in the new unit. No change is raised.
                if (speedUnits != value)
                {
                    speedUnits = value;
                }
            }
        }
        #endregion

        #region Distance

        /// <summary>
        /// This defines the units used by the Distance-based properties. Changing Distance units also changes
        /// all distance properties to use the new units.
        /// </summary>
        public Length2.LengthUnit DistanceUnits
        {
            get { return distanceUnits; }
            set
            {
                // As with speed units, this raises no change and the next read converts the stored
                // metres.
                if (distanceUnits != value)
                {
                    distanceUnits = value;
                }
            }
        }

        // Corridor Width
        /// <summary>
        /// This is the configured corridor width for the licence
        /// </summary>
        public double CorridorWidth
        {
            get
            {
                Length2 d = Length2.FromNullable(new double?(PricingConfig.VerticalDistanceBetweenAccounts)); // 'read the setting as a distance'
                double m = d.ValueIn(distanceUnits); // translate to the working units - (work in a 'double' rather than a 'Distance')
                // The read clamps too, so an out-of-range stored width is shown within bounds but
                // stays unchanged in the setting until the next write.
                corridorWidth = Clamp(m, CorridorWidthMin, CorridorWidthMax);
                return corridorWidth.Value;
            }
            set
            {
                if (value != corridorWidth.GetValueOrDefault(0))
                {
                    // Range is 100 m to 20000 m in the current units; for example, with metres, 50
                    // is stored as 100 and 25000 as 20000.
                    corridorWidth = Clamp(value, CorridorWidthMin, CorridorWidthMax);
                    PricingConfig.VerticalDistanceBetweenAccounts = new Length2(corridorWidth.Value, distanceUnits).Meters;
                    Changed();
                }
            }
        }

        /// <summary>
        /// Raises value to at least min, then caps it at max; if min is greater than max, the result is max.
        /// </summary>
        double Clamp(double value, double min, double max)
        {
            // check value, then ensure min<=value<=max
            value = Math.Max(value, min);
            return Math.Min(value, max);
        }

        /// <summary>
        /// The configured maximum corridor width for the calculator.
        /// </summary>
        public double CorridorWidthMax
        {
            get { return s_DefaultCorridorWidth.ValueIn(distanceUnits); }
        }

        /// <summary>
        /// The configured minimum corridor width for the calculator.
        /// </summary>
        public double CorridorWidthMin
        {
            get { return s_MinCorridorWidth.ValueIn(distanceUnits); }
        }

        //SafeDepth
        /// <summary>
        /// This is the depth (below current LAT) for the vessel licence to operate at least this depth
        /// </summary>
        public double SafeDepth
        {
            get
            {
                // Unlike the corridor width, the read does not clamp, so a stored value above the
                // maximum is returned as is.
                safeDepth = Length2.FromNullable(new double?(PricingConfig.HorizontalDistanceBetweenAccounts)).ValueIn(distanceUnits);
                return safeDepth.Value;
            }
            set
            {
                if (value != safeDepth.GetValueOrDefault(0))
                {
                    // Capped above only at 200 m; zero and negative values pass through unchanged.
                    safeDepth = Math.Min(value, SafeDepthMax);
                    PricingConfig.HorizontalDistanceBetweenAccounts = new Length2(safeDepth.Value, distanceUnits).Meters;
                    Changed();
                }
            }
        }

        /// <summary>
        /// The configured maximum SafeDepth for the calculator.
        /// </summary>
        public double SafeDepthMax
        {
            get { return s_DefaultSafeDepth.ValueIn(distanceUnits); }
        }

        // Length
        /// <summary>
        /// This is the length of the vessel for the licensed vessel
        /// </summary>
        public double Length
        {
            get
            {
                length = Length2.FromNullable(new double?(PricingConfig.FreezeInTime)).ValueIn(distanceUnits);
                return length.Value;
            }
            set
            {
                if (value != length.GetValueOrDefault(0))
                {
                    // Capped at 2000 m with no lower bound.
                    length = Math.Min(value, LengthMax);
                    PricingConfig.FreezeInTime = new Length2(length.Value, distanceUnits).Meters;
                    Changed();
                }
            }
        }

        /// <summary>
        /// The configured maximum length for the calculator.
        /// </summary>
        public double LengthMax
        {
            get { return s_DefaultLength.ValueIn(distanceUnits); }
        }

        // Beam
        /// <summary>
        /// This is the beam of the vessel for the licensed vessel
        /// </summary>
        public double Beam
        {
            get
            {
                beam = Length2.FromNullable(new double?(PricingConfig.BufferPeriod)).ValueIn(distanceUnits);
                return beam.Value;
            }
            set
            {
                if (value != beam.GetValueOrDefault(0))
                {
                    // Capped at 200 m with no lower bound.
                    beam = Math.Min(value, BeamMax);
                    PricingConfig.BufferPeriod = new Length2(beam.Value, distanceUnits).Meters;
                    Changed();
                }
            }
        }

        /// <summary>
        /// The configured maximum beam for the calculator.
        /// </summary>
        public double BeamMax
        {
            get { return s_DefaultBeam.ValueIn(distanceUnits); }
        }
        #endregion

        /// <summary>
        /// Called only after the setting is written, so listeners read the new value.
        /// </summary>
        void Changed()
        {
            if (changedAction != null)
                changedAction();
        }
    }
}
