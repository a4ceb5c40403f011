/*
 * Exception raised by the resistance grid interpolator when a requested draught or trim cannot be
 * served from the grid.
 */
using System;

namespace LORVETRO.Propulsion
{
    [Serializable]
    internal class ResistanceGridInterpolatorException : Exception
    {
        internal ResistanceGridInterpolatorException(string message) : base(message)
        {
        }

        internal ResistanceGridInterpolatorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
