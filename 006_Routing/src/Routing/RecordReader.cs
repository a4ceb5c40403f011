/*
 * Reads a stream of records, each made of a 24-byte leader, a directory ended by byte 30, and a
 * field area. The constructor reads the first record as the data descriptive record, which must
 * have format 'L'; its field definitions are later matched by tag name to decode the fields of
 * every data record. ReadNextRecord hands back a pushed-back record if one is waiting, otherwise
 * it reads leader, directory and fields in that order, summing their byte counts. It returns null
 * at end of data, and any failure while reading is wrapped in RecordException.
 */
namespace Routing {
    using System;
    using System.Collections.Generic;
    using System.IO;
    
    
    internal class RecordReader : IDisposable {
        
        /// <summary>
        /// Byte 30 ends a field and also ends the directory.
        /// </summary>
        private const byte FieldTerminator = 30;
        
        private const int LeaderLength = 24;
        
        private const byte UnitTerminator = 31;
        
        /// <summary>
        /// Invoked with each record decoded from the stream, but not with a record returned from
        /// the push-back slot.
        /// </summary>
        protected Action<Package> RecordRead;
        
        private readonly BinaryReader reader;
        
        private List<CheckResult> checkResults;
        
        /// <summary>
        /// Single-slot push-back: a second PushRecord before the next read replaces the first
        /// record.
        /// </summary>
        private Package pushedRecord;
        
        private DataFile dataDescriptiveRecord;

        /// <summary>
        /// Tags of descriptive fields in which at least one entry has HasPercentSign, filled while
        /// the descriptive record is read.
        /// </summary>
        private readonly List<string> percentSignTags = new List<string>();
        
        public RecordReader(Stream stream) {
            try {
                this.reader = new BinaryReader(stream);
                // The descriptive record is read at once, so the stream must start at a record
                // boundary; a stream shorter than one leader makes Header null, and the
                // FormatVersion check then throws inside this try.
                this.DataDescriptiveRecord = this.ReadDataDescriptiveRecord();
            }
            catch (Exception x) {
                throw new RecordException(ResourceStrings.GetString(100762), x);
            }
        }
        
        public void PushRecord(Package record) {
            this.pushedRecord = record;
        }
        
        public DataFile DataDescriptiveRecord {
            get {
                return this.dataDescriptiveRecord;
            }
            private set {
                this.dataDescriptiveRecord = value;
            }
        }
        
        public List<string> PercentSignTags {
            get {
                return this.percentSignTags;
            }
        }
        
        /// <summary>
        /// Created lazily on first access and never reset, so check results accumulate across all
        /// records read.
        /// </summary>
        public List<CheckResult> CheckResults {
            get {
                List<CheckResult> results = this.checkResults;
                if ((results == null)) {
                    this.checkResults = new List<CheckResult>();
                    results = this.checkResults;
                }
                return results;
            }
        }
        
        public void Dispose() {
            this.Dispose2(true);
            GC.SuppressFinalize(this);
        }
        
        public Package ReadNextRecord() {
            // A pushed record is returned without touching the stream, so BytesRead totals and
            // RecordRead are not repeated for it.
            if ((this.pushedRecord != null)) {
                Package pushed = this.pushedRecord;
                this.pushedRecord = null;
                return pushed;
            }
            try {
                Package data = new Package();
                data.Header = this.ReadLeader();
                data.BytesRead = (data.BytesRead + LeaderLength);
                // A null leader means fewer than 24 bytes remained, which marks the end of data
                // rather than an error.
                if ((data.Header == null)) {
                    return null;
                }
                data.Fields = this.ReadDirectory(data.Header);
                data.BytesRead = (data.BytesRead + data.Fields.BytesRead);
				uint recordId;
                // recordId stays 0 unless some field's definition has hasHeader set.
                data.Entries = this.ReadDataFields(data.Header, data.Fields, out recordId);
				data.CellLoaderID = recordId;
                data.BytesRead = (data.BytesRead + data.Entries.BytesRead);
                if ((this.RecordRead != null)) {
                    this.RecordRead(data);
                }
                return data;
            }
            catch (Exception x) {
                // This also catches EndOfStreamException from ReadByte when the stream ends
                // partway through a record.
                throw new RecordException(ResourceStrings.GetString(100762), x);
            }
        }
        
