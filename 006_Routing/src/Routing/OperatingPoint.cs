/*
 * Describes one engine operating point and derives its fuel flow from the engine's SFOC curve
 * unless a flow was set explicitly. Explicit flows live in nullable fields and are computed only
 * on read, so CopyFrom and Clone carry over explicit values, not derived ones.
 * OperatingPointCollection accumulates points into total power, mean rpm and summed fuel flow, and
 * Summarize packs them into a new point with no engine.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// Represents an Optimization Criteria
    /// </summary>
    public class OperatingPoint : ICloneable
    {
        /// <summary>
        /// Null means not set, so the getters compute the flow from the engine instead.
        /// </summary>
        private double? fuelFlow;
        private double? maxFuelFlow;
        private EngineModel engine;
        private double power;
        private double maxPower;
        private double rpm;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperatingPoint"/> class.
        /// </summary>
        public OperatingPoint()
        {
            // A fresh EngineModel has no SFOC points, so derived fuel flow uses the fallback SFOC;
            // MaxPower NaN makes MaxFuelFlow read 0 until set.
            Engine = new EngineModel();
            Power = 0;
            MaxPower = Double.NaN;
            RPM = 0;
            fuelFlow = null;
            maxFuelFlow = null;
        }

        /// <summary>
        /// Here MaxPower stays 0 and a null engine is accepted; with no stored flow, a null engine
        /// makes FuelFlow null for positive power.
        /// </summary>
        internal OperatingPoint(EngineModel engine, double power, double rpm)
        {
            Engine = engine;
            Power = power;
            RPM = rpm;
        }

        internal OperatingPoint(EngineModel engine, double power, double rpm, double fuel)
            : this(engine, power, rpm)
        {
            fuelFlow = fuel;
        }

        /// <summary>
        /// Gets or sets the engine.
        /// </summary>
        /// <value>The engine.</value>
        [DebuggerHidden]
        internal EngineModel Engine
        {
            get { return engine; }
            set { engine = value; }
        }

        /// <summary>
        /// Gets or sets the power.
        /// </summary>
        /// <value>The power.</value>
        [DebuggerHidden]
        public double Power
        {
            get { return power; }
            set { power = value; }
        }

        /// <summary>
        /// Gets or sets the maximum power.
        /// </summary>
        /// <value>The maximum power.</value>
        [DebuggerHidden]
        public double MaxPower
        {
            get { return maxPower; }
            set { maxPower = value; }
        }

        /// <summary>
        /// Gets or sets the RPM of the engine.
        /// </summary>
        /// <value>The RPM.</value>
        [DebuggerHidden]
        public double RPM
        {
            get { return rpm; }
            set { rpm = value; }
        }

        /// <summary>
        /// Gets or sets the fuel consumption.
        /// </summary>
        /// <value>The fuel consumption.</value>
        [DebuggerHidden]
        public double? FuelFlow
        {
            get
            {
                double? result;
                if (fuelFlow.HasValue)
                {
                    result = fuelFlow;
                }
                else if (!double.IsNaN(Power) && Power > 0d)
                {
                    // The SFOC × power hourly amount is divided by 3600 for a per-second rate:
                    // 1000 kW at the fallback 0.0002 gives 0.2 per hour, about 5.6e-5 per second.
                    // A null Engine makes sfoc null, and the lifted arithmetic carries the null to
                    // the result.
                    double? sfoc = Engine?.InterpolateSfoc(Power);
                    double power = Power;
                    double? consumption = unchecked(sfoc * power);
                    double secondsPerHour = 3600;
                    result = unchecked(consumption / secondsPerHour);
                }
                else
                {
                    // Zero, negative or NaN power gives zero flow rather than null.
                    result = new double?(0d);
                }
                return result;
            }
            set { fuelFlow = value; }
        }

        /// <summary>
        /// Gets or sets the fuel consumption max.
        /// </summary>
        /// <value>The fuel consumption max.</value>
        [DebuggerHidden]
        public double? MaxFuelFlow
        {
            get
            {
                double? result;
                if (maxFuelFlow.HasValue)
                {
                    result = maxFuelFlow;
                }
                else if (MaxPower > 0d)
                {
                    double? sfoc = Engine?.InterpolateSfoc(MaxPower);
                    double maxPower = MaxPower;
                    double? consumption = unchecked(sfoc * maxPower);
                    double secondsPerHour = 3600;
                    result = unchecked(consumption / secondsPerHour);
                }
                else
                {
                    result = new double?(0d);
                }
                return result;
            }
            set { maxFuelFlow = value; }
        }

        /// <summary>
        /// Returns a string describing this instance.
        /// </summary>
        public override string ToString()
        {
            // Formats the raw backing fields, so fuel flows that are only derived appear empty.
            return string.Format(ResourceStrings.GetString(386515), Engine, Power, MaxPower, RPM, fuelFlow, maxFuelFlow);
        }

        /// <summary>
        /// Resets the current OperatingPoint with a given one
        /// </summary>
        /// <param name="pc">Power consumption criteria</param>
        public void CopyFrom(OperatingPoint pc)
        {
            // Engine is copied by reference, so both points share one EngineModel. Backing fields
            // are copied instead of properties, so a derived fuel flow stays derived.
            Engine = pc.Engine;
            Power = pc.Power;
            MaxPower = pc.MaxPower;
            RPM = pc.RPM;
            fuelFlow = pc.fuelFlow;
            maxFuelFlow = pc.maxFuelFlow;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public object Clone()
        {
            OperatingPoint result = new OperatingPoint();
            result.CopyFrom(this);
            return result;
        }
    }

    internal class OperatingPointCollection
    {
        private readonly System.Collections.Generic.List<OperatingPoint> points;
        private double totalPower;
        private double averageRpm;

        internal OperatingPointCollection()
        {
            points = new System.Collections.Generic.List<OperatingPoint>();
            TotalPower = 0;
            AverageRPM = 0;
        }

        [DebuggerHidden]
        internal double TotalPower
        {
            get { return totalPower; }
            private set { totalPower = value; }
        }

        [DebuggerHidden]
        internal double AverageRPM
        {
            get { return averageRpm; }
            private set { averageRpm = value; }
        }

        [DebuggerHidden]
        internal double TotalFuelFlow
        {
            get
            {
                // Recomputed on every read: an empty collection gives 0, and a point whose
                // FuelFlow is null makes the lifted sum null, reported as NaN.
                return points.Aggregate<OperatingPoint, double?>(0d, ((sum, point) => unchecked(sum + point.FuelFlow)))
                       ?? double.NaN;
            }
        }

        internal void Clear()
        {
            points.Clear();
            TotalPower = 0;
            AverageRPM = 0;
        }

        internal void Add(OperatingPoint operatingPoint)
        {
            points.Add(operatingPoint);
            // TotalPower is a running sum, while AverageRPM is rebuilt from all points on each
            // add; one point needs no division. Example: RPMs 60 and 80 sum to 140, giving 70.
            TotalPower = checked(TotalPower + operatingPoint.Power);
            AverageRPM = points.Aggregate(0d, ((sum, point) => checked(sum + point.RPM)));
            if (points.Count > 1)
                AverageRPM = checked(AverageRPM / (double)points.Count);
        }

        internal OperatingPoint Summarize()
        {
            // The explicit fuel flow means the summary never consults its null engine; MaxPower
            // stays 0, so its MaxFuelFlow is 0.
            return new OperatingPoint(null, TotalPower, AverageRPM, TotalFuelFlow);
        }
    }
}
