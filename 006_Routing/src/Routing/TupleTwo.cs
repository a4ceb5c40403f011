/*
 * Immutable generic pair compared by value on both elements; GetFirst returns the first element
 * and the Second property the second.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Routing
{
    sealed class TupleTwo<TFirst, TSecond>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly TFirst first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly TSecond second;

        [DebuggerHidden]
        public TupleTwo(TFirst first, TSecond second)
        {
            this.first = first;
            this.second = second;
        }

        public TFirst GetFirst()
        {
            return first;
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
            // Only a TupleTwo with the same type arguments can be equal; null or another type
            // returns false, and the elements are then checked with their default comparers.
            var variable = value as TupleTwo<TFirst, TSecond>;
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
            // Folds each element's default hash into this class's own seed, so pairs that Equals
            // treats as equal always hash alike; null elements add zero.
            return (unchecked(1735902883 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null element prints as empty text, for example "Wft = , J = 2".
            return string.Format
            ("Wft = {0}, J = {1}", new object[] {
        first
         == null
         ? null
         : first.ToString(), second == null? null: second.ToString() });
        }
    }
}
