/*
 * Describes an exchange set folder by parsing a fixed-width header line. The constructor locates
 * the folder holding a marker file, decides from another file in its parent whether the set is
 * AIO, reads the first line of the matching header file, and then fills every property by cutting
 * that line at fixed column positions. Every parse method reads the shared header field, so the
 * constructor's call order is required: root path first, then the AIO flag, then the header, then
 * IsBase before the media fields that depend on it. Errors in locating or reading end the
 * constructor with an exception, so a created instance has a non-empty header.
 */
namespace Routing
{
    using Zalvedor.Ucsx.ExchangeSet;
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    internal class ExchangeSetInfo
    {
        #region Fields
        private System.Guid provider;
        private System.DateTime date;
        private YearWeek weekNumber;
        private string encRootPath;
        private bool isBase;
        private string baseOrUpdate;
        private string formatVersion;
        private string exchangeSetNumber;
        private int mediaNumber;
        private int mediaCount;
        /// <summary>
        /// First line of the header file; it is set once in the constructor, and the column offsets
        /// used below index into it.
        /// </summary>
        private readonly string header;
        private bool isAio;
        #endregion

        #region Constructors

        /// <documentation export="true">
        /// <importancelevel>0</importancelevel>
        /// <summary>
        /// Initializes a new instance of the celement class.
        /// </summary>
        /// </documentation>
        public ExchangeSetInfo(string path)
        {
            // EncRootPath must be set first, because DetectAio and ReadHeader both look in its
            // parent directory.
            this.EncRootPath = FindEncRootPath(path);
            this.IsAIO = DetectAio();
            // ReadHeader must run after DetectAio, because IsAIO decides which file the header
            // comes from.
            header = ReadHeader();
            this.Date = ParseDate();
            this.WeekNumber = ParseWeekNumber();
            this.Provider = ParseProvider();
            this.IsBase = ParseIsBase();
            this.FormatVersion = ParseFormatVersion();
            this.ExchangeSetNumber = ParseExchangeSetNumber();
            // MediaNumber and MediaCount must run after IsBase, because each returns 0 for a
            // non-base set.
            this.MediaNumber = ParseMediaNumber();
            this.MediaCount = ParseMediaCount();
            // Uses the same two resource strings that ParseIsBase compares against, so this text
            // matches the kind column of the header.
            this.BaseOrUpdate = this.IsBase ? ResourceStrings.GetString(376754) : ResourceStrings.GetString(376763);
        }

        #endregion

        #region Public properties

        /// <documentation export="true">
        /// <importancelevel>0</importancelevel>
        /// <summary>
        /// Gets or sets the value for the provider.
        /// </summary>
        /// </documentation>
        public System.Guid Provider
        {
            get
            {
                return provider;
            }
            private set
            {
                provider = value;
            }
        }

        /// <documentation export="true">
        /// <importancelevel>0</importancelevel>
        /// <summary>
        /// Gets or sets the value for the date.
        /// </summary>
        /// </documentation>
        public System.DateTime Date
        {
            get
            {
                return date;
            }
            private set
            {
                date = value;
            }
        }

        /// <documentation export="true">
        /// <importancelevel>0</importancelevel>
        /// <summary>
        /// Gets or sets the value for the number.
        /// </summary>
        /// </documentation>
        public YearWeek WeekNumber
        {
            get
            {
                return weekNumber;
            }
            set
            {
                weekNumber = value;
            }
        }

        /// <documentation export="true">
        /// <importancelevel>0</importancelevel>
        /// <summary>
        /// Gets or sets the value for the root path of the ENC.
        /// </summary>
        /// </documentation>
        public string EncRootPath
        {
            get
            {
                return encRootPath;
            }
            private set
            {
                encRootPath = value;
            }
        }

        /// <documentation export="true">
        /// <importancelevel>0</importancelevel>
        /// <summary>
        /// Gets or sets the value for the is base.
        /// </summary>
        /// </documentation>
        public bool IsBase
        {
            get
            {
                return isBase;
            }
            private set
            {
                isBase = value;
            }
        }

        /// <documentation export="true">
        /// <importancelevel>0</importancelevel>
        /// <summary>
        /// Gets or sets the text telling base or update.
        /// </summary>
        /// </documentation>
        public string BaseOrUpdate
        {
            get
            {
                return baseOrUpdate;
            }
            private set
            {
                baseOrUpdate = value;
            }
        }

        /// <documentation export="true">
        /// <importancelevel>0</importancelevel>
        /// <summary>
        /// Gets or sets the value for the format version.
        /// </summary>
        /// </documentation>
        public string FormatVersion
        {
            get
            {
                return formatVersion;
            }
            set
            {
                formatVersion = value;
            }
        }

        /// <documentation export="true">
        /// <importancelevel>0</importancelevel>
        /// <summary>
        /// Gets or sets the exchange set number.
        /// </summary>
        /// </documentation>
        public string ExchangeSetNumber
        {
            get
            {
                return exchangeSetNumber;
            }
            set
            {
                exchangeSetNumber = value;
            }
        }

        /// <documentation export="true">
        /// <importancelevel>0</importancelevel>
        /// <summary>
        /// Gets or sets the value for the MediaNumber within a multivolume set.
        /// </summary>
        /// </documentation>
        public int MediaNumber
        {
            get
            {
                return mediaNumber;
            }
            set
            {
                mediaNumber = value;
            }
        }

        /// <documentation export="true">
        /// <importancelevel>0</importancelevel>
        /// <summary>
        /// Gets or sets the value for the MediaCount within a multivolume set.
        /// </summary>
        /// </documentation>
        public int MediaCount
        {
            get
            {
                return mediaCount;
            }
            set
            {
                mediaCount = value;
            }
        }
        /// <summary>
        /// Is true if the enc ir an aio enc.
        /// </summary>
        public bool IsAIO
        {
            get
            {
                return isAio;
            }
            private set
            {
                isAio = value;
            }
        }

        #endregion
        #region Private methods
        /// <summary>
        /// Looks for the marker file in the given folder first, and then in its immediate
        /// subfolders only, one level deep. The first subfolder that contains it is returned. If
        /// none matches, it throws FileNotFoundException with the path in the message.
        /// </summary>
        private string FindEncRootPath(string path)
        {
            var directory = new DirectoryInfo(path);
            var files = directory.GetFiles();
            if (files.Any(d => d.Name == ResourceStrings.GetString(153315)))
                return path;
            foreach (DirectoryInfo sub in directory.GetDirectories())
            {
                if (sub.GetFiles().Any(f => f.Name == ResourceStrings.GetString(153315)))
                    return sub.FullName;
            }
            throw new FileNotFoundException(string.Format(ResourceStrings.GetString(376323), path));
        }

        private bool DetectAio()
        {
            // An AIO set is recognised only by the presence of a particular file next to the root
            // folder, in its parent directory.
            return File.Exists(Path.Combine(new DirectoryInfo(this.EncRootPath).Parent.FullName, ResourceStrings.GetString(376394)));
        }

        /// <summary>
        /// Reads the header from one of two files in the parent of the root folder, chosen by
        /// IsAIO. A missing file, an I/O error or an empty first line all end up wrapped in an
        /// ExchangeSetImportException whose message names EncRootPath.
        /// </summary>
        private string ReadHeader()
        {
            try
            {
                string filePath;
                if (IsAIO)
                {
                    filePath = Path.Combine(new DirectoryInfo(this.EncRootPath).Parent.FullName, ResourceStrings.GetString(376394));
                    if (File.Exists(filePath))
                        return ReadFirstLine(filePath);
                }
                else
                {

                    filePath = Path.Combine(new DirectoryInfo(this.EncRootPath).Parent.FullName, ResourceStrings.GetString(376415));
                    if (File.Exists(filePath))
                        return ReadFirstLine(filePath);
                }
                throw new ExchangeSetImportException(ResourceStrings.GetString(376436));
            }
            catch (Exception ex)
            {
                throw new ExchangeSetImportException(string.Format(ResourceStrings.GetString(376527), this.EncRootPath), ex);
            }
        }

        private string ReadFirstLine(string filePath)
        {
            var file = new FileInfo(filePath);
            using (var reader = new StreamReader(file.OpenRead()))
            {
                var line = reader.ReadLine();
                // An empty or missing first line is rejected here, so every parse method can rely
                // on a non-empty header.
                if (string.IsNullOrEmpty(line))
                    throw new ArgumentNullException(header, ResourceStrings.GetString(376671));
                return line;
            }
        }

        private System.Guid ParseProvider()
        {
            // AIO sets get a fixed provider GUID without reading the header. Other sets map the
            // two-character code in columns 0–1.
            if (IsAIO)
                return ProductGuids.FifthTypeId;
                
            return ProductGuids.ParseShortTypeGuid(this.header.Substring(0, 2));
        }

        private YearWeek ParseWeekNumber()
        {
                // Columns 2–11 hold the week, padded with spaces, which Trim removes before
                // parsing.
                return YearWeek.Parse(this.header.Substring(2, 10).Trim());
        }

        private System.DateTime ParseDate()
        {
                // Columns 12–19 hold an 8-character date, parsed with a fixed format and the
                // invariant culture, so the machine's locale does not affect it.
                return DateTime.ParseExact(this.header.Substring(12, 8), ResourceStrings.GetString(372047), CultureInfo.InvariantCulture);
        }

        private bool ParseIsBase()
        {
            // Columns 20–29, trimmed, must equal one of the two kind strings; any other value
            // throws ArgumentOutOfRangeException.
            string kind = this.header.Substring(20, 10).Trim();
            if (kind == ResourceStrings.GetString(376754))
                return true;
            if (kind == ResourceStrings.GetString(376763))
                return false;
            throw new ArgumentOutOfRangeException(ResourceStrings.GetString(376776));
        }

        private string ParseFormatVersion()
        {
            // Columns 30–34 must match one of two known 5-character codes, each mapped to its own
            // resource string; anything else throws.
            string version = this.header.Substring(30, 5);
            if (version == ResourceStrings.GetString(376863))
                return ResourceStrings.GetString(78664);
            else
            {
                if (version == ResourceStrings.GetString(376874))
                    return ResourceStrings.GetString(106010);
            }
            throw new ArgumentOutOfRangeException(ResourceStrings.GetString(376885));
        }

        private string ParseExchangeSetNumber()
        {
            // This optional field is read only from longer headers. The number in columns 35–40 is
            // returned only when the whole header matches the resource pattern; otherwise the
            // result is null.
            if (this.header.Length > 39)
            {
                var number = this.header.Substring(35, 6);
                if (Regex.Match(this.header, ResourceStrings.GetString(376956)).Success)
                    return number;
            }
            return null;
        }

        private int ParseMediaNumber()
        {
            // Update sets and short headers yield 0. For a base header of length 41, columns 36–37
            // are converted, and a non-numeric value there makes Convert throw FormatException.
            if (!this.IsBase)
                return 0;
            if (this.header.Length < 38)
                return 0;
            return Convert.ToInt32(this.header.Substring(36, 2));
        }

        private int ParseMediaCount()
        {
            // Needs a base set and at least 41 characters. For example, a base header of length 39
            // gets a MediaNumber but a MediaCount of 0.
            if (!this.IsBase)
                return 0;
            if (this.header.Length < 41)
                return 0;
            return Convert.ToInt32(this.header.Substring(39, 2));
        }
        #endregion
    }
}
