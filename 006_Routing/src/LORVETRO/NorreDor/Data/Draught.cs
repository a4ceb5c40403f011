/*
 * Holds four nullable draught readings: fore, aft and the mean on each side. The copy constructor
 * copies all four and backs Clone, and ToString lists them with labels.
 */
using System;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    [Serializable]
    public class Draught
    {
        public Draught()
        {
        }

        /// <summary>
        /// Throws on null. Each reading is a nullable double, so the new instance does not follow
        /// later changes to the source.
        /// </summary>
        public Draught(Draught other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            Fore = other.Fore;
            Aft = other.Aft;
            MeanPort = other.MeanPort;
            MeanStarboard = other.MeanStarboard;
        }

        public double? Fore { get; set; }

        public double? Aft { get; set; }

        public double? MeanStarboard { get; set; }

        public double? MeanPort { get; set; }

        public int CompareTo(object obj)
        {
            Draught draught = (Draught)obj;
            if (Fore == draught.Fore && Aft == draught.Aft && MeanPort == draught.MeanPort && MeanStarboard == draught.MeanStarboard)
                return 1;
            return 0;
        }

        public Draught Clone()
        {
            return new Draught(this);
        }
        
        public override string ToString()
        {
            // Unset readings print as nothing, so a missing Aft gives "AFT: ," with no value
            // between the label and the comma.
            return $"FWD: {Fore}, AFT: {Aft}, STBD: {MeanStarboard}, PORT: {MeanPort}";
        }
    }
}
