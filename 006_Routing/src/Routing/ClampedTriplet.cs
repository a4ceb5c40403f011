/*
 * Holds three values that callers can read and write by position or through the distance, duration
 * and fuel-consumption names. The named properties forward to the positional ones. Only the
 * property setters clamp what they store; the constructors, CopyFrom and Clone move field values
 * unchanged. Clone fills a fresh instance through CopyFrom.
 */
using System;

namespace Routing
{
    public class ClampedTriplet : ICloneable
    {
        /// <summary>
        /// Backing fields; the parameterless constructor sets all three to 0.0.
        /// </summary>
        private double first;
        private double second;
        private double third;

        public ClampedTriplet()
        {
            first = 0.0;
            second = 0.0;
            third = 0.0;
        }

        /// <summary>
        /// Assigns the fields directly, so these arguments skip the setters' clamp, and a negative
        /// or NaN argument is kept as given.
        /// </summary>
        public ClampedTriplet(double first, double second, double third)
        {
            this.first = first;
            this.second = second;
            this.third = third;
        }

        public double First
        {
            get
            {
                return first;
            }
            set
            {
                // NaN and anything below zero become 0.0. For example, -3.5 stores 0.0, while 0.0
                // and positive infinity pass the >= 0.0 test and are kept.
                first = ((!double.IsNaN(value) && (value >= 0.0)) ? value : 0.0);
            }
        }

        public double Second
        {
            get
            {
                return second;
            }
            set
            {
                second = ((!double.IsNaN(value) && (value >= 0.0)) ? value : 0.0);
            }
        }

        public double Third
        {
            get
            {
                return third;
            }
            set
            {
                third = ((!double.IsNaN(value) && (value >= 0.0)) ? value : 0.0);
            }
        }

        /// <summary>
        /// The change-over names its callers use: distance, duration and fuel consumption are the
        /// first, second and third value.
        /// </summary>
        public double Distance
        {
            get { return First; }
            set { First = value; }
        }

        public double Duration
        {
            get { return Second; }
            set { Second = value; }
        }

        public double FuelConsumption
        {
            get { return Third; }
            set { Third = value; }
        }

        public override string ToString()
        {
            // Builds a multi-line block of resource text with each value formatted through
            // string.Format, so the number format follows the current culture.
            return "" + ResourceStrings.GetString(411727) + Environment.NewLine + ResourceStrings.GetString(411766) + Environment.NewLine + Environment.NewLine + ResourceStrings.GetString(411805) + string.Format(ResourceStrings.GetString(411888), first) + Environment.NewLine + ResourceStrings.GetString(411921) + string.Format(ResourceStrings.GetString(412004), second) + Environment.NewLine + ResourceStrings.GetString(412041) + string.Format(ResourceStrings.GetString(412124), third) + Environment.NewLine;
        }

        public void CopyFrom(ClampedTriplet other)
        {
            // Copies fields rather than going through the setters, so values arrive exactly as
            // other holds them; a null other throws NullReferenceException.
            first = other.first;
            second = other.second;
            third = other.third;
        }
        
        public object Clone()
        {
            ClampedTriplet copy = new ClampedTriplet();
            copy.CopyFrom(this);
            return copy;
        }
    }
}
