/*
 * Common base for a parsed record: the leader, the directory, and a byte count that the reader
 * sums as it consumes each part. Text output joins the leader and the directory in either compact
 * or verbose form.
 */
namespace Routing {
    using System.Linq;
    using System.Text;

    
    internal abstract class RecordBlock {
        
        public FieldDescriptorList Fields;
        
        public RecordLeader Header;
        
        private uint bytesRead;
        
        /// <summary>
        /// Holds leader, directory and field bytes together; the reader sets it, and nothing here
        /// computes it.
        /// </summary>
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
            // Appending a null object adds nothing, so a block without a header still prints its
            // directory.
            stringBuilder.Append(this.Header);
            stringBuilder.Append(this.Fields);
            return stringBuilder.ToString();
        }
        
        /// <summary>
        /// detailed selects the verbose form from the leader and the directory report; otherwise the
        /// compact ToString output is used.
        /// </summary>
        public virtual string ToDisplayString(bool detailed) {
            if (detailed) {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(this.Header.DescribeVerbose());
                stringBuilder.Append(this.Fields.ToReport());
                return stringBuilder.ToString();
            }
            return this.ToString();
        }
    }
}
