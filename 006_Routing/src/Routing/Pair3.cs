namespace Routing
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  /// <summary>
  /// Immutable pair with value equality over both members.
  /// </summary>
  internal sealed class Pair3<TFirst, TSecond>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TFirst first;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TSecond second;

    [DebuggerHidden]
    public Pair3(TFirst first, TSecond second)
    {
      this.first = first;
      this.second = second;
    }

    public TFirst First
    {
      get
      {
        return this.first;
      }
    }

    public TSecond Second
    {
      get
      {
        return this.second;
      }
    }

    [DebuggerHidden]
    public override bool Equals(object value)
    {
      // Only a pair with exactly the same type arguments can be equal.
      Pair3<TFirst, TSecond> other = value as Pair3<TFirst, TSecond>;
      if (other != null && EqualityComparer<TFirst>.Default.Equals(first, other.first))
      {
        return EqualityComparer<TSecond>.Default.Equals(second, other.second);
      }

      return false;
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
      // Null members hash as 0 through the default comparers, so equal pairs always hash equally.
      return (unchecked(-511351393 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<TSecond>.Default.GetHashCode(second);
    }

    [DebuggerHidden]
    public override string ToString()
    {
      IFormatProvider format = null;
      string stringOrDefault = ResourceStrings.GetString(363374);
      object[] args = new object[2];
      // A null member is formatted as an empty string.
      args[0] = this.first?.ToString();
      args[1] = this.second?.ToString();
      return string.Format(format, stringOrDefault, args);
    }
  }
}
