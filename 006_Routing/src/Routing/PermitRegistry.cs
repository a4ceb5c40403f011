/*
 * Loads time-limited permits from an XML document, keeps only those still valid at a given moment,
 * and answers lookups about them by key, provider GUID and expiry. The constructors parse every
 * permit element into a Permit2 struct, then filter and sort the list once, and the query methods
 * only read that list. Keys starting with the characters G, B, 8 count only under
 * ProductGuids.FifthTypeId, while other keys must also match the provider GUID stored beside them.
 * Because Permit2 is a struct, a failed FirstOrDefault yields a default value whose Key is null,
 * and that is how each lookup detects a miss.
 */
namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    internal class PermitRegistry : IFilter
    {
        /// <summary>Initializes a new instance of the <see cref="T:Routing.PermitRegistry" /> class.</summary>
        public PermitRegistry(string body, DateTime now)
          : this(OpenPermitFile(body), now)
        {
        }

        internal PermitRegistry(Stream stream, DateTime now)
        {
            this.permits = new List<PermitRegistry.Permit2>();
            // A null stream, such as OpenPermitFile returns when no file exists, leaves an empty
            // registry, so every query returns false, null or an empty result.
            if (stream == null)
            {
                return;
            }
            try
            {
                // The using block disposes the stream the caller handed over, on the exception
                // paths as well.
                using (stream)
                {
                    XElement root = XDocument.Load(stream).Element(ResourceStrings.GetString(5768));
                    if (root == null)
                    {
                        // A root element with the wrong name is reported with the same message as
                        // the malformed XML caught below.
                        throw new System.IO.FileLoadException(ResourceStrings.GetString(374847));
                    }
                    foreach (XElement current in root.Elements(ResourceStrings.GetString(374924)))
                    {
                        string str1 = current.Attribute(ResourceStrings.GetString(23574)).Value;
                        string str2 = current.Attribute(ResourceStrings.GetString(377490)).Value;
                        // The raw attribute must hold at least 16 characters: the first 8 become
                        // the lookup key and the next 8 are parsed as a date, and shorter text
                        // makes Substring throw.
                        string str3 = str1.Substring(0, 8);
                        DateTime exact1 = DateTime.ParseExact(str1.Substring(8, 8), ResourceStrings.GetString(372047), CultureInfo.InvariantCulture);
                        // This moves Expiry to the end of the parsed day: midnight, minus one
                        // second, plus one day, gives 23:59:59 on that same day, which is then
                        // passed through TruncateToSecond.
                        DateTime dateTime = exact1.AddSeconds(-1.0);
                        DateTime exact2 = DateTimeExtensions.TruncateToSecond(dateTime.AddDays(1.0));
                        // Unlike Expiry, LatestExpiry is parsed with AdjustToUniversal and so is
                        // held in UTC.
                        DateTime latest = DateTime.ParseExact(current.Attribute(ResourceStrings.GetString(467063)).Value, ResourceStrings.GetString(16625), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                        this.Permits.Add(new PermitRegistry.Permit2()
                        {
                            Key = str3,
                            ProviderGuidText = str2,
                            Expiry = exact2,
                            RawText = str1,
                            LatestExpiry = latest
                        });
                    }

                    // Permits whose Expiry is not strictly after now are dropped. Because OrderBy
                    // is stable, the lookups below return the permit that came first in the file
                    // when keys are duplicated.
                    this.Permits = this.Permits.Where(a => a.Expiry > now).OrderBy(a => a.Key).ToList();
                }
            }
            catch (System.Xml.XmlException e)
            {
                throw new System.IO.FileLoadException(ResourceStrings.GetString(374847), e);
            }
        }

        /// <summary>Opens the permit file below the given folder, or returns null when it does not exist.</summary>
        private static Stream OpenPermitFile(string a)
        {
            string path = Path.Combine(a, ResourceStrings.GetString(5768), ResourceStrings.GetString(374814));
            if (File.Exists(path))
            {
                return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            else
            {
                return null;
            }
        }

        public bool Matches(IDataSeries a)
        {
            // Under this provider only the name is compared, with no GUID check.
            if (a.Provider.Guid == ProductGuids.FifthTypeId)
                return this.MatchesByName(a);
            PermitRegistry.Permit2 permit = this.Permits.FirstOrDefault(b =>
            {
                if (!this.HasGbPrefix(b.Key))
                {
                    if (b.Key.Equals(a.Name))
                    {
                        Guid guid = ProductGuids.ParseShortTypeGuid(b.ProviderGuidText);
                        return guid.Equals(a.Provider.Guid);
                    }
                }
                return false;
            });
            return !string.IsNullOrEmpty(permit.Key);
        }

        public DateTimeOffset? GetExpiryDate(IDataSeries a)
        {
            return this.GetExpiryDate(a.Name);
        }

        public DateTimeOffset? GetExpiryDate(string a)
        {
            // This lookup ignores case, unlike the ordinal, case-sensitive Equals used by the
            // other key lookups.
            PermitRegistry.Permit2 permit = this.Permits.FirstOrDefault(b => b.Key.Equals(a, StringComparison.InvariantCultureIgnoreCase));

            if (string.IsNullOrEmpty(permit.Key))
                return new DateTimeOffset?();
            // Expiry comes from ParseExact without styles and so has Unspecified kind, which this
            // conversion treats as local time, giving the local offset.
            return new DateTimeOffset?((DateTimeOffset)permit.Expiry);
        }

        public IEnumerable<PermitRegistry.Permit2> PermitsExpiredBefore(DateTimeOffset a)
        {
            // Both filters use the same conversion, so for a given a each permit falls into
            // exactly one of PermitsExpiredBefore and PermitsExpiringOnOrAfter.
            return this.Permits.Where(b => (DateTimeOffset)b.Expiry < a);
        }

        public IEnumerable<PermitRegistry.Permit2> PermitsExpiringOnOrAfter(DateTimeOffset a)
        {
            return this.Permits.Where(b => (DateTimeOffset)b.Expiry >= a);
        }

        private bool MatchesByName(IDataSeries a)
        {
            PermitRegistry.Permit2 permit = this.Permits.FirstOrDefault(b => b.Key.Equals(a.Name));
            return !string.IsNullOrEmpty(permit.Key);
        }

        public bool HasPermit(string a, Guid b)
        {
            bool flag1 = this.HasGbPrefix(a);
            // As in Matches, GB8 keys count only for FifthTypeId, and other keys count only for
            // other providers.
            if (b == ProductGuids.FifthTypeId)
            {
                if (flag1)
                    return this.Permits.Any(c => c.Key.Equals(a));
                return false;
            }
            if (flag1)
                return false;
            PermitRegistry.Permit2 permit = this.Permits.FirstOrDefault(c => c.Key.Equals(a) && ProductGuids.ParseShortTypeGuid(c.ProviderGuidText).Equals(b));

            return !string.IsNullOrEmpty(permit.Key);
        }

        public bool HasProvider(Guid a)
        {
            if (a.Equals(ProductGuids.FifthTypeId))
            {
                // Keys are always eight characters long, so the three-character prefix handed to
                // HasGbPrefix always exists.
                return this.Permits.Any(c => this.HasGbPrefix(c.Key.Substring(0, 3)));
            }
            return this.Permits.Any(c => ProductGuids.ParseShortTypeGuid(c.ProviderGuidText).Equals(a));
        }

        private bool HasGbPrefix(string a)
        {
            // The argument needs at least three characters, because index 2 is read first.
            return a[2] == '8' && a[0] == 'G' && a[1] == 'B';
        }

        public bool HasKey(string a)
        {
            PermitRegistry.Permit2 permit = this.Permits.FirstOrDefault(b => b.Key.Equals(a));

            return !string.IsNullOrEmpty(permit.Key);
        }

        public string GetPermitData(string a)
        {
            PermitRegistry.Permit2 permit = this.Permits.FirstOrDefault(b => b.Key.Equals(a));

            if (string.IsNullOrEmpty(permit.Key))
                return string.Empty;
            return permit.RawText;
        }

        public DateTime? GetLatestExpiry()
        {
            // On an empty sequence LastOrDefault returns a default Permit2 whose LatestExpiry is
            // null, so the method returns null when no permit carries one.
            return this.Permits.Where(a => a.LatestExpiry.HasValue).
                OrderBy(a => a.LatestExpiry).
                LastOrDefault().LatestExpiry;
        }

        public List<PermitRegistry.Permit2> Permits
        {
            get { return this.permits; }
            private set { this.permits = value; }
        }

        private List<PermitRegistry.Permit2> permits;

        public struct Permit2
        {
            public string Key;
            internal string RawText;
            internal string ProviderGuidText;
            public DateTime Expiry;
            internal DateTime? LatestExpiry;
        }
    }
}
