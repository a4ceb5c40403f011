using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace Routing
{
    /// <summary>
    /// Contains the md5 and length of a versionfile as it is on the server.
    /// </summary>
    internal class FileDigest
    {
        private string headerDownloadMd5;
        private long headerDownloadLength;

        public FileDigest(string md5, long length)
        {
            this.Md5 = md5;
            this.Length = length;
        }

        /// <summary>
        /// Gets or sets the md5.
        /// </summary>
        /// <value>
        /// The md5.
        /// </value>
        public string Md5
        {
            get { return headerDownloadMd5; }
            set { headerDownloadMd5 = value; }
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        public long Length
        {
            get { return headerDownloadLength; }
            set { headerDownloadLength = value; }
        }

        /// <summary>
        /// Writes to a file to store the MD5s in a text file.
        /// </summary>
        /// <param name="file">The file to store the MD5s in.</param>
        internal void Save(string file)
        {
            // The file always has exactly two lines: the md5 first, then the length. Load depends
            // on this layout.
            File.WriteAllLines(file, new string[] { Md5, Length.ToString() }, System.Text.Encoding.ASCII);
        }

        /// <summary>
        /// Reads the md5s from a file.
        /// </summary>
        /// <param name="file">The file to read the md5s from.</param>
        /// <returns></returns>
        internal static FileDigest Load(string file)
        {
            // A missing file gives null instead of throwing, so callers can treat it as having no
            // stored digest.
            if (!File.Exists(file))
            {
                return null;
            }
            else
            {
                var file_data = File.ReadAllLines(file);
                // Any line count other than two, including an empty file, also gives null.
                if (file_data.Length != 2)
                {
                    return null;
                }
                else
                {
                    // Convert.ToInt64 throws FormatException if the second line is not a whole
                    // number. It returns 0 if the line is null.
                    return new FileDigest(file_data[0], Convert.ToInt64(file_data[1]));
                }
            }
        }
    }

    /// <summary>
    /// Used to store information about the progress of versionfile downloads.
    /// </summary>
    internal class TransferProgress2
    {
        private long headerBytesRead;
        private long headerTotalBytesRead;
        private long headerTotalBytes;

        /// <summary>
        /// The argument order is bytesRead, totalBytesRead, totalBytes. The last two are running
        /// and overall totals, not per chunk.
        /// </summary>
        internal TransferProgress2(long bytesRead, long totalBytesRead, long totalBytes)
        {
            this.TotalBytes = totalBytes;
            this.TotalBytesRead = totalBytesRead;
            this.BytesRead = bytesRead;
        }

        /// <summary>
        /// Gets the bytes read.
        /// </summary>
        /// <value>
        /// The bytes read.
        /// </value>
        public long BytesRead
        {
            get { return headerBytesRead; }
            private set { headerBytesRead = value; }
        }
        /// <summary>
        /// Gets the total bytes read.
        /// </summary>
        /// <value>
        /// The total bytes read.
        /// </value>
        public long TotalBytesRead
        {
            get {
                return headerTotalBytesRead;
            }
            private set { headerTotalBytesRead = value; }
        }
        /// <summary>
        /// Gets the total bytes.
        /// </summary>
        /// <value>
        /// The total bytes.
        /// </value>
        public long TotalBytes {
            get
            {
                return headerTotalBytes;
            }
            private set { headerTotalBytes = value; }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Both values are shown in kilobytes, so 1536 bytes prints as 1.5. BytesRead is not
            // part of the text.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Read: {0} from Total: {1} kilobytes", TotalBytesRead / 1024.0, TotalBytes / 1024.0);
        }
    }

    /// <summary>
    /// IComparer whose Compare method compares two variable length IEnumerables of the same type by
    /// comparing each pair of values.
    /// This is especially well suited to comparing version numbers.
    /// </summary>
    /// <typeparam name="T">The type of the enumerable.</typeparam>
    internal class SequenceComparer<T> : IComparer<IEnumerable<T>>
    {
        private IComparer<T> elementComparer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceComparer{T}"/> class.
        /// </summary>
        public SequenceComparer()
        {
            // Comparer<T>.Default needs T to be comparable at compare time.
            this.elementComparer = Comparer<T>.Default;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceComparer{T}"/> class.
        /// </summary>
        /// <param name="elementComparer">The comparer to use for each element in the enumerables.</param>
        public SequenceComparer(IComparer<T> elementComparer)
        {
            this.elementComparer = elementComparer;
        }

        /// <summary>
        /// Compares two <see cref="IEnumerable{T}"/>s.
        /// </summary>
        /// <param name="x">First sequence.</param>
        /// <param name="y">Second sequence.</param>
        /// <returns>
        /// Less than zero: if the first version is less than the second version.
        /// Zero: The versions are equal.
        /// Greater than zero: The first version is greater than the second version.
        /// </returns>
        public int Compare(IEnumerable<T> x, IEnumerable<T> y)
        {
            // Walks both sequences in step and stops at the first element pair that differs. When
            // one sequence is a prefix of the other, the shorter one sorts first, so [1,2] is less
            // than [1,2,0]. Two empty sequences compare equal.
            using (IEnumerator<T> ex = x.GetEnumerator(), ey = y.GetEnumerator())
                for (; ; )
                {
                    bool mx = ex.MoveNext(),
                         my = ey.MoveNext();

                    // Both enumerators ran out together with every pair equal, so the sequences
                    // match.
                    if (!(mx || my))
                        return 0;

                    // Only x ran out, so x is the shorter prefix and sorts first.
                    if (!mx)
                        return -1;

                    if (!my)
                        return 1;

                    // The first unequal pair decides the result. Later elements are never read.
                    int rv = this.elementComparer.Compare(ex.Current, ey.Current);

                    if (rv != 0)
                        return rv;
                }
        }
    }

    /// <summary>
    /// Provides comparer for version strings
    /// Takes into account numeric and alphanumeric values, removes the letter v.
    /// </summary>
    internal class NaturalStringComparer : IComparer<string>
    {
        private bool ignoreVersionPrefix;

        /// <summary>
        /// The comparer used to compare version segments.
        /// </summary>
        private SequenceComparer<object> invariantComparer = new SequenceComparer<object>(Comparer<object>.Create((a, b) =>
            (a is double) == (b is double) ? Comparer<object>.Default.Compare(a, b) : ((a is double) ? -1 : 1)));

        /// <summary>
        /// Initializes a new instance of the <see cref="NaturalStringComparer"/> class and ignores the version prefix (i.e. the character <i>v</i>).
        /// </summary>
        public NaturalStringComparer() : this(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NaturalStringComparer"/> class.
        /// </summary>
        /// <param name="ignoreVersionPrefix">If true the comparer will ignore the version prefix (i.e. the character <i>v</i>).</param>
        public NaturalStringComparer(bool ignoreVersionPrefix)
        {
            this.ignoreVersionPrefix = ignoreVersionPrefix;
        }

        /// <summary>
        /// Compares the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        public int Compare(string x, string y)
        {
            // Replace strips every 'v' anywhere in the string, not only a leading one. So "v1.2"
            // and "1.2" compare equal.
            if (ignoreVersionPrefix)
            {
                if (x != null)
                    x = x.Replace("v", "");

                if (y != null)
                    y = y.Replace("v", "");
            }

            // The pattern splits only where a digit meets a non-digit, so "1.10" becomes "1", ".",
            // "10". Segments that parse as numbers become doubles and compare by value. "1.10"
            // therefore sorts after "1.9", because 10 > 9, where plain string order would put it
            // first. A null input is treated as an empty string.
            var xr = Regex.Split(x ?? "", @"(?<=\D)(?=\d)|(?<=\d)(?=\D)").Select(s => {
                    double d;
                    // The invariant culture keeps parsing the same on every machine. A segment
                    // like "." fails to parse and stays a string.
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        return (object)d;

                    return s;
                });
            var yr = Regex.Split(y ?? "", @"(?<=\D)(?=\d)|(?<=\d)(?=\D)").Select(s => {
                double d;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return (object)d;

                return s;
            });

            // The segments are compared in order, so the first differing segment decides, and a
            // version with extra trailing segments sorts later.
            return this.invariantComparer.Compare(xr, yr);
        }
    }
}
