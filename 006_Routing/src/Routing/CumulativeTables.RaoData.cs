using System.Collections.Generic;

namespace Routing
{
    using LORVETRO.Calculations;

    public partial class CumulativeTables
    {       
        /// <summary>
        /// One loading condition: its draught and the response data grouped by wave heading.
        /// </summary>
        private sealed class DraughtCase
        {
            internal List<AngleGroup> RAOArray { get; set; }

            internal double Draught { get; set; }
        }

        /// <summary>
        /// Response samples for one wave heading.
        /// </summary>
        public sealed class AngleGroup
        {
            /// <summary>
            /// Все сырые данные
            /// </summary>
            internal List<RaoSample> Raw { get; set; }

            /// <summary>
            /// Дирекция волнения.
            /// </summary>
            internal double Angle { get; set; }
        }

        /// <summary>
        /// One response sample, holding the encounter and wave frequency, the response amplitude
        /// and the spectral densities at both frequencies.
        /// </summary>
        internal sealed class RaoSample
        {
            /// <summary>
            /// Encounter frequency
            /// </summary>
            internal double OmegaE { get; set; }

            /// <summary>
            /// Wave frequency
            /// </summary>
            internal double Omega0 { get; set; }

            /// <summary>
            /// Ship response amplitude multiplyed by wave amplitude
            /// </summary>
            internal double SigmaAw { get; set; }


            internal double S_OmegaE { get; set; }

            internal double S_Omega0 { get; set; }


            internal double Raw { get; set; }
        }
    }
}
