/*
 * Immutable generic pair with value equality over both elements, read through the GetFirst method
 * and the Second property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Routing
{
    sealed class TupleFive<TFirst, TSecond>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly TFirst first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly TSecond second;

        [DebuggerHidden]
        public TupleFive(TFirst first, TSecond second)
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
            // Only another TupleFive with identical type arguments can match; each element is then
            // compared with its type's default comparer, so two null elements count as equal.
            var variable = value as TupleFive<TFirst, TSecond>;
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
            // Starts from this class's own seed and folds in each element's default hash, so pairs
            // equal under Equals share a hash; a null element adds zero.
            return (unchecked(-819015590 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Null elements print as nothing after their label, as in "ThrustersA = 3, ThrustersB
            // = ".
            return string.Format
            ("ThrustersA = {0}, ThrustersB = {1}", new object[] {
        first
         == null
         ? null
         : first.ToString(), second == null? null: second.ToString() });
        }
    }
}
