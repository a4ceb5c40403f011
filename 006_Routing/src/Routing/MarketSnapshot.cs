/*
 * Holds nine double-precision values as a plain mutable record, each property reading or writing
 * only its own private field, with nothing computed, checked or linked between them, so the code
 * that fills an instance decides what the values mean.
 */
using System;

namespace Routing {
    /// <summary>
    /// Each instance holds its own values, and a new one starts with every field at zero until a
    /// setter runs.
    /// </summary>
    internal class MarketSnapshot {

        private Double period;
        private Double lowerWickLevel;
        private Double signal;
        private Double candleBody;
        private Double cumulativeMovingSum;
        private Double candleWidth;
        private Double extendedCandleBody;
        private Double averageTrueRange;
        private Double averageBodyTrend;

        /// <summary>
        /// Setters store any double as given, including negative, NaN or infinity, and getters
        /// return the last stored value unchanged.
        /// </summary>
        public Double Period {
            get {

                return period;

            }
            set {

                period = value;

            }
        }  
        public Double LowerWickLevel {
            get {
                return lowerWickLevel;
            }
            set {
                lowerWickLevel = value;
            }
        }  
        public Double Signal {
            get {
                return signal;
            }
            set {
                signal = value;
            }
        }  
        public Double CandleBody {
            get {
                return candleBody;
            }
            set {
                candleBody = value;
            }
        }  
        public Double CumulativeMovingSum {
            get {
                return cumulativeMovingSum;
            }
            set {
                cumulativeMovingSum = value;
            }
        }  
        public Double CandleWidth {
            get {
                return candleWidth;
            }
            set {
                candleWidth = value;
            }
        }  
        public Double ExtendedCandleBody {
            get {
                return extendedCandleBody;
            }
            set {
                extendedCandleBody = value;
            }
        }  
        public Double AverageTrueRange {
            get {
                return averageTrueRange;
            }
            set {
                averageTrueRange = value;
            }
        }  
        /// <summary>
        /// No property reads or writes another's field, so setting one never changes the rest.
        /// </summary>
        public Double AverageBodyTrend {
            get {
                return averageBodyTrend;
            }
            set {
                averageBodyTrend = value;
            }
        }
    }
}
