/*
 * Holds version-style numbers that are either given directly or read from the first four bytes of
 * a header, each byte being one decimal digit character. Major, minor and revision are also
 * exposed under size-style property names, while build is set only by the byte constructor and
 * printed only by FormatLines. ToString uses the layout without build.
 */
using System.Text;

namespace Routing
{
    class Version2
    {
        private readonly int major;

        private readonly int minor;

        private readonly int build;

        private readonly int revision;

        internal Version2(int v1, int v2, int v3)
        {
            this.major = v1;
            this.minor = v2;
            this.revision = v3;
        }

        /// <summary>
        /// Needs at least four bytes; the byte 0x37, the character '7', becomes 7, and any byte
        /// that is not a digit character makes int.Parse throw a FormatException.
        /// </summary>
        public Version2(byte[] p)
        {
            major = ParseDigit(p[0]);
            minor = ParseDigit(p[1]);
            build = ParseDigit(p[2]);
            revision = ParseDigit(p[3]);
        }

        public int Major { get => major; }

        public int Minor { get => minor; }

        public int Revision { get => revision; }

        public int SizeOfFieldLength { get => major; }

        public int SizeOfFieldPosition { get => minor; }

        public int SizeOfFieldTag { get => revision; }

        public int FieldLengthSize { get => major; }

        public int FieldPositionSize { get => minor; }

        public int FieldTagSize { get => revision; }

        public override string ToString()
        {
            return FormatDetails();
        }

        public string FormatDetails()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("BinaryHeredoc");
            sb.AppendLine("\tmagic: " + major);
            sb.AppendLine("\tblah: " + minor);
            sb.AppendLine("\tblah2: " + revision);
            return sb.ToString();
        }

        public string FormatLines()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("customChunk");
            sb.AppendLine("magic: " + major);
            sb.AppendLine("blah: " + minor);
            sb.AppendLine("blah3: " + build);
            sb.AppendLine("blah2: " + revision);
            return sb.ToString();
        }

        private int ParseDigit(byte digit)
        {
            return int.Parse(new string((char)digit, 1),System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
