using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// Reads a byte array bit by bit, most significant bit first. The decoders (ValueNode,
    /// HuffmanTree, HuffmanCode, SequenceDecoder, DirectoryWriter) take exactly the bits of each
    /// datum from it.
    /// </summary>
    internal class BitReader
    {
        private readonly byte[] data;
        private long position;

        public BitReader(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// True while at least one unread bit is left.
        /// </summary>
        public bool HasMoreBits
        {
            get { return position < (long)data.Length * 8; }
        }

        /// <summary>
        /// Reading past the last bit throws EndOfStreamException.
        /// </summary>
        public bool ReadBit()
        {
            if (!HasMoreBits)
            {
                throw new System.IO.EndOfStreamException();
            }
            var bit = (data[position >> 3] >> (7 - (int)(position & 7))) & 1;
            position++;
            return bit == 1;
        }

        /// <summary>
        /// Reads count bits as an unsigned number, first bit highest.
        /// </summary>
        public int ReadBits(int count)
        {
            var value = 0;
            for (var i = 0; i < count; i++)
            {
                value = (value << 1) | (ReadBit() ? 1 : 0);
            }
            return value;
        }

        public int ReadIntBits(int count)
        {
            return ReadBits(count);
        }

        /// <summary>
        /// Reads a sign bit (set for negative) followed by count bits of magnitude.
        /// </summary>
        public int ReadSignedInt(int count)
        {
            var negative = ReadBit();
            var magnitude = ReadBits(count);
            return negative ? -magnitude : magnitude;
        }

        /// <summary>
        /// Reads whole bytes (8 bits each) up to a zero byte; the zero byte is consumed and not
        /// returned.
        /// </summary>
        public byte[] ReadNullTerminated()
        {
            var bytes = new List<byte>();
            byte b;
            while ((b = (byte)ReadBits(8)) != 0)
            {
                bytes.Add(b);
            }
            return bytes.ToArray();
        }
    }
}
