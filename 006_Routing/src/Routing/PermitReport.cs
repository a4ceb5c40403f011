/*
 * Parses permit text into a UTC modification date, a version number and two blocks of raw lines
 * split at resource-defined marker lines, and can write that text back out. The factory methods
 * read lines from a file, a stream or a string and pass them to the private constructor, which
 * sets Valid only when the lines are non-empty and the date and version both parse. Block lines
 * are wrapped as PermitLine objects on first access and cached. LoadFirstBlock and LoadSecondBlock
 * replace a block, sorted by cell name, and clear its cache. BuildText writes the header, markers
 * and blocks, or returns null when the report is invalid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Routing
{
    internal class PermitReport
    {
        private readonly DateTime permitModifiedDate;

        private readonly int version;

        private IEnumerable<PermitLine> firstBlockLines;

        private IEnumerable<PermitLine> secondBlockLines;

        private bool valid;

        private List<string> firstBlock = new List<string>();

        private List<string> secondBlock = new List<string>();

        /// <summary>
        /// The date must be on the first line and the version on the second. Each early return
        /// leaves Valid false and both blocks empty, though a parsed date is kept even when the
        /// version fails.
        /// </summary>
        private PermitReport(ICollection<string> a)
        {
            if (!a.Any())
            {
                return;
            }

            var b = ParseDate(a.ElementAtOrDefault(0));

            if (!b.HasValue)
            {
                return;
            }

            var c = b.Value;

            this.permitModifiedDate = c.UtcDateTime;

            var d = ParseVersion(a.ElementAtOrDefault(1));

            if (!d.HasValue)
            {
                return;
            }

            this.version = d.Value;

            // The first block is every line after the first marker, up to but not including the
            // second marker. If the first marker is absent, SkipWhile consumes everything and the
            // block is empty.
            this.firstBlock =
                a.SkipWhile(e => e != ResourceStrings.GetString(372381)).Skip(1).TakeWhile(f => f != ResourceStrings.GetString(372390)).ToList();

            // The second block is every line after the second marker, so the two blocks never
            // share a line.
            this.secondBlock = a.SkipWhile(g => g != ResourceStrings.GetString(372390)).Skip(1).ToList();

            this.Valid = true;
        }

        public DateTime PermitModifiedDate => this.permitModifiedDate;

        public int Version => this.version;

        /// <summary>
        /// The wrapped lines are cached after the first read. The load methods reset the cache to
        /// null, so the next read wraps the new lines.
        /// </summary>
        public IEnumerable<PermitLine> FirstBlockLines =>
            this.firstBlockLines ?? (this.firstBlockLines =
                                         ToPermitLines(this.firstBlock));

        public IEnumerable<PermitLine> SecondBlockLines =>
            this.secondBlockLines ?? (this.secondBlockLines =
                                          ToPermitLines(this.secondBlock));

        public bool Valid
        {
            get => this.valid;
            private set => this.valid = value;
        }

        public static PermitReport FromFile(string a)
        {
            return new PermitReport(File.ReadAllLines(a));
        }

        public static PermitReport FromStream(Stream a)
        {
            return new PermitReport(ReadLines(a).ToList());
        }

        public static PermitReport FromText(string a)
        {
            // Splitting on each newline character with empty entries removed means a CR/LF pair
            // yields no blank lines. Blank lines inside the blocks are dropped as well.
            return
                new
                    PermitReport(a.Split(Environment.NewLine.ToCharArray(),
                                         StringSplitOptions.RemoveEmptyEntries));
        }

        public void LoadFirstBlock(ICollection<PermitLine> a)
        {
            // Only each line's OriginalPermitLine text is kept, ordered by CellName, so BuildText
            // writes the block in cell order.
            this.firstBlock = a.OrderBy(b => b.CellName).Select(c => c.OriginalPermitLine).ToList();

            this.firstBlockLines = null;
        }

        public void LoadSecondBlock(ICollection<PermitLine> a)
        {
            this.secondBlock =
                a.OrderBy(b => b.CellName)
                 .Select(c => c.OriginalPermitLine)
                 .ToList();

            this.secondBlockLines = null;
        }

        public string BuildText()
        {
            if (this.Valid)
            {
                var d = new StringBuilder(ResourceStrings.GetString(372314));
                d.AppendLine(this.PermitModifiedDate.ToString(ResourceStrings.GetString(372327),
                                                              CultureInfo.InvariantCulture));
                d.AppendLine(string.Format(ResourceStrings.GetString(372356), this.Version));

                d.Append(ResourceStrings.GetString(372381));
                d.AppendLine();

                if (this.firstBlock.Any())
                {
                    d.AppendLine(string.Join(Environment.NewLine, this.firstBlock));
                }

                // The second marker gets no trailing newline, so with an empty second block the
                // text ends on that marker.
                d.Append(ResourceStrings.GetString(372390));

                if (this.secondBlock.Any())
                {
                    d.AppendLine();
                    d.Append(string.Join(Environment.NewLine, this.secondBlock));
                }

                return d.ToString();
            }

            return null;
        }

        private static IEnumerable<string> ReadLines(Stream a)
        {
            // Disposing the reader also closes the passed stream. FromStream's ToList runs the
            // enumeration fully, so this happens at once.
            using (var b = new StreamReader(a))
            {
                var c = default(string);

                while ((c = b.ReadLine()) != null)
                {
                    yield return c;
                }
            }
        }

        private static IEnumerable<PermitLine> ToPermitLines(
            ICollection<string> a)
        {
            foreach (var b in a)
            {
                yield return new PermitLine(b);
            }
        }

        private DateTimeOffset? ParseDate(string a)
        {
            // AssumeUniversal treats a date without an offset as UTC, so the constructor's
            // UtcDateTime keeps the same clock time.
            if (DateTimeOffset.TryParseExact(a, ResourceStrings.GetString(372399),
                                             CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal,
                                             out var b))
            {
                return b;
            }

            return null;
        }

        private int? ParseVersion(string a)
        {
            // The number comes from the pattern's first capture group. No match, or a capture that
            // is not an int, returns null.
            var b = Regex.Match(a, ResourceStrings.GetString(372440));

            var c = default(int?);

            if (b.Success)
            {
                if (int.TryParse(b.Groups[1].Value, out var d))
                {
                    c = d;
                }
            }

            return c;
        }

        public override string ToString()
        {
            // Like BuildText, this returns null for an invalid report.
            return this.BuildText();
        }
    }
}
