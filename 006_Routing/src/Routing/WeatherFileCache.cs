/*
 * Keeps a local cache of weather files under AppPaths.GribFolder. Files fall into three kinds,
 * told apart by marker substrings in each name or URL and tied to GeneralPredTime,
 * IceAndLowPredTime and SeaIceSurveyTime. The three times given to the constructor shape both the
 * entry strings built for a licence and the local paths, because GetLocalPath embeds a formatted
 * time in each cached name. DownloadFileAsync and EstimateDownloadCost look up that local path
 * first, so a file already on disk is neither fetched again nor counted. CleanOldFiles and
 * PruneOldCacheFiles later delete older files by parsing dates back out of their names, using the
 * same formats that wrote them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    internal class WeatherFileCache
    {
        /// <summary>
        /// Given a base address, so relative URLs passed to DownloadFileAsync resolve against
        /// LicenceService.ServiceUrl, while absolute ones are sent as given.
        /// </summary>
        private readonly HttpClient httpClient;

        /// <summary>
        /// This is the same resource string that EstimateDownloadCost looks for to give a general
        /// file weight 7, and that general entries and file names embed.
        /// </summary>
        private readonly string durationString = ResourceStrings.GetString(3167);

        private DateTime generalPredTime;

        private DateTime iceAndLowPredTime;

        private DateTime seaIceSurveyTime;

        public WeatherFileCache(DateTime generalPredictionTime, DateTime iceAndLowPredictionTime, DateTime seaIceSurveyTimeValue)
        {
            GeneralPredTime = generalPredictionTime;
            IceAndLowPredTime = iceAndLowPredictionTime;
            SeaIceSurveyTime = seaIceSurveyTimeValue;
            httpClient = new HttpClient
            {
                BaseAddress = new Uri(LicenceService.ServiceUrl)
            };
        }

        private string DurationString
        {
            get
            {
                return durationString;
            }
        }

        private DateTime GeneralPredTime
        {
            get
            {
                return generalPredTime;
            }
            set
            {
                generalPredTime = value;
            }
        }

        private DateTime IceAndLowPredTime
        {
            get
            {
                return iceAndLowPredTime;
            }
            set
            {
                iceAndLowPredTime = value;
            }
        }

        private DateTime SeaIceSurveyTime
        {
            get
            {
                return seaIceSurveyTime;
            }
            set
            {
                seaIceSurveyTime = value;
            }
        }

        /// <summary>
        /// Converts to UTC before formatting with the invariant culture, so names do not depend on
        /// the machine's zone or culture. ToUniversalTime treats a value of Kind Unspecified as
        /// local. ParseFileDate reads names back with this same format first.
        /// </summary>
        private string FormatPredictionTime(DateTime time)
        {
            var utcTime = time.ToUniversalTime();
            return utcTime.ToString(ResourceStrings.GetString(2800), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The survey counterpart of FormatPredictionTime, with its own format, which ParseFileDate
        /// tries second.
        /// </summary>
        private string FormatSurveyTime(DateTime time)
        {
            var utcTime = time.ToUniversalTime();
            return utcTime.ToString(ResourceStrings.GetString(2829), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An ice-and-low entry comes first when the licence allows it, whatever the files are.
        /// Then each file gives a general entry and a sea-ice entry when its name has the matching
        /// marker and the licence flag is set. A file with both markers gives both entries, and an
        /// empty array gives at most the ice-and-low entry.
        /// </summary>
        public List<string> BuildWeatherEntries(string[] files, Licence licence)
        {
            string predictionTime = FormatPredictionTime(GeneralPredTime);
            var list = new List<string>();
            if (licence.WeatherIceAndLow)
            {
                list.Add(string.Format(ResourceStrings.GetString(2860), FormatPredictionTime(IceAndLowPredTime)));
            }

            foreach (string file in files)
            {
                if (file.Contains(ResourceStrings.GetString(2558)) && licence.WeatherGeneral)
                {
                    var name = file.Replace(ResourceStrings.GetString(2941), string.Empty);
                    list.Add(string.Format(ResourceStrings.GetString(2958), predictionTime, DurationString, predictionTime, name));
                }

                if (file.Contains(ResourceStrings.GetString(3075)) && licence.WeatherSeaIce)
                {
                    var surveyTime = FormatSurveyTime(SeaIceSurveyTime);
                    // Inserts a prefix and the survey time before every occurrence of the marker,
                    // then wraps the result. The closing suffix added below is the text
                    // SubstringFrom strips again when mapping such an entry to a local path.
                    var name = file.Replace(ResourceStrings.GetString(3098), ResourceStrings.GetString(3107) + surveyTime + ResourceStrings.GetString(3098));
                    list.Add(ResourceStrings.GetString(3110) + name + ResourceStrings.GetString(3127));
                }
            }

            return list;
        }

        /// <summary>
        /// Counts only files not yet cached at GetLocalPath, which throws for a name with none of
        /// its three markers, so every name must carry one. A sea-ice name adds 500, or else the
        /// other marker adds 10. A general name adds 42 times a weight: 7 with the duration marker,
        /// 3 with the second marker, or 1 otherwise. For example, an uncached general file with the
        /// duration marker adds 42 × 7 = 294.
        /// </summary>
        public int EstimateDownloadCost(IEnumerable<string> files)
        {
            int cost = 0;
            foreach (var file in files)
            {
                if (!File.Exists(GetLocalPath(file)))
                {
                    if (file.Contains(ResourceStrings.GetString(3075)))
                    {
                        cost += 500;
                    }
                    else if (file.Contains(ResourceStrings.GetString(3158)))
                    {
                        cost += 10;
                    }

                    if (file.Contains(ResourceStrings.GetString(2558)))
                    {
                        int weight = 1;
                        if (file.Contains(ResourceStrings.GetString(3167)))
                        {
                            weight = 7;
                        }
                        else if (file.Contains(ResourceStrings.GetString(3184)))
                        {
                            weight = 3;
                        }

                        cost += 42 * weight;
                    }
                }
            }

            return cost;
        }

        /// <summary>
        /// Divides by 1024 while the value is above 1024 and a larger unit remains, keeping the
        /// unit reached. For 3,000,000 this gives 2929.69 with the second unit, then 2.86 with the
        /// third, where the loop stops. 500 stays 500 with the first unit. At the last unit the
        /// value is never divided again, however large it is.
        /// </summary>
        public static string FormatByteSize(int size)
        {
            string[] units = new string[3]
            {
                ResourceStrings.GetString(3201),
                ResourceStrings.GetString(3206),
                ResourceStrings.GetString(3211)
            };
            double value = size;
            string unit = null;
            for (int i = 0; i < units.Length; i++)
            {
                unit = units[i];
                if (i >= units.Length - 1 || !(value > 1024.0))
                {
                    if (value <= 1024.0)
                    {
                        break;
                    }

                    continue;
                }

                value /= 1024.0;
            }

            return string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(3216), value, unit);
        }

        /// <summary>
        /// Extracts only entries whose extension matches one of three resource strings, ignoring
        /// case, into the archive's own folder. Each entry is written under its bare Name, so inner
        /// folders are flattened and same-named entries overwrite one another. The archive itself
        /// stays in place, which is what DownloadFileAsync later finds as cached.
        /// </summary>
        private void ExtractWeatherArchive(string archivePath)
        {
            var text = Path.GetDirectoryName(archivePath);
            using (var zipArchive = ZipFile.Open(archivePath, ZipArchiveMode.Read))
            {
                using (IEnumerator<ZipArchiveEntry> enumerator = zipArchive.Entries.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var current = enumerator.Current;
                        var extension = Path.GetExtension(current.Name);
                        if (string.Compare(extension, ResourceStrings.GetString(3237), ignoreCase: true) != 0
                            && string.Compare(extension, ResourceStrings.GetString(3248), ignoreCase: true) != 0
                            && string.Compare(extension, ResourceStrings.GetString(3257), ignoreCase: true) != 0)
                        {
                            continue;
                        }

                        ZipFileExtensions.ExtractToFile(current, Path.Combine(text, current.Name), overwrite: true);
                    }
                }
            }
        }

        /// <summary>
        /// Markers are checked in order, so a URL carrying both the general and the sea-ice marker
        /// is treated as general. General files go into a subfolder per formatted GeneralPredTime.
        /// Ice-and-low data goes into one file named from IceAndLowPredTime. Sea-ice files keep the
        /// URL text from the marker onward.
        /// </summary>
        private string GetLocalPath(string url)
        {
            var text = AppPaths.GribFolder;
            if (url.Contains(ResourceStrings.GetString(2558)))
            {
                var path = Path.Combine(text, ResourceStrings.GetString(2558), FormatPredictionTime(GeneralPredTime));
                var fileName = GetGeneralFileName(url);
                return Path.Combine(path, fileName);
            }

            if (url.Contains(ResourceStrings.GetString(2573)))
            {
                return Path.Combine(Path.Combine(text, ResourceStrings.GetString(2573)), string.Format(ResourceStrings.GetString(3268), FormatPredictionTime(IceAndLowPredTime)));
            }

            if (url.Contains(ResourceStrings.GetString(3075)))
            {
                var path2 = Path.Combine(text, ResourceStrings.GetString(3075));
                var fileName = SubstringFrom(url, ResourceStrings.GetString(3283));
                return Path.Combine(path2, fileName);
            }

            throw new Exception(ResourceStrings.GetString(3302));
        }

        private string GetGeneralFileName(string url)
        {
            var name = SubstringFrom(url, ResourceStrings.GetString(3375));
            // Puts the duration string and the URL text from the marker onward into the resource
            // format.
            return string.Format(ResourceStrings.GetString(3392), DurationString, name);
        }

        /// <summary>
        /// Strips the entry suffix, then keeps the text from the first occurrence of the marker. If
        /// the marker is absent, IndexOf returns -1 and Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string SubstringFrom(string url, string marker)
        {
            var text = url.Replace(ResourceStrings.GetString(3127), "");
            return text.Substring(text.IndexOf(marker));
        }

        private static void EnsureDirectoryExists(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directory))
            {
                // CreateDirectory also builds any missing parent folders.
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Returns false, with no request, when the file is already cached, and true after a
        /// download. The cache check runs once before the loop, so each retry overwrites whatever a
        /// failed attempt wrote. Any failure but cancellation counts as an attempt, and the next
        /// attempt starts at once. After the fifth failure the path is deleted and the last
        /// exception rethrown.
        /// </summary>
        public async Task<bool> DownloadFileAsync(string url, CancellationToken cancellationToken, string authToken)
        {
            int attemptsLeft = 5;
            string localPath = GetLocalPath(url);
            if (File.Exists(localPath))
            {
                return false;
            }

            while (true)
            {
                // Checked before each attempt, so a cancelled token also stops further retries.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, url);
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue(ResourceStrings.GetString(450822), authToken);
                    requestMessage.Headers.Add(ResourceStrings.GetString(381557), ResourceStrings.GetString(381586));
                    var httpResponseMessage = await httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, cancellationToken);
                    // A non-success status throws into the retry handler before any file is
                    // created.
                    httpResponseMessage.EnsureSuccessStatusCode();
                    EnsureDirectoryExists(localPath);
                    using (Stream stream = await httpResponseMessage.Content.ReadAsStreamAsync())
                    {
                        using (FileStream fileStream = File.Create(localPath))
                        {
                            using (StreamReader streamReader = new StreamReader(stream))
                            {
                                stream.CopyTo(fileStream);
                                fileStream.Flush();
                            }
                        }
                    }

                    // A failed extraction also counts as a failed attempt, so the archive is
                    // downloaded again.
                    if (url.Contains(ResourceStrings.GetString(2558)))
                    {
                        ExtractWeatherArchive(localPath);
                    }

                    return true;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown at once, without a retry and without deleting what
                    // was written.
                    throw;
                }
                catch (Exception)
                {
                    // Pre-decrement: failures one to four leave 4 down to 1 and retry. The fifth
                    // leaves 0 and falls through, so there are five attempts in all.
                    if (--attemptsLeft > 0)
                    {
                        continue;
                    }

                    DeletePath(localPath);
                    throw;
                }
            }
        }

        public void CleanOldFiles()
        {
            CleanOldFiles(AppPaths.GribFolder);
        }

        /// <summary>
        /// The cutoff is seven days before the current UTC time. The sea-ice folder is pruned twice
        /// with the same pattern but different suffixes, so the files with each suffix keep their
        /// own newest entry.
        /// </summary>
        private static void CleanOldFiles(string weatherDirectory)
        {
            var dateTime = DateTime.UtcNow - TimeSpan.FromDays(7.0);
            PruneDirectory(Path.Combine(weatherDirectory, ResourceStrings.GetString(2558)), ResourceStrings.GetString(3407), dateTime);
            PruneDirectory(Path.Combine(weatherDirectory, ResourceStrings.GetString(2573)), ResourceStrings.GetString(3410), dateTime);
            PruneDirectory(Path.Combine(weatherDirectory, ResourceStrings.GetString(3075)), ResourceStrings.GetString(3421), dateTime, ResourceStrings.GetString(3432));
            PruneDirectory(Path.Combine(weatherDirectory, ResourceStrings.GetString(3075)), ResourceStrings.GetString(3421), dateTime, ResourceStrings.GetString(3463));
        }

        /// <summary>
        /// Keeps the newest dated entry whatever its age, plus any others dated at or after the
        /// cutoff, and deletes the rest. Entries whose date does not parse are never touched, and a
        /// missing folder is skipped.
        /// </summary>
        private static void PruneDirectory(string directory, string searchPattern, DateTime cutoff, string suffix = "")
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            // Sorted newest first, so after the newest is dropped, SkipWhile drops only the prefix
            // still inside the cutoff. With entries 1, 3, 10 and 20 days old, the 1-day and 3-day
            // ones are kept and the 10-day and 20-day ones are deleted.
            var value = (from path in Directory.EnumerateFileSystemEntries(directory, searchPattern)
                         select new DatedPath<string, DateTime?>(path, ParseFileDate(path, suffix))).Where((DatedPath<string, DateTime?> u) => u.DateTime.HasValue).OrderByDescending((DatedPath<string, DateTime?> u) => u.DateTime).ToList()
                .Skip(1)
                .SkipWhile((DatedPath<string, DateTime?> u) => u.DateTime >= cutoff).ToList();
            foreach (var item in value)
            {
                DeletePath(item.Path);
            }
        }

        /// <summary>
        /// With a suffix, only paths containing it qualify, and the suffix is removed before
        /// parsing. The bare file name is then tried against the prediction format and then the
        /// survey format, read as UTC. Null means the suffix was missing or neither format fits.
        /// </summary>
        private static DateTime? ParseFileDate(string path, string suffix)
        {
            if (!string.IsNullOrWhiteSpace(suffix))
            {
                if (path.Contains(suffix))
                {
                    path = path.Replace(suffix, string.Empty);
                }
                else
                {
                    return null;
                }
            }

            if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(path), ResourceStrings.GetString(2800), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var result))
            {
                return result;
            }

            if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(path), ResourceStrings.GetString(2829), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Expects exactly three underscore-separated parts. The middle part must be an issue time,
        /// a plus sign and an hour count, with a marker string removed from the count. If the count
        /// reads 12, the result is 12 hours after the issue time. Any other shape gives null.
        /// </summary>
        private DateTime? GetValidTime(string path)
        {
            string[] parts = Path.GetFileNameWithoutExtension(path).Split('_');
            if (parts.Length != 3)
            {
                return null;
            }

            var timePart = parts[1];
            if (!timePart.Contains('+'))
            {
                return null;
            }

            string[] timeParts = timePart.Split('+');
            if (timeParts.Length != 2)
            {
                return null;
            }

            var dateTime = ParseFileDate(timeParts.First(), "");
            if (!dateTime.HasValue)
            {
                return null;
            }

            var hoursText = timeParts.Last().Replace(ResourceStrings.GetString(3494), string.Empty);
            var hours = 0;
            if (!int.TryParse(hoursText, out hours))
            {
                return null;
            }

            return dateTime + TimeSpan.FromHours(hours);
        }

        /// <summary>
        /// Uses the same parse as GetValidTime but returns only the issue time before the plus
        /// sign.
        /// </summary>
        private DateTime? GetIssueTime(string path)
        {
            string[] parts = Path.GetFileNameWithoutExtension(path).Split('_');
            if (parts.Length != 3)
            {
                return null;
            }

            string timePart = parts[1];
            if (!timePart.Contains('+'))
            {
                return null;
            }

            string[] timeParts = timePart.Split('+');
            if (timeParts.Length != 2)
            {
                return null;
            }

            return ParseFileDate(timeParts.First(), "");
        }

        /// <summary>
        /// Names without exactly three parts all share the empty key.
        /// </summary>
        private string GetGroupKey(string path)
        {
            string[] parts = Path.GetFileNameWithoutExtension(path).Split('_');
            if (parts.Length == 3)
            {
                return parts.Last();
            }

            return string.Empty;
        }

        /// <summary>
        /// Deletes depth first, because Directory.Delete without recursion removes only empty
        /// folders. Errors are swallowed, so a file that cannot be deleted stays, along with its
        /// parent folders, while the rest continue.
        /// </summary>
        private static void DeletePath(string path)
        {
            if (Directory.Exists(path))
            {
                using (IEnumerator<string> enumerator = Directory.EnumerateFileSystemEntries(path).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        DeletePath(enumerator.Current);
                    }
                }

                try
                {
                    Directory.Delete(path);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// For each group key and valid time, keeps only the file with the latest issue time and
        /// deletes the others. Files with no valid time form one group per key. OrderBy puts null
        /// issue times first, so after Reverse they come last and are deleted unless alone. The
        /// folder must exist or the enumeration throws. GroupBy reads the whole listing before the
        /// first deletion.
        /// </summary>
        internal void PruneOldCacheFiles()
        {
            using (IEnumerator<IGrouping<string, string>> enumerator = (from file in Directory.EnumerateFileSystemEntries(Path.Combine(AppPaths.GribFolder, ResourceStrings.GetString(2558)), ResourceStrings.GetString(3497), SearchOption.AllDirectories)
                                                                        group file by GetGroupKey(file)).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IGrouping<string, string> grouping = enumerator.Current;
                    foreach (IGrouping<DateTime?, string> item in grouping.GroupBy((string date) => GetValidTime(date)))
                    {
                        using (IEnumerator<string> enumerator3 = item.OrderBy((string date) => GetIssueTime(date)).Reverse().Skip(1)
                            .GetEnumerator())
                        {
                            while (enumerator3.MoveNext())
                            {
                                string current3 = enumerator3.Current;
                                DeletePath(current3);
                            }
                        }
                    }
                }
            }
        }
    }
}
