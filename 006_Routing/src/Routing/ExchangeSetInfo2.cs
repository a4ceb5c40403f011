using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Zalvedor.Ucsx.ExchangeSet;

namespace Routing
{
    /// <summary>
    /// class to hold important properties of Exchange Set folder
    /// </summary>
    class ExchangeSetInfo2
    {
        private Guid _provider;
        private DateTime _date;
        private YearWeek _weekNumber;
        private bool _isBase; // true if base else false
        private string _baseOrUpdate; //either Base or Update

        // only the directory is stored
        private string _infoPath;

        // CD1/CDn, media 1 of n
        private int _currentMediaSet;
        private int _numberOfMediaSets;

        private List<ExchangeSetInfo> _exchangeSets;
        private int _exchangeSetCount;

        // full path of DATAPROTECTION.INFORMATION, null if not found
        private string _dataProtectionFile;

        public ExchangeSetInfo2(string directory)
        {
            // The argument may be a folder or a file path. This returns the full path of
            // DATAPROTECTION.INFORMATION, or null if the folder has none.
            _dataProtectionFile = GetFirstFile(directory);
            // determine ES folder objects

            ExchangeSets = new List<ExchangeSetInfo>();
            // Without a data protection file, the whole folder is treated as one exchange set on
            // media 1 of 1. Its provider, date, week and base flag are copied from that set.
            if (_dataProtectionFile == null)
            {
                var dateFormat = new ExchangeSetInfo(directory);
                ExchangeSets.Add(dateFormat);
                Provider = dateFormat.Provider;
                Date = dateFormat.Date;
                WeekNumber = dateFormat.WeekNumber;
                IsBase = dateFormat.IsBase;
                CurrentMediaSet = 1;
                NumberOfMediaSets = 1;
            }
            else
            {
                // With a data protection file, the provider, date, week, base flag and media
                // numbers come from its first line, and the sets come from the lines after it.
                DetermineOtherES();
            }

            string infoPath = Path.Combine(directory, "INFORMATION");
            if (Directory.Exists(infoPath))
            {
                InfoPath = infoPath;
            }

            // This runs after both branches, so IsBase is already set whichever path was taken.
            BaseOrUpdate = IsBase ? "Base" : "Update";
            
            // This is a count taken once at construction. Later changes to ExchangeSets do not
            // update it.
            ExchangeSetCount = ExchangeSets.Count;

            
        }

        #region Public Properties
        /// <summary>
        /// Type of provider
        /// </summary>
        public Guid Provider
        {
            get { return _provider; }
            private set { _provider = value; }
        }
        /// <summary>
        /// ES folder release date
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
            private set { _date = value; }
        }
        /// <summary>
        /// week of the release
        /// </summary>
        public YearWeek WeekNumber
        {
            get { return _weekNumber; }
            set { _weekNumber = value; }
        }
        /// <summary>
        /// true if it is a base product else false
        /// </summary>
        public Boolean IsBase
        {
            get { return _isBase; }
            private set { _isBase = value; }
        }
        /// <summary>
        /// a string equal to "Base" or "Update" determined by IsBase
        /// </summary>
        public string BaseOrUpdate
        {
            get { return _baseOrUpdate; }
            private set { _baseOrUpdate = value; }
        }
        /// <summary>
        /// the INFORMATION directory, if present
        /// </summary>
        public string InfoPath
        {
            get { return _infoPath; }
            private set { _infoPath = value; }
        }
        /// <summary>
        /// the current media number, n of {n}/{NumberOfMediaSets}
        /// </summary>
        public int CurrentMediaSet
        {
            get { return _currentMediaSet; }
            private set { _currentMediaSet = value; }
        }
        /// <summary>
        /// Total number of media sets, n of {CurrentMediaSet}/{n}
        /// </summary>
        public int NumberOfMediaSets
        {
            get { return _numberOfMediaSets; }
            private set { _numberOfMediaSets = value; }
        }
        /// <summary>
        /// the exchange sets contained in the folder
        /// </summary>
        public List<ExchangeSetInfo> ExchangeSets
        {
            get { return _exchangeSets; }
            private set { _exchangeSets = value; }
        }

