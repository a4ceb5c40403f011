/*
 * Immutable pair of a propeller value and a PDR value with value equality: both members are
 * compared and hashed through the default comparers of their type arguments, and ToString renders
 * them into a two-slot resource format string.
 */
using System;
using System.Collections.Generic;

namespace Routing {
  internal sealed class PropellerPair<TPropeller, TPdr> {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly TPropeller propellerValue;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly TPdr pdrValue;
    [System.Diagnostics.DebuggerHidden]
    public PropellerPair(TPropeller propeller, TPdr pdr) {
      propellerValue = propeller;
      pdrValue = pdr;
    }

    public TPropeller propeller {
      get {
        return propellerValue;
      }
    }

    public TPdr Pdr {
      get {
        return pdrValue;
      }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object value) {
      // Null, another type, or a pair with other type arguments fails the as cast and compares
      // unequal; otherwise both members must match, propeller first.
      PropellerPair<TPropeller, TPdr> other = value as PropellerPair<TPropeller, TPdr>;
      if (other != null) {
        if (EqualityComparer<TPropeller>.Default.Equals(propellerValue, other.propellerValue)) {
          return EqualityComparer<TPdr>.Default.Equals(pdrValue, other.pdrValue);
        }
      }
      return false;
    }
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode() {
      // Fixed seed, then a multiply before each member's hash is added, so the propeller and PDR
      // positions weigh differently and equal pairs always hash alike.
      return (unchecked(231210543 * -1521134295) + EqualityComparer<TPropeller>.Default.GetHashCode(propellerValue)) * -1521134295 + EqualityComparer<TPdr>.Default.GetHashCode(pdrValue);
    }
    [System.Diagnostics.DebuggerHidden]
    public override string ToString() {
      string format = ResourceStrings.GetString(385261);
      object[] args = new object[2];
      // Null members become null arguments, which string.Format renders as empty text.
      args[0] = propellerValue != null ? propellerValue.ToString() : null;
      args[1] = pdrValue != null ? pdrValue.ToString() : null;
      return string.Format((IFormatProvider)null, format, args);
    }
  }
}
