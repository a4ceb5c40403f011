/*
 * Orders versions by major number first and minor number second. The comparison operators, Max and
 * equality all route through CompareTo, so they agree with one another. Example: (2,0) is greater
 * than (1,9) because the majors already differ.
 */
namespace Routing
{
    using System;
    using System.Runtime.CompilerServices;

    public struct MajorMinorVersion : IComparable<MajorMinorVersion>, IEquatable<MajorMinorVersion>
    {
        private readonly int major;
        private readonly int minor;

        public MajorMinorVersion(int major, int minor)
        {
            this.major = major;
            this.minor = minor;
        }

        public int Major
        {
            get { return major; }
        }

        public int Minor
        {
            get { return minor; }
        }

        public static MajorMinorVersion Max(MajorMinorVersion a, MajorMinorVersion b)
        {
            // On a tie the second argument is returned; for a value type the result is the same
            // either way.
            if (a.CompareTo(b) <= 0)
            {
                return b;
            }
            return a;
        }

        public static bool operator >(MajorMinorVersion a, MajorMinorVersion b)
        {
            return a.CompareTo(b) > 0;
        }

        public static bool operator <(MajorMinorVersion a, MajorMinorVersion b)
        {
            return a.CompareTo(b) < 0;
        }

        /// <summary>
        /// Defined as the negation of the strict operator, which equals "less than or equal"
        /// because CompareTo gives a total order.
        /// </summary>
        public static bool operator <=(MajorMinorVersion a, MajorMinorVersion b)
        {
            return !(a > b);
        }

        public static bool operator >=(MajorMinorVersion a, MajorMinorVersion b)
        {
            return !(a < b);
        }

        public int CompareTo(MajorMinorVersion other)
        {
            int result = Major.CompareTo(other.Major);
            if (result != 0)
            {
                return result;
            }
            return Minor.CompareTo(other.Minor);
        }

        public bool Equals(MajorMinorVersion other)
        {
            return CompareTo(other) == 0;
        }

        public override bool Equals(object obj)
        {
            if (obj is MajorMinorVersion)
            {
                return Equals((MajorMinorVersion)obj);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // XOR binds looser than multiplication, so (1,2) hashes to 1 ^ 634 = 635, and equal
            // versions hash alike.
            return Major.GetHashCode() ^ 317 * Minor.GetHashCode();
        }

        public bool IsNonZero
        {
            // False only for (0,0), which is also the value of default(MajorMinorVersion).
            get { return Major != 0 || Minor != 0; }
        }

        public override string ToString()
        {
            return string.Format(ResourceStrings.GetString(52966), Major, Minor);
        }

        public static bool operator ==(MajorMinorVersion a, MajorMinorVersion b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(MajorMinorVersion a, MajorMinorVersion b)
        {
            return !(a == b);
        }
    }
}
