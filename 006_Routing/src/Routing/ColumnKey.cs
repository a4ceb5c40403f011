/*
 * Identifies a record by a record type and a numeric id, built either from a five-byte packed form
 * or from the two values directly. Equality, the == and != operators and the hash code all compare
 * just those two fields, so keys work in dictionaries and sets. Text output shows the record type
 * through StatusCodes2.GetLabel.
 */
using System;

namespace Routing
{
    class ColumnKey : IEquatable<ColumnKey>
    {
        private uint id;
        private uint recordType;
        /// <summary>
        /// Byte 0 is the record type and bytes 1 to 4 form the id in little-endian order, so {7,
        /// 0x01, 0x02, 0x00, 0x00} gives id 0x0201, that is 513.
        /// </summary>
        public ColumnKey(byte[] data)
        {
            if (data.Length != 5)
            {
                throw new ArgumentException("CDFT byte data must have length of 5");
            }
            RecordType = data[0];
            id = ((uint)data[4] << 24) + ((uint)data[3] << 16) + ((uint)data[2] << 8) + data[1];
        }
        public ColumnKey(uint recordType, uint id)
        {
            RecordType = recordType;
            Id = id;
        }
        public uint RecordType
        {
            get
            {
                return recordType;
            }
            private set
            {
                recordType = value;
            }
        }
        public string GetRecordTypeName()
        {
            return StatusCodes2.GetLabel(RecordType);
        }
        public uint Id
        {
            get
            {
                return id;
            }
            private set
            {
                id = value;
            }
        }
        public bool Equals(ColumnKey other)
        {
            if (other == null)
            {
                return false;
            }
            if (RecordType == other.RecordType)
            {
                return Id == other.Id;
            }
            return false;
        }
        public static bool operator ==(ColumnKey a, ColumnKey b)
        {
            // The reference check handles two nulls and the same instance at once, and the object
            // casts keep these comparisons from calling this operator again.
            if ((object)a == (object)b)
            {
                return true;
            }
            if ((object)a == null || (object)b == null)
            {
                return false;
            }
            return a.Equals(b);
        }
        public static bool operator !=(ColumnKey a, ColumnKey b)
        {
            return !(a == b);
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return Equals(obj as ColumnKey);
        }
        public override int GetHashCode()
        {
            // XOR of the two field hashes, which agrees with Equals because it compares the same
            // two fields.
            return RecordType.GetHashCode() ^ Id.GetHashCode();
        }
        public override string ToString()
        {
            return StatusCodes2.GetLabel(RecordType) + " - " + Id;
        }
    }
}
