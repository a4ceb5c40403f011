/*
 * Keeps a DataFile and offers a static helper that reads a byte array through a RecordReader over
 * a MemoryStream and returns the reader's DataDescriptiveRecord.
 */
using System.IO;

namespace Routing
{
    internal class RecordContainer
    {
        private DataFile dataFile;

        public RecordContainer(DataFile dataFile)
        {
            this.dataFile = dataFile;
        }

        /// <summary>
        /// Read ENC byte stream and return DDR
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DataFile ParseRecord(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (RecordReader reader = new RecordReader(ms))
                {
                    // The record is fetched while the reader and stream are still open; both using
                    // blocks dispose them as the method returns.
                    return reader.DataDescriptiveRecord;
                }
            }
        }
    }
}
