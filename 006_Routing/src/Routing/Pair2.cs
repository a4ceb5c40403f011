/*
 * Immutable generic pair with value equality: Equals and GetHashCode both go through the default
 * comparers of the two type arguments, so pairs that compare equal also hash equal, and ToString
 * fills a two-slot resource format with the members' text.
 */
using System;
using System.Collections.Generic;

namespace Routing {
  internal sealed class Pair2<TFirst, TSecond> {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly TFirst first;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly TSecond second;
    [System.Diagnostics.DebuggerHidden]
    public Pair2(TFirst first, TSecond second) {
      this.first = first;
      this.second = second;
    }

    public TFirst GetFirst() {
      return first;
    }

    public TSecond Second {
      get {
        return second;
      }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object value) {
      // The as cast yields null for null, for any other type and for a pair with other type
      // arguments, so all of those compare unequal.
      Pair2<TFirst, TSecond> other = value as Pair2<TFirst, TSecond>;
      if (other != null) {
        if (EqualityComparer<TFirst>.Default.Equals(first, other.first)) {
          return EqualityComparer<TSecond>.Default.Equals(second, other.second);
        }
      }
      return false;
    }
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode() {
      // Starts from a fixed seed and multiplies by a constant before adding each member's hash, so
      // swapping two equal-typed values generally changes the result.
      return (unchecked(-2098869565 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(second);
    }
    [System.Diagnostics.DebuggerHidden]
    public override string ToString() {
      string format = ResourceStrings.GetString(385162);
      object[] args = new object[2];
      // Null members become null arguments, which string.Format writes as empty text.
      args[0] = first != null ? first.ToString() : null;
      args[1] = second != null ? second.ToString() : null;
      return string.Format((IFormatProvider)null, format, args);
    }
  }
}
