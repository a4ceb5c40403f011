/*
 * Holds one progress snapshot of a transfer: the bytes from the latest read, the running total
 * read so far, and the expected total. The values are set only by the constructor and no member
 * changes them afterwards. ToString shows the two totals in kilobytes, using a resource format
 * string and invariant culture.
 */
using System.Globalization;

namespace Routing
{
    internal class TransferProgress
    {
        private long bytesRead;
        private long totalBytesRead;
        private long totalBytes;
        internal TransferProgress(long bytesRead, long totalBytesRead, long totalBytes)
        {
            TotalBytes = totalBytes;
            TotalBytesRead = totalBytesRead;
            BytesRead = bytesRead;
        }

        public long BytesRead
        {
            get
            {
                return bytesRead;
            }

            private set
            {
                bytesRead = value;
            }
        }

        public long TotalBytesRead
        {
            get
            {
                return totalBytesRead;
            }

            private set
            {
                totalBytesRead = value;
            }
        }

        public long TotalBytes
        {
            get
            {
                return totalBytes;
            }

            private set
            {
                totalBytes = value;
            }
        }

        public override string ToString()
        {
            // Dividing by 1024d gives fractional kilobytes, so 1536 bytes shows as 1.5. BytesRead
            // does not appear in the text, and invariant culture keeps the decimal separator the
            // same whatever the thread culture is.
            return string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(79544), (TotalBytesRead / 1024d), (TotalBytes / 1024d));
        }
    }
}
