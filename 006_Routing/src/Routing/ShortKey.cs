using System;
using System.Linq;

namespace Routing {
    internal class ShortKey {
        private byte[] key;

        public ShortKey(ulong value) {
            // Keeps the first five bytes of the machine-order encoding, so on little-endian
            // hardware only the low 40 bits survive.
            Key = BitConverter.GetBytes(value).Take(5).ToArray();
        }

        public ShortKey(string hex) {
            // Hex longer than five bytes is cut to five; shorter hex yields a shorter key.
            Key = ByteExtensions.FromHexString(hex).Take(5).ToArray();
        }

        public byte[] Key {
            get {
                return this.key;
            }

            private set {
                this.key = value;
            }
        }

        public ulong Value {
            get {
                var bytes = new byte[8];
                // Zero-pads the key to eight bytes so ToUInt64 can read it.
                Array.Copy(Key, bytes, Math.Min(Key.Length, bytes.Length));
                return BitConverter.ToUInt64(bytes, 0);
            }
        }

        public string HexString {
            get {
                return ByteExtensions.ToHexString(Key);
            }
        }
    }
}
