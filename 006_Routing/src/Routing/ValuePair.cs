/*
 * Immutable pair of a ratio and a rate with value equality: both members are compared and hashed
 * through the default comparers of their type arguments, and ToString formats them into a two-slot
 * resource string.
 */
using System;
using System.Collections.Generic;

namespace Routing {
  internal sealed class ValuePair<TRatio, TRate> {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly TRatio ratio;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly TRate rate;
    [System.Diagnostics.DebuggerHidden]
    public ValuePair(TRatio ratio, TRate rate) {
      this.ratio = ratio;
      this.rate = rate;
    }

    public TRatio Ratio {
      get {
        return ratio;
      }
    }

    public TRate Rate {
      get {
        return rate;
      }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object value) {
      // Null, another type, or a pair with other type arguments fails the as cast and compares
      // unequal.
      ValuePair<TRatio, TRate> other = value as ValuePair<TRatio, TRate>;
      if (other != null) {
        if (EqualityComparer<TRatio>.Default.Equals(ratio, other.ratio)) {
          return EqualityComparer<TRate>.Default.Equals(rate, other.rate);
        }
      }
      return false;
    }
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode() {
      // Fixed seed, then a multiply before each member's hash is added, so swapping equal-typed
      // values generally changes the hash.
      return (unchecked(-728020257 * -1521134295) + EqualityComparer<TRatio>.Default.GetHashCode(ratio)) * -1521134295 + EqualityComparer<TRate>.Default.GetHashCode(rate);
    }
    [System.Diagnostics.DebuggerHidden]
    public override string ToString() {
      string format = ResourceStrings.GetString(385326);
      object[] args = new object[2];
      // Null members become null arguments, which string.Format renders as empty text.
      args[0] = ratio != null ? ratio.ToString() : null;
      args[1] = rate != null ? rate.ToString() : null;
      return string.Format((IFormatProvider)null, format, args);
    }
  }
}
