/*
 * Parses, checks and re-renders a license text file whose contents fill one 292-byte buffer split
 * into eight fixed segments. Load reads the file line by line against Template, which alternates
 * fixed text lines with "--" placeholders; each placeholder line is hex that is copied into the
 * next segment. Validate first tries the certificates' VerifyPayload on this license, then checks
 * a DSA signature over the SHA-1 of a data stream, using key parameters and signature bytes taken
 * from the buffer's segments. ToHexLine and FromHexLine convert segments to and from the
 * dash-separated hex used in the file.
 */
namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Security.Cryptography;

    class LicenseFile
    {
        public enum LicenseStatus
        {
            Unknown,
            NotFound,
            Pending,
            Invalid,
            Licensed
        }
        internal enum LicenseSegment
        {
            Header,
            Footer,
            Checksum,
            Reserved,
            PrimeP,
            OrderQ,
            GeneratorG,
            PublicY
        }

        private byte[] buffer;

        private LicenseFile()
        {
            Buffer = new byte[292];
        }

        /// <summary>
        /// Start of each LicenseSegment in the buffer, plus a final entry 292 marking the end; each
        /// start equals the previous start plus its size (for example 80 + 64 = 144).
        /// </summary>
        static int[] SegmentOffsets = {
            0,
            20,
            40,
            60,
            80,
            144,
            164,
            228,
            292
        };
        
        static int[] SegmentSizes = {
            20,
            20,
            20,
            20,
            64,
            20,
            64,
            64
        };

        /// <summary>
        /// Sixteen entries: even indices are fixed lines matched exactly, odd indices are "--"
        /// placeholders, one for each of the eight segments in enum order.
        /// </summary>
        static readonly string[] Template = {
            ResourceStrings.GetString(371778), "--",
            ResourceStrings.GetString(371823), "--",
            ResourceStrings.GetString(371778), "--",
            ResourceStrings.GetString(371823), "--",
            ResourceStrings.GetString(371868), "--",
            ResourceStrings.GetString(371889), "--",
            ResourceStrings.GetString(371910), "--",
            ResourceStrings.GetString(371931), "--" };

        /// <summary>
        /// Given the data file path a, looks for its license at the ShiftFileName path and returns
        /// NotFound if absent; otherwise the data file itself is the stream that gets hashed.
        /// </summary>
        public static LicenseStatus Validate(string a, bool b = true, params LicenseCertificate[] c)
        {
            var d = ShiftFileName(a);

            if (!File.Exists(d))
            {
                return LicenseStatus.NotFound;
            }

            var e = LoadFile(d);

            using (var i = File.OpenRead(a))
            {
                return e.Validate(i, b, c);
            }
        }

        public LicenseStatus Validate(Stream a, bool b = true, params LicenseCertificate[] c)
        {
            LicenseStatus d;
            if (b)
            {
                d = LicenseStatus.Pending;
                // CertificateOne is always tried first and is dropped from the caller's list, so
                // it is checked once.
                foreach (var i in
                    Enumerable.Repeat(LicenseCertificate.CertificateOne, 1)
                        .Concat(c.Where(j => j != LicenseCertificate.CertificateOne)))
                {
                    if (i.VerifyPayload(this))
                    {
                        // A match by CertificateOne gives Unknown and a match by any other
                        // certificate gives Licensed; both still go on to the signature check.
                        d = i == LicenseCertificate.CertificateOne ? 
                            LicenseStatus.Unknown :
                            LicenseStatus.Licensed;
                        break;
                    }
                }

                // No certificate accepted the payload, so Pending is returned and the signature is
                // never checked.
                if (d == LicenseStatus.Pending) { return d; }
            }
            else
            {
                d = LicenseStatus.Unknown;
            }

            // signature verification
            var signature = GetSegment(LicenseSegment.Header).Concat(GetSegment(LicenseSegment.Footer)).ToArray();
            byte[] hash;
            using (var mdProvider = new SHA1CryptoServiceProvider())
            {
                // Hashes the stream from its current position to the end.
                hash = mdProvider.ComputeHash(a);
            }

            var k = new DSAParameters()
            {
                P = GetSegment(LicenseSegment.PrimeP).ToArray(),
                Q = GetSegment(LicenseSegment.OrderQ).ToArray(),
                G = GetSegment(LicenseSegment.GeneratorG).ToArray(),
                Y = GetSegment(LicenseSegment.PublicY).ToArray()
            };

            using (var l = new DSACryptoServiceProvider())
            {
                l.ImportParameters(k);

                if (!l.VerifySignature(hash, signature))
                {
                    // A failed signature overrides whatever status the certificate step produced.
                    return LicenseStatus.Invalid; // licence signature failure
                }
            }

            return d;
        }

        public static LicenseFile LoadFile(string a)
        {
            // A name whose third character is outside '1'..'6' is opened as given; otherwise the
            // shifted name is opened.
            using (FileStream i = File.OpenRead(IsShortFileName(a) ? a : LicenseFile.ShiftFileName(a)))
            {
                return Load(i);
            }
        }

        public static LicenseFile Load(Stream a)
        {
            var b = new LicenseFile();

            using (var c = new StreamReader(a))
            {
                var d = LicenseSegment.Header;

                foreach (var j in Template)
                {
                    var l = c.ReadLine();
                    // Running out of lines before all sixteen template entries are read is an
                    // error.
                    if (l == null)
                    {
                        throw new InvalidDataException("String array inside checker is not in correct format."); // end of string array
                    }

                    if (j == "--")
                    {
                        // Read in a data array
                        int m = SegmentSizes[(int)d];
                        int n = SegmentOffsets[(int)d];

                        // Convert hex back to byte[]
                        byte[] o = FromHexLine(l);

                        // Each hex line must decode to exactly its segment's size, e.g. 64 bytes
                        // for PrimeP.
                        if (o.Length != m)
                        {
                            throw new InvalidDataException($"A hex string '{o.Length}' does not correctly convert back to date array {d}. Expected buffer size is {m}.");
                        }

                        // copy it into the buffer array
                        o.CopyTo(b.Buffer, n);

                        // Increment to next array
                        d++;
                    }
                    else if (l != j.Trim() )
                    {
                        throw new InvalidDataException("File parsed through String array inside does not matches checker data.");
                    }
                }
            }

            return b;
        }

        internal ArraySegment<byte> GetChecksumSegment()
        {
            int b = 2;
            // Starts at the Checksum offset (40) and spans 40 bytes, so it covers both the
            // Checksum and Reserved segments (40 to 79).
            return new ArraySegment<byte>(this.Buffer, SegmentOffsets[b], 40);
        }

        internal ArraySegment<byte> GetSegment(LicenseFile.LicenseSegment a)
        {
            int b = (int)a;
            return new ArraySegment<byte>(this.Buffer, SegmentOffsets[b], SegmentSizes[b]);
        }

        public byte[] GetKeyBytes()
        {
            // Takes template indices 8 to 15: the fixed lines at 8, 10, 12 and 14 and the hex of
            // PrimeP, OrderQ, GeneratorG and PublicY, concatenated and ASCII-encoded.
            return System.Text.Encoding.ASCII.GetBytes(JoinLines(8, 8));
        }
        
        // Private properties / methods
        private byte[] Buffer
        {
            get { return buffer; }
            set { buffer = value; }
        }
        
        private string GetLine(int a)
        {
            if (a < 0 || a >= Template.Length) { throw new ArgumentOutOfRangeException("Attempt primitive obfustaction by accessing encryption keys"); }

            // An odd index maps to segment index / 2, e.g. 9 gives segment 4 (PrimeP); even
            // indices return the template text.
            if ((a & 1) == 1) { 
                int b = a / 2;
                return ToHexLine(GetSegment((LicenseFile.LicenseSegment)b));
            }
            else {
                string k = Template[a];
                if (k == "--") { throw new InvalidDataException(); }
                else { return k; }
            }
        }
        
        private string JoinLines(int a, int b)
        {
            return string.Join("", Enumerable.Range(a, b).Select<int, string>(GetLine));
        }

        public override string ToString()
        {
            // Joins entries 0 to 14, so the last placeholder (PublicY) is left out.
            return JoinLines(0, Template.Length - 1);
        }

        private static string ToHexLine(System.Collections.Generic.IList<byte> a)
        {
            var b = new StringBuilder();
            int c = a.Count;
            // Writes two bytes per step, so the list must have an even length; every segment size
            // is even.
            for (int d = 0; d < c; d += 2)
            {
                b.AppendFormat("{0:X2}-{1:X2}", a[d], a[d + 1])
                 .Append((d >= c - 2) ? "" : "-");
            }
            // The trailing dash means {0x0A, 0x1B, 0x2C, 0x3D} becomes "0A-1B-2C-3D-", which
            // FromHexLine reads back unchanged.
            b.Append("-");
            return b.ToString();
        }

        /// <summary>
        /// Obfuscate a file name.
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static string ShiftFileName(string a)
        {
            //Add 24 to the tenth character from the end
            char[] b = a.ToUpperInvariant().ToCharArray();
            // The name must have at least ten characters; e.g. 'A' (65) becomes 'Y' (89). The
            // whole name is upper-cased first.
            b[b.Length - 10] += (char)24;
            return new string(b);
        }

        //<summary>
        //Deobfuscate a file name.
        //</summary>
        public static string UnshiftFileName(string a)
        {
            //Subtract 24 from the tenth character from the end
            char[] c = a.ToUpperInvariant().ToCharArray();
            // Reverses ShiftFileName on the upper-cased name, e.g. 'Y' (89) back to 'A' (65).
            c[c.Length - 10] -= (char)24;
            return new string(c);
        }

        public static bool IsShortFileName(string a)
        {
            var fileName = Path.GetFileName(a);
            // Needs a file name of at least three characters.
            return fileName[2] < '1' || fileName[2] > '6';
        }
        
        static byte[] FromHexLine(string a)
        {
            // Strips leading and trailing dots and removes every dash, so "0A-1B-" becomes "0A1B"
            // and then {0x0A, 0x1B}; an odd leftover character makes Substring throw.
            string b = a.Trim(new char[]
            {
                '.'
            }).Replace("-", "");
            List<byte> list = new List<byte>();
            int num = 0;
            while (num < b.Length)
            {
                list.Add(byte.Parse(b.Substring(num, 2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture));
                num += 2;
            }
            return list.ToArray();
        }
    }
}
