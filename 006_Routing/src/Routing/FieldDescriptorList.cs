namespace Routing {
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    
    
    /// <summary>
    /// Parses a directory of fixed-width entries: tag, length and position, with widths taken from
    /// the leader's entry map.
    /// </summary>
    internal class FieldDescriptorList : List<Record2> {
        
        private uint bytesRead;
        
        public FieldDescriptorList(int a, int b, int c, byte[] d) {
            // BytesRead counts the whole buffer including the trailing field terminator.
            this.BytesRead = ((uint)(d.Length));
            int i = 0;
            // Stops before the final byte, which is the terminator. With widths 4, 3, 4 each entry
            // takes 11 bytes, so a 23-byte buffer yields two entries.
            for (; (i < (d.Length - 1)); ) {
                string text0 = Encoding.UTF8.GetString(d, i, a);
                i = (i + a);
                Record2 entry = new Record2();
                entry.Label = text0;
                string text1 = Encoding.UTF8.GetString(d, i, b);
                i = (i + b);
                // Length and position are ASCII digits; non-numeric text throws FormatException,
                // and a truncated last entry makes GetString throw.
                entry.Size = int.Parse(text1, CultureInfo.InvariantCulture);
                string text2 = Encoding.UTF8.GetString(d, i, c);
                i = (i + c);
                entry.Offset = int.Parse(text2, CultureInfo.InvariantCulture);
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
            foreach (Record2 d in this) {
                StringBuilder stringBuilder_0 = stringBuilder.Append(d);
            }
            return stringBuilder.ToString();
        }
        
        /// <summary>
        /// Multi-line listing of every entry's tag, size and offset, each under a localized label.
        /// </summary>
        public string ToReport() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(ResourceStrings.GetString(101579));
            foreach (Record2 d in this) {
                stringBuilder.AppendLine((ResourceStrings.GetString(101612) + d.Label));
                StringBuilder stringBuilder_0 = stringBuilder.AppendLine((ResourceStrings.GetString(101631) + d.Size));
                StringBuilder stringBuilder_1 = stringBuilder.AppendLine((ResourceStrings.GetString(101676) + d.Offset));
            }
            return stringBuilder.ToString();
        }
    }
}
