/*
 * Checks a PermitLine by computing a CRC-32 of the first 48 characters of its text, padding it to
 * 8 bytes and encrypting it with a BlockCipher. The encrypted bytes must equal the line's Crc
 * field decoded from hex. Any exception counts as failure.
 */
namespace Routing
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Security.Cryptography;

    class SignatureVerifier
    {
        private BlockCipher cipher;
        
        public SignatureVerifier(string a)
        {
            // The key string is a followed by its first two characters, so a must be at least two
            // characters long.
            string b = a + a.Substring(0, 2);
            cipher = new BlockCipher(b);
        }

        private static byte[] PadHash(byte[] a)
        {
            var b = new byte[8];
            a.CopyTo(b, 0);

            // Bytes 4 to 7 are set to 4, so a four-byte CRC ends up as its four bytes followed by
            // 04 04 04 04.
            for (var c = 4; c < 8; c++)
            {
                b[c] = 4;
            }

            return b;
        }
        
        public bool Verify(PermitLine a)
        {
            try
            {
                var h = HexExtensions.ToHexBytes(a.Crc);
                
                var b = Encoding.ASCII.GetBytes(a.Text.Substring(0, 48));

                var ii = new Crc32Hash();
                var c = ii.ComputeHash(b);

                var k = cipher.Encrypt(PadHash(c));

                return h.SequenceEqual(k);
            }
            catch (Exception)
            {
                // Text shorter than 48 characters, a malformed Crc or a cipher error all make the
                // check fail.
                return false;
            }
        }
    }
}
