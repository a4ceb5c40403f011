/*
 * Immutable generic pair compared by value on both elements; the first is read through the
 * property named propeller, the second through Second.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Routing
{
    sealed class FirstSecondPair<TFirst, TSecond>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly TFirst first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly TSecond second;

        [DebuggerHidden]
        public FirstSecondPair(TFirst propeller, TSecond wft)
        {
            this.first = propeller;
            this.second = wft;
        }

        public TFirst propeller
        {
            get
            {
                return first;
            }
        }

        public TSecond Second
        {
            get
            {
                return second;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The class is sealed, so the cast succeeds only for a pair with the same type
            // arguments; null or any other object yields false.
            var variable = value as FirstSecondPair<TFirst, TSecond>;
            if (variable != null)
            {
                if (EqualityComparer<TFirst>.Default.Equals(first, variable.first))
                {
                    return EqualityComparer<TSecond>.Default.Equals(second, variable.second);
                }
            }
            return false;
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Mixes this class's own seed with each element's default-comparer hash, so two pairs
            // that Equals reports as equal always hash alike; a null element contributes zero.
            return (unchecked(-77270902 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null element prints as empty text after its label, for example "Propeller = , WFT
            // = 5".
            return string.Format
            ("Propeller = {0}, WFT = {1}", new object[] {
        first == null
         ? null
         : first.ToString(), second == null? null: second.ToString() });
        }
    }
}
