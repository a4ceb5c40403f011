/*
 * Chooses code 1 or 2 from two numbers and never returns any other value.
 */
namespace Routing
{
    #pragma warning disable
    using System;
    using System.Linq;

    #pragma warning restore

    internal class SelectorRules
    {
        public SelectorRules()
        {

        }

        internal static Byte SelectCode(UInt32 a, UInt32 b)
        {
            // Any b other than 3 yields 2 without looking at a.
            if (b != 3)
            {
                return 2;
            }

            // When b is 3, a must be one of seven listed values: SelectCode(0x2a, 3) gives 1, and
            // SelectCode(0x2b, 3) gives 2.
            return (Byte)((new UInt32[] { 0x2a, 0x2e, 0x39, 0x41, 0x47, 0x5f, 0x9a }.Contains(a)) ? 1 : 2);
        }

    }
}
