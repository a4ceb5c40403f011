/*
 * FileCollection wraps a list of files and an overlay flag so they can be counted and enumerated.
 * ValidationResult3 starts with no errors and the overlay flag false.
 */
using System.Collections.Generic;
using System.IO;

namespace Routing {
    internal class FileCollection : IEnumerable<FileInfo> {
        public IList<FileInfo> Files { get; set; }

        /// <summary>
        /// Delegates to Files, which has no default, so Count and enumeration throw until Files is
        /// assigned.
        /// </summary>
        public int Count { get { return Files.Count; } }

        public bool IncludesOverlays { get; set; }

        #region IEnumerable methods
        public IEnumerator<FileInfo> GetEnumerator() {
            return Files.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return Files.GetEnumerator();
        }
        #endregion
    }

    public class ValidationResult3 {
        public List<string> Errors { get; set; }
        public bool IncludesOverlays { get; set; }

        public ValidationResult3() {
            Errors = new List<string>();
            IncludesOverlays = false;
        }
    }
}