        protected virtual void Dispose2(bool disposing) {
            if (disposing) {
                if ((this.reader != null)) {
                    this.reader.Dispose();
                }
            }
        }
        
        /// <summary>
        /// The terminator byte is kept as the last element, which is why FieldDescriptorList stops
        /// one byte before the end; a stream that ends first throws EndOfStreamException.
        /// </summary>
        private byte[] ReadUntilFieldTerminator() {
            List<byte> result = new List<byte>();
            byte x;
            do {
                x = this.reader.ReadByte();
                result.Add(x);
            }
            while ((x != FieldTerminator));
            return result.ToArray();
        }
        
        private DataFile ReadDataDescriptiveRecord() {
            DataFile result = new DataFile();
            result.Header = this.ReadLeader();
            result.BytesRead = (result.BytesRead + LeaderLength);
            if ((result.Header.FormatVersion != 'L')) {
                throw new Exception(ResourceStrings.GetString(100815));
            }
            result.Fields = this.ReadDirectory(result.Header);
            result.BytesRead = (result.BytesRead + result.Fields.BytesRead);
            result.Records = this.ReadDataDescriptiveFields(result.Header, result.Fields);
            result.BytesRead = (result.BytesRead + result.Records.BytesRead);
            return result;
        }
        
        /// <summary>
        /// Each label that parses as an integer selects a path: 0 builds a TreeRecord from two
        /// subfields, 1 sets the vector flag, -1 to -3 take the default path, and 2, 3, -4 and 9
        /// throw; other numbers and non-numeric labels also take the default three-subfield path
        /// with vector false.
        /// </summary>
        private RecordList ReadDataDescriptiveFields(RecordLeader leader, FieldDescriptorList directory) {
            uint bytesRead = 0;
            RecordList result = new RecordList();
            foreach (Record2 t in directory) {
                bool x = false;
                bool vector = false;
                int y;
                if (int.TryParse(t.Label, out y)) {
                    switch (y) {
                        case -3:
                        case -2:
                        case -1:
                            break;
                        case 0:
                            x = true;
                            break;
                        case 1:
                            vector = true;
                            break;
                        case 2:
                            throw new NotImplementedException(ResourceStrings.GetString(100898));
                        case 3:
                            throw new NotImplementedException(ResourceStrings.GetString(100965));
                        case -4:
                            throw new NotImplementedException((ResourceStrings.GetString(101080) + t.Label));
                        case 9:
                            throw new NotImplementedException(ResourceStrings.GetString(101216));
                    }
                }
                if (x) {
                    // The control bytes, whose count the leader gives, come before the subfields
                    // and are passed on raw.
                    byte[] rawInformation = this.reader.ReadBytes(leader.FieldControlWidth);
                    bytesRead += (uint)leader.FieldControlWidth;
					uint innerBytesRead;
                    string name = this.ReadSubfield(out innerBytesRead);
                    bytesRead += innerBytesRead;
                    string description = this.ReadSubfield(out innerBytesRead);
                    bytesRead += innerBytesRead;
                    // This path reads only two subfields, so the third subfield the other path
                    // expects is not consumed here.
                    TreeRecord additionalDataArea = new TreeRecord(t.Label, rawInformation, name, description, leader.EntryMap.SizeOfFieldTag);
                    result.Add(additionalDataArea);
                } else {
                    byte[] rawInformation = this.reader.ReadBytes(leader.FieldControlWidth);
                    bytesRead += (uint)leader.FieldControlWidth;
                    uint innerBytesRead;
                    string name = this.ReadSubfield(out innerBytesRead);
                    bytesRead += innerBytesRead;
                    string description = this.ReadSubfield(out innerBytesRead);
                    bytesRead += innerBytesRead;
                    string properties = this.ReadSubfield(out innerBytesRead);
                    bytesRead += innerBytesRead;
                    FieldDefinition dataDescriptiveInformation = new FieldDefinition(t.Label, rawInformation, name, description, properties, vector);
                    // The break stops after the first matching entry, so each field adds its tag
                    // at most once.
                    foreach (FieldDefinition2 variable in dataDescriptiveInformation.entries) {
                        if (variable.HasPercentSign) {
                            this.PercentSignTags.Add(t.Label);
                            break;
                        }
                    }
                    result.Add(dataDescriptiveInformation);
                }
            }
            result.BytesRead = bytesRead;
            return result;
        }
        
