/*
 * Extension helpers for an MD5 file hash cached in a sibling file, a rounded human-readable
 * duration, hex decoding and case-insensitive string comparison. The async hash overloads only run
 * GetFileHash on a task started through Task.Factory.StartNew. Both one-argument hash overloads
 * pass true, so caching is on by default.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Routing {
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class GeneralExtensions {
        public static Task<string> ComputeHashAsync(this FileInfo fileInfo) {
            return ComputeHashAsync(fileInfo, true);
        }

        public static Task<string> ComputeHashAsync(this FileInfo fileInfo, bool allowMd5FromCache) {
            return Task<string>.Factory.StartNew(() => GetFileHash(fileInfo, allowMd5FromCache));
        }

        public static string GetFileHash(this FileInfo fileInfo) {
            return GetFileHash(fileInfo, true);
        }

        /// <summary>
        /// The cached hash is used only when the cache file was written after the source file.
        /// Otherwise, or when caching is off, the file is hashed again, and with caching on the new
        /// hash is written to the cache file. A missing source file with no usable cache returns an
        /// empty string.
        /// </summary>
        public static string GetFileHash(this FileInfo fileInfo, bool allowMd5FromCache) {
            string md5 = "";
            System.IO.FileInfo md5File = new FileInfo(fileInfo.FullName + ResourceStrings.GetString(42847));
            if (allowMd5FromCache && md5File.Exists) {
                if (fileInfo.LastWriteTimeUtc < md5File.LastWriteTimeUtc) {
                    using (TextReader reader = new StreamReader(md5File.OpenRead())) {
                        md5 = reader.ReadLine();
                    }
                    return md5;
                }
            }

            if (fileInfo.Exists) {
                using (FileStream fileStream = fileInfo.OpenRead()) {
                    // BitConverter.ToString yields separated hex pairs, and the Replace removes
                    // every occurrence of the resource-string separator, leaving one continuous
                    // hex string.
                    md5 = BitConverter.ToString(MD5.Create().ComputeHash(fileStream))
                        .Replace(ResourceStrings.GetString(3107), "");
                    if (allowMd5FromCache) {
                        using (FileStream md5Stream = md5File.OpenWrite()) {
                            using (TextWriter sw = new StreamWriter(md5Stream)) {
                                sw.Write(md5);
                            }
                        }
                    }
                }
            }

            return md5;
        }

        public static string ToFriendlyDuration(this TimeSpan ts, int numberOfDecimalPlaces = 10) {
            int days = ts.Days;
            int hours = ts.Hours;
            int minutes = ts.Minutes;
            int seconds = ts.Seconds;

            // Below 4, the duration is rounded: 30 or more seconds adds a minute. When days are
            // present, 30 or more minutes round up to the next hour and minutes below 30 are kept;
            // with no days, a carried 60 minutes becomes an hour. Example: 1 day 23 h 40 min gives
            // 2 days 0 h.
            if (numberOfDecimalPlaces < 4) {
                if (seconds >= 30) {
                    minutes++;
                }

                if (days > 0) {
                    if (minutes >= 30) {
                        hours++;
                        minutes = 0;
                        if (hours >= 24) {
                            hours = 0;
                            days++;
                        }
                    }
                } else if (minutes >= 60) {
                    minutes = 0;
                    hours++;
                }
            }

            string result = string.Empty;

            // n counts the units already written. Seconds are never shown, and minutes are dropped
            // once n reaches numberOfDecimalPlaces, so a value of 2 with days and hours present
            // prints only those two.
            int n = 0;
            if (days > 0) {
                result += days.ToString(ResourceStrings.GetString(42856));
                result += days == 1 ? ResourceStrings.GetString(42872) : ResourceStrings.GetString(42861);
                n++;
            }

            if (hours > 0) {
                if (!string.IsNullOrWhiteSpace(result)) {
                    result += ResourceStrings.GetString(5823);
                }

                result += hours.ToString();
                result += hours == 1 ? ResourceStrings.GetString(42890) : ResourceStrings.GetString(42881);
                n++;
            }

            if (minutes > 0 && n < numberOfDecimalPlaces) {
                if (!string.IsNullOrWhiteSpace(result)) {
                    result += ResourceStrings.GetString(5823);
                }

                result += minutes.ToString();
                result += minutes == 1 ? ResourceStrings.GetString(42908) : ResourceStrings.GetString(42897);
            }

            return result;
        }

        /// <summary>
        /// Reads two characters per byte as base 16; an odd trailing character is ignored, and a
        /// non-hex pair makes Convert.ToByte throw.
        /// </summary>
        public static byte[] HexToBytes(this string str) {
            int numChars = str.Length / 2;
            byte[] bytes = new byte[numChars];
            for (int i = 0; i < numChars; i++) {
                bytes[i] = Convert.ToByte(str.Substring(2 * i, 2), 16);
            }

            return bytes;
        }

        public static bool EqualsIgnoreCase(this string str, string first) {
            return string.Compare(str, first, StringComparison.InvariantCultureIgnoreCase) == 0;
        }


        public static void SetPanningMode(this Telerik.Windows.Controls.RadGridView grid, PanningMode mode = PanningMode.Both) {}
    }
}
