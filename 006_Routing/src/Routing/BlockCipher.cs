namespace Routing
{
    using System;
    using System.Text;
    using Org.BouncyCastle.Crypto.Engines;
    using Org.BouncyCastle.Crypto.Parameters;

    /// <summary>
    /// Blowfish in ECB mode without padding over whole 8-byte blocks; a text key is taken as its
    /// ASCII bytes.
    /// </summary>
    internal class BlockCipher
    {
        private readonly byte[] key;

        public BlockCipher(string key)
            : this(Encoding.ASCII.GetBytes(key))
        {
        }

        public BlockCipher(byte[] key)
        {
            this.key = key;
        }

        public byte[] Encrypt(byte[] data)
        {
            return Run(true, data);
        }

        public byte[] Decrypt(byte[] data)
        {
            return Run(false, data);
        }

        /// <summary>
        /// A new engine is keyed on every call, so no state carries between calls. Each 8-byte
        /// block is processed on its own. Data whose length is not a multiple of the block size
        /// throws, and empty data gives an empty result.
        /// </summary>
        private byte[] Run(bool encrypt, byte[] data)
        {
            var engine = new BlowfishEngine();
            engine.Init(encrypt, new KeyParameter(key));
            int size = engine.GetBlockSize();
            if (data.Length % size != 0)
            {
                throw new ArgumentException("data");
            }
            var result = new byte[data.Length];
            for (int offset = 0; offset < data.Length; offset += size)
            {
                engine.ProcessBlock(data, offset, result, offset);
            }
            return result;
        }
    }
}