        /// <summary>
        /// Reads exactly Size bytes per directory entry in directory order; for example entries of
        /// size 12 and 40 consume 52 bytes and BytesRead becomes 52.
        /// </summary>
        private EntryList2 ReadDataFields(RecordLeader leader, FieldDescriptorList directory, out uint recordId) {
            uint bytesRead = 0;
            EntryList2 result = new EntryList2();
            recordId = 0;
            foreach (Record2 t in directory) {
                if ((this.DataDescriptiveRecord == null)) {
                    throw new NotImplementedException(ResourceStrings.GetString(101291));
                }
                Record matchingDdr = null;
                // There is no break, so when several definitions share a name the last one wins.
                foreach (Record s in this.DataDescriptiveRecord.Records) {
                    if ((s.Name == t.Label)) {
                        matchingDdr = s;
                    }
                }
                if ((matchingDdr == null)) {
                    throw new Exception(ResourceStrings.GetString(101425));
                }
                // BinaryReader.ReadBytes returns fewer bytes than Size at end of stream instead of
                // throwing.
                ValueRecord dataRecord = new ValueRecord(t.Label, ((FieldDefinition)(matchingDdr)), this.reader.ReadBytes(t.Size));
                this.CheckResults.AddRange(dataRecord.CheckResults);
                bytesRead += (uint)t.Size;
                // A later field whose definition also has hasHeader overwrites the id taken from
                // an earlier one.
                if (((FieldDefinition)(matchingDdr)).hasHeader) {
                    if ((dataRecord.Value == null)) {
                        throw new Exception(ResourceStrings.GetString(101500));
                    }
                    recordId = ((uint)(dataRecord.Value));
                }
                result.Add(dataRecord);
            }
            result.BytesRead = bytesRead;
            return result;
        }
        
        private FieldDescriptorList ReadDirectory(RecordLeader leader) {
            // Tag, length and position widths come from the leader's entry map, so the directory
            // layout can differ between records.
            return new FieldDescriptorList(leader.EntryMap.SizeOfFieldTag, leader.EntryMap.SizeOfFieldLength, leader.EntryMap.SizeOfFieldPosition, this.ReadUntilFieldTerminator());
        }
        
        private RecordLeader ReadLeader() {
            byte[] leaderBytes = new byte[LeaderLength];
            // Read may return fewer bytes than asked even before the end of stream, so reading
            // repeats until the leader is full or the stream ends; a short leader is end of data.
            int total = 0;
            int n;
            // The loop stops when Read returns 0, meaning the stream has ended.
            while (((total < LeaderLength) && ((n = this.reader.Read(leaderBytes, total, (LeaderLength - total))) > 0))) {
                total = (total + n);
            }
            if ((total < LeaderLength)) {
                return null;
            }
            return new RecordLeader(leaderBytes);
        }
        
        /// <summary>
        /// Each byte is cast straight to a char, with no multi-byte decoding; for the bytes 'A',
        /// 'B', 31 the result is "AB" and bytesRead is 3, since the terminator is counted but not
        /// appended.
        /// </summary>
        private string ReadSubfield(out uint bytesRead) {
            bytesRead = 0;
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            byte x = this.reader.ReadByte();
            bytesRead = (bytesRead + 1);
            // Either terminator ends the subfield, so a subfield closed by 30 still ends the read
            // cleanly.
            for (; ((x != UnitTerminator) 
                        && (x != FieldTerminator)); ) {
                result.Append(((char)(x)));
                x = this.reader.ReadByte();
                bytesRead = (bytesRead + 1);
            }
            return result.ToString();
        }
    }
}
