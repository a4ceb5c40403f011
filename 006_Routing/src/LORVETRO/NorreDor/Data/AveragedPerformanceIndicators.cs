/*
 * Holds averaged performance results for one vessel, category and time window, built from a set of
 * sea reports. Indicators sort by start time through CompareTo. The nested AveragedValue compares
 * two averages while allowing for their spread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using LORVETRO.NorreDor.Bathymetry;
using static System.Math;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class AveragedPerformanceIndicators : IComparable<AveragedPerformanceIndicators>
    {
        public AveragedPerformanceIndicators()
        { }

        public AveragedPerformanceIndicators(Vessel vessel, IEnumerable<SeaReport> seaReports, DateTime startDateTime, DateTime endDateTime, Category category)
            : this()
        {
            SeaReports = seaReports;
            Vessel = vessel;
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
            Category = category;
        }

        public class AveragedValue
        {
            public AveragedValue()
            {}

            public double Average { get; set; }
            public double? StandardDeviation { get; set; }
            public int N { get; set; }

            /// <summary>
            /// Returns a score between -1 and 1 rather than a strict sign. It is positive when this
            /// average is larger and near 0 when the difference is small against the combined
            /// spread. A missing deviation counts as 0, and with no spread at all it falls back to
            /// a plain comparison. Example: averages 10 and 7 with deviations 3 and 4 give delta 3,
            /// sigma 5 and a score of about 0.45.
            /// </summary>
            public double FuzzyCompareTo(AveragedValue other)
            {
                if (other == null)
                {
                    throw new ArgumentNullException(nameof(other));
                }

                if (StandardDeviation == null && other.StandardDeviation == null)
                {
                    return Average.CompareTo(other.Average);
                }

                double delta = Average - other.Average;
                double sigma = Sqrt(StandardDeviation.GetValueOrDefault() * StandardDeviation.GetValueOrDefault() + other.StandardDeviation.GetValueOrDefault() * other.StandardDeviation.GetValueOrDefault());

                if (double.IsNaN(sigma) || Abs(sigma) < double.Epsilon)
                {
                    return Average.CompareTo(other.Average);
                }

                return 1 - 2 * Phi(-delta / sigma);
            }

            private static double Phi(double x)
            {
                // Approximates the standard normal cumulative distribution in closed form. 1 - 2 *
                // Phi(-z) reduces to Sign(z) * Sqrt(1 - Exp(-2z²/π)).
                return 0.5 * (1 + Sign(x) * Sqrt(1 - Exp(-2 * x * x / PI)));
            }
        }

        /// <summary>
        /// Id - Alias until Code First works, should then be ID
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }

        public IEnumerable<SeaReport> SeaReports { get; private set; }

        public int CompareTo(AveragedPerformanceIndicators other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Orders by StartDateTime only. StartDateTime has no setter, so the empty constructor
            // leaves it at DateTime.MinValue.
            return StartDateTime.CompareTo(other.StartDateTime);
        }

        public DateTime StartDateTime { get; }

        public DateTime EndDateTime { get; private set; }

        public Vessel Vessel { get; private set; }

        public Category Category { get; private set; }

        public double CategorySpeed { get; set; }

        public double CategoryDraught { get; set; }

        public double CategorySeastate { get; set; }

        public AveragedValue FuelOilConsumptionCategoryNormalized01 { get; set; }

        public AveragedValue FuelOilConsumptionCategoryNormalized02 { get; set; }
    }
}
