/*
 * Describes a two-dimensional sweep over pitch-diameter ratio and advance ratio. It holds each
 * axis's limits, step and value count, together with a grid of PerformancePoint results. Every
 * property is a plain field accessor, so nothing here fills the grid or keeps the counts, ranges
 * and grid size consistent.
 */
namespace Routing
{
    internal class PropellerSweep
    {
        /// <summary>
        /// This is null until a caller assigns a grid, and its size is not checked against the
        /// counts.
        /// </summary>
        PerformancePoint[,] rec;
        double pdrMin, pdrMax = 1.4, pdrStep = 0.01;
        /// <summary>
        /// This stays 0 until it is set and is never derived from the range. With the defaults of 0
        /// to 1.4 in 0.01 steps, an inclusive count would be 141.
        /// </summary>
        int noOfPdrValues;
        double jMin, jMax = 1.5, jStep = 0.01;
        int noOfJValues;

        public PerformancePoint[,] Rec
        {
            get => rec;
            set => rec = value;
        }

        public double PDRMin
        {
            get => pdrMin;
            set => pdrMin = value;
        }

        public double PDRMax
        {
            get => pdrMax;
            set => pdrMax = value;
        }

        public double PDRStep
        {
            get => pdrStep;
            set => pdrStep = value;
        }

        public int NoOfPDRValues
        {
            get => noOfPdrValues;
            set => noOfPdrValues = value;
        }

        public double JMin
        {
            get => jMin;
            set => jMin = value;
        }

        public double JMax
        {
            get => jMax;
            set => jMax = value;
        }

        public double JStep
        {
            get => jStep;
            set => jStep = value;
        }

        public int NoOfJValues
        {
            get => noOfJValues;
            set => noOfJValues = value;
        }
    }
}
