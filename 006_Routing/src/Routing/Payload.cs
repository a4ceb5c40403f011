namespace Routing
{
    /// <summary>
    /// Binary data section: its header and the packed values.
    /// </summary>
    internal class Payload
    {
        public Header Header;
        public byte[] Bytes;

        public Payload(Header header, byte[] bytes)
        {
            Header = header;
            Bytes = bytes;
        }

        public uint Size => Header.Length;
    }
}
