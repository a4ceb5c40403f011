/*
 * Splits a directory byte block into entries, each made of a fixed-width tag, a decimal length and
 * a decimal position, with the three widths supplied by the caller. The full block size is kept as
 * BytesRead. The list prints itself either compactly, by joining its entries, or as a report with
 * one heading and three labelled lines per entry.
 */
namespace Routing {
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    
    
    internal class FieldDescriptorList : List<Record2> {
        
        private uint bytesRead;
        
        public FieldDescriptorList(int tagSize, int lengthSize, int positionSize, byte[] bytes) {
            this.BytesRead = ((uint)(bytes.Length));
            int i = 0;
            // The loop stops one byte short of the end so that the trailing terminator is never
            // parsed. With widths 3, 4 and 5, a 25-byte block yields entries at 0 and 12; i then
            // reaches 24 and the loop ends.
            for (; (i < (bytes.Length - 1)); ) {
                string label = Encoding.UTF8.GetString(bytes, i, tagSize);
                i = (i + tagSize);
                Record2 entry = new Record2();
                entry.Label = label;
                string sizeText = Encoding.UTF8.GetString(bytes, i, lengthSize);
                i = (i + lengthSize);
                // Length and position text must parse as integers under invariant culture, or
                // int.Parse throws FormatException.
                entry.Size = int.Parse(sizeText, CultureInfo.InvariantCulture);
                string offsetText = Encoding.UTF8.GetString(bytes, i, positionSize);
                i = (i + positionSize);
                entry.Offset = int.Parse(offsetText, CultureInfo.InvariantCulture);
                this.Add(entry);
            }
        }
        
        public uint BytesRead {
            get {
                return this.bytesRead;
            }
            internal set {
                this.bytesRead = value;
            }
        }
        
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (Record2 entry in this) {
                stringBuilder.Append(entry);
            }
            return stringBuilder.ToString();
        }
        
        public string ToReport() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(ResourceStrings.GetString(101579));
            foreach (Record2 entry in this) {
                stringBuilder.AppendLine((ResourceStrings.GetString(101612) + entry.Label));
                stringBuilder.AppendLine((ResourceStrings.GetString(101631) + entry.Size));
                stringBuilder.AppendLine((ResourceStrings.GetString(101676) + entry.Offset));
            }
            return stringBuilder.ToString();
        }
    }
}
