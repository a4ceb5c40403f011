/*
 * Pairs a string tag with a boxed value and a validity flag, and gives typed access and value
 * equality over them. The As... methods are plain casts, so each one throws InvalidCastException
 * unless the stored type matches exactly. Equals chooses its comparison from the runtime type of
 * this instance's value.
 */
using System;

namespace Routing
{
    /// <summary>
    /// Wrapper for classes to hold data stored in manner defined by a field type (which can be fixed length, etc.)
    /// </summary>
    internal class TaggedValue : System.IEquatable<TaggedValue>
    {
        /// <summary>
        /// Tag associated with this data
        /// </summary>
        public string Tag
        {
            get
            {
                return tag;
            }
            private set
            {
                tag = value;
            }
        }

        private readonly object value;

        private readonly bool isValid;

        /// <summary>
        /// This constructor always marks the value as valid; the three-argument one is the only way
        /// to store an invalid value.
        /// </summary>
        internal TaggedValue(string tag, object value)
        {
            Tag = tag;
            this.value = value;
            isValid = true;
        }

        private string tag;

        internal TaggedValue(string tag, object value, bool isValid)
        {
            Tag = tag;
            this.value = value;
            this.isValid = isValid;
        }

        public bool IsValid
        {
            get
            {
                return isValid;
            }
        }

        public int AsInt()
        {
            // Unboxing needs the exact type, so a boxed uint or long stored here throws
            // InvalidCastException.
            return (int)value;
        }

        public uint AsUnsigned()
        {
            return (uint)value;
        }

        public string AsString()
        {
            return (string)value;
        }

        public double AsDouble()
        {
            return (double)value;
        }

        public byte[] AsBytes()
        {
            return (byte[])value;
        }

        public bool Equals(TaggedValue other)
        {
            // A null value throws NullReferenceException here; byte arrays are compared element by
            // element, and a length mismatch returns false at once.
            if (value.GetType() == typeof(byte[]))
            {
                byte[] a = (byte[])value;
                byte[] b = (byte[])other.value;
                if (a.Length != b.Length)
                {
                    return false;
                }
                for (int i = 0; i < a.Length; i++)
                {
                    if (a[i] != b[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            // For int, uint, string and double the other side is cast to the same type, so a
            // different stored type on the other side throws InvalidCastException instead of
            // returning false.
            if (value is int)
            {
                return AsInt() == other.AsInt();
            }
            if (value is uint)
            {
                return AsUnsigned() == other.AsUnsigned();
            }
            if (value is string)
            {
                return AsString() == other.AsString();
            }
            if (value is double)
            {
                // Doubles count as equal when within an absolute 1E-15; the spacing of doubles
                // above 8 is larger than that, so large values must match exactly.
                return System.Math.Abs(AsDouble() - other.AsDouble()) < 1E-15;
            }
            // Any other type, such as long or float, is never equal, even to an instance holding
            // the same value.
            return false;
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Byte arrays print each element after a 0x prefix, followed by a comma and a space,
            // then a newline; other values use their own ToString. A null value throws on GetType.
            if (value.GetType() == typeof(byte[]))
            {
                byte[] bytes = (byte[])value;
                sb.Append(Tag + ": ");
                foreach (byte d in bytes)
                {
                    sb.Append("0x" + d + ", ");
                }
                sb.AppendLine();
            }
            else
            {
                sb.AppendLine(string.Concat(Tag, ": ", value));
            }
            return sb.ToString();
        }

        public object GetValue()
        {
            return value;
        }
    }
}
