/*
 * Wraps a resistance grid indexed by mean draught, trim and speed, and precomputes each axis's
 * first value, last value, last index and step in the constructor. Interpolate checks the
 * requested draught and trim against those bounds and finds the lower grid cell. It then checks
 * that the four surrounding corner points at the first speed index are flagged within range. If
 * any corner is not, it scans every trim column for the nearest one whose two draught neighbours
 * are feasible and reports that column through an exception.
 */
using System;
using LORVETRO.Propulsion;
using LORVETRO.NorreDor.Data;

namespace Routing
{
    internal class ResistanceGridInterpolator
    {
        private readonly ResistanceGrid resistanceGrid;

        /// <summary>
        /// Each last value is first + increment × (count − 1). For example, a first draught of 5.0
        /// with increment 0.5 and 9 points gives a last draught of 9.0, and a single point gives
        /// last equal to first.
        /// </summary>
        private readonly double meanDraughtFirst, meanDraughtLast;
        private double meanDraughtIncrement;
        private int lastMeanDraughtIndex;

        private readonly double trimFirst, trimLast;
        private double trimIncrement;
        private int lastTrimIndex;

        private readonly double speedFirst;
        private double speedLast;
        private double speedIncrement;
        private int lastSpeedIndex;
        private ZoomLevel zoomLevel;
        private ResistanceModel resistanceModel;

        internal ResistanceGridInterpolator(ResistanceGrid resistanceGrid, ResistanceModel resistanceModel, ZoomLevel zoomLevel)
        {
            this.zoomLevel = zoomLevel;
            // The null check comes first, so a missing grid fails here with ArgumentException
            // before any of its properties are read.
            this.resistanceGrid = resistanceGrid ?? throw new ArgumentException("Resistance grid is null in grid interpolator");
            this.resistanceModel = resistanceModel;

            //store last values for out of bounds exception handling
            this.meanDraughtFirst = resistanceGrid.MeanDaughtFirst;
            this.trimFirst = resistanceGrid.TrimFirst;
            this.speedFirst = resistanceGrid.SpeedFirst;
            this.meanDraughtLast = this.meanDraughtFirst + resistanceGrid.MeanDraughtIncrement * (resistanceGrid.MeanDraughtCount - 1);
            this.trimLast = this.trimFirst + resistanceGrid.TrimIncrement * (resistanceGrid.TrimCount - 1);
            this.speedLast = this.speedFirst + resistanceGrid.SpeedIncrement * (resistanceGrid.SpeedCount - 1);

            //store indices
            this.lastMeanDraughtIndex = resistanceGrid.MeanDraughtCount - 1;
            this.lastTrimIndex = resistanceGrid.TrimCount - 1;
            this.lastSpeedIndex = resistanceGrid.SpeedCount - 1;

            //store increments
            this.meanDraughtIncrement = resistanceGrid.MeanDraughtIncrement;
            this.trimIncrement = resistanceGrid.TrimIncrement;
            this.speedIncrement = resistanceGrid.SpeedIncrement;
        }

        internal double Interpolate(double meanDraught, double trim, double speed)
        {
            //check the grid bounds
            if (meanDraught < this.meanDraughtFirst || meanDraught > this.meanDraughtLast || trim < this.trimFirst || trim > this.trimLast)
            {
                string message = string.Empty;
                if (meanDraught < this.meanDraughtFirst || meanDraught > this.meanDraughtLast)
                {
                    message += string.Format(ResourceStrings.GetString(400132), this.meanDraughtFirst, meanDraught, this.meanDraughtLast);
                }
                if (trim < this.trimFirst || trim > this.trimLast)
                {
                    // When both axes are out of range, a second resource string is placed between
                    // the draught and trim messages so that one exception reports both.
                    message = message + (message.Length > 0 ? ResourceStrings.GetString(23571) : string.Empty) + string.Format(ResourceStrings.GetString(400276), this.trimFirst, trim, this.trimLast);
                }
                throw new ResistanceGridInterpolatorException(message);
            }

            int i = this.resistanceGrid.GetLowerMeanDraughtIndex(meanDraught);
            int j = this.resistanceGrid.GetLowerTrimIndex(trim);

            int k = 0;

            // k is fixed at 0, so only the lowest speed layer of the four surrounding draught/trim
            // corners is tested for feasibility.
            if (!this.resistanceGrid[i, j, k].IsWithinRange || !this.resistanceGrid[i + 1, j, k].IsWithinRange || !this.resistanceGrid[i, j + 1, k].IsWithinRange || !this.resistanceGrid[i + 1, j + 1, k].IsWithinRange)
            {
                ResistanceGridData data = null;
                // TrimCount is larger than any possible index distance (at most TrimCount − 1), so
                // the first feasible column always replaces this seed.
                double minTrim = this.resistanceGrid.TrimCount;
                int minIndex = 0;

                for (int jj = 0; jj < this.resistanceGrid.TrimCount; jj++)
                {
                    if (this.resistanceGrid[i, jj, k].IsWithinRange)
                    {
                        if (this.resistanceGrid[i + 1, jj, k].IsWithinRange)
                        {
                            // The strict comparison keeps the earlier column on ties: with j = 3
                            // and columns 1 and 5 both feasible, both are 2 away and column 1 is
                            // reported.
                            if (Math.Abs(jj - j) < minTrim)
                            {
                                minIndex = jj;
                                minTrim = Math.Abs(jj - j);
                                data = this.resistanceGrid[i, jj, k];
                            }
                        }
                    }
                }
                // If no trim column has both draught neighbours feasible, there is no alternative
                // to suggest, and a plain Exception is thrown instead of the interpolator-specific
                // one.
                if (data == null)
                    throw new Exception("Computed feasible speed is out of range for the requested draught: "+meanDraught);
                throw new ResistanceGridInterpolatorException("Computed feasible speed is out of range for the requested draught: "+meanDraught+", trim: "+ trim + ". Closest feasible speed at trim: "+ this.resistanceGrid.GetTrim(minIndex));
            }

            
            return 1;
        }
    }
}
