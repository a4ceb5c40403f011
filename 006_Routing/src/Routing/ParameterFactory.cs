/*
 * Builds new SequenceDecoder instances from two fixed parameter sets, both of the Default kind.
 */
namespace Routing
{
    #pragma warning disable
    using System;

    #pragma warning restore
    internal class ParameterFactory
    {
        public ParameterFactory()
        {

        }
        public static SequenceDecoder CreateFirstParameters()
        {
            // Uses 32 with six ascending values from 5 to 25.
            return new SequenceDecoder(0, 32,
                new int[] { 5, 8, 11, 15, 21, 25 },
                SequenceDecoder.SequenceKind.Default);
        }

        public static SequenceDecoder CreateSecondParameters()
        {
            // Uses 16, half the first set's 32, with six ascending values from 4 to 15.
            return new SequenceDecoder(0, 16,
                new int[] { 4, 6, 8, 10, 12, 15 },
                SequenceDecoder.SequenceKind.Default
            );
        }
    }
}