        public int ExchangeSetCount
        {
            get { return _exchangeSetCount; }
            private set { _exchangeSetCount = value; }
        }
        #endregion

        #region Private Members

        private string GetFirstFile(string directory)
        {
            // selecting file either the DATAPROTECTION.INFORMATION or a file in the directory
            DirectoryInfo fileInfo;
            if (File.Exists(directory))
            {
                var info = new FileInfo(directory);
                // The name match ignores case, so "dataprotection.information" is also accepted.
                if (string.Equals(info.Name, "DATAPROTECTION.INFORMATION", StringComparison.InvariantCultureIgnoreCase))
                {
                    return directory;
                }

                fileInfo = new DirectoryInfo(info.DirectoryName);
            }
            else
            {
                fileInfo = new DirectoryInfo(directory);
            }

            // Only the top level of the folder is searched, not its subfolders.
            var dpiInfo = fileInfo.GetFiles().FirstOrDefault(x => string.Equals(x.Name, "DATAPROTECTION.INFORMATION", StringComparison.InvariantCultureIgnoreCase));
            // Null here makes the constructor treat the folder as a single set.
            return dpiInfo != null ? dpiInfo.FullName : null;
        }

        /// <summary>
        /// Determines the ES product folders from DATAPROTECTION.INFORMATION.
        /// </summary>
        private void DetermineOtherES()
        {
            try
            {
                var info = new FileInfo(_dataProtectionFile);
                using (StreamReader r = new StreamReader(info.OpenRead()))
                {
                    // The provider, date, week, base flag and media numbers all come from this one
                    // line.
                    string firstLine = r.ReadLine();
                    // The first two characters are the short provider code.
                    var providerString = firstLine.Substring(0, 2);

                    Provider = ProductGuids.ParseShortTypeGuid(providerString);

                    // This takes the first run of eight digits anywhere on the line, in yyyyMMdd
                    // form.
                    string dateString = new Regex("[0-9]{8}").Match(firstLine).Value;
                    Date = DateTime.ParseExact(dateString, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                    // The check is case-sensitive: "base" in lowercase would mark the set as an
                    // update.
                    IsBase = firstLine.Contains("Base");

                    Date = DateTime.ParseExact(dateString, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);

                    // This matches "W" plus two digits, for example "W07", a week of the line's year.
                    var weekNumberString = new Regex("[W][0-9][0-9]").Match(firstLine);
                    WeekNumber = new YearWeek(int.Parse(weekNumberString.Value.Substring(1)), Date.Year);

                    string mediaSetString = new Regex("[C][1-9][D][1-9]").Match(firstLine).Value;
                    CurrentMediaSet = int.Parse(mediaSetString.Substring(1, 1));
                    NumberOfMediaSets = int.Parse(mediaSetString.Substring(3, 1));

                    // The second line is read and not used, so the loop starts at the set entries.
                    string secondLine = r.ReadLine();
                    // Peek returns -1 at end of stream, which ends the loop.
                    while (r.Peek() > 0)
                    {
                        var thisLine = r.ReadLine();

                        // skip UPD/BASE section if not base product
                        if (!IsBase)
                        {
                            // For an update, entries whose fourth character is 'B' belong to the
                            // base section and are skipped.
                            if (thisLine[3] == 'B') continue;
                        }
                        // The two characters from index 3 of the entry name a folder beside the
                        // data protection file.
                        var signatureFullPath = Path.Combine(new FileInfo(_dataProtectionFile).DirectoryName, thisLine.Substring(3, 2));

                        var dateFormat = new ExchangeSetInfo(signatureFullPath);

                        ExchangeSets.Add(dateFormat);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including a short or missing line or an unparsable date, surfaces
                // as this exception with the file path.
                throw new ExchangeSetImportException(
                    $"Getting the Exchange Cell folders from {_dataProtectionFile} failed.", e);
            }
        }
        #endregion
    }
}
