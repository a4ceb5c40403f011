/*
 * Holds one lookup record that ties a numeric code to a country (code and name), an agency (code
 * and name) and the FromS62SectionIII flag. Every value is given to the constructor and read
 * through getters whose setters are private, so nothing outside the class can change an entry
 * after it is built.
 */
namespace Routing
{
    class CountryAgencyEntry
    {
        private uint code;
        private string agencyCode;
        private string countryName;
        private string countryCode;
        private string agencyName;
        private bool fromS62SectionIII;
        /// <summary>
        /// The parameters put countryCode before agencyCode, unlike the field order, so callers
        /// passing strings by position must follow this signature.
        /// </summary>
        public CountryAgencyEntry(uint code, string countryCode, string agencyCode, string countryName, string agencyName, bool fromS62SectionIII = false)
        {
            // No argument is checked, so null or empty strings are stored as given.
            Code = code;
            AgencyCode = agencyCode;
            CountryName = countryName;
            CountryCode = countryCode;
            AgencyName = agencyName;
            FromS62SectionIII = fromS62SectionIII;
        }
        /// <summary>
        /// Because it is uint, Code can never hold a negative value.
        /// </summary>
        public uint Code
        {
            get
            {
                return code;
            }
            private set
            {
                code = value;
            }
        }
        public string AgencyCode
        {
            get
            {
                return agencyCode;
            }
            private set
            {
                agencyCode = value;
            }
        }
        public string CountryName
        {
            get
            {
                return countryName;
            }
            private set
            {
                countryName = value;
            }
        }
        public string CountryCode
        {
            get
            {
                return countryCode;
            }
            private set
            {
                countryCode = value;
            }
        }
        public string AgencyName
        {
            get
            {
                return agencyName;
            }
            private set
            {
                agencyName = value;
            }
        }
        /// <summary>
        /// Reports the flag passed to the constructor, or false for entries built without that
        /// argument.
        /// </summary>
        public bool FromS62SectionIII
        {
            get
            {
                return fromS62SectionIII;
            }
            private set
            {
                fromS62SectionIII = value;
            }
        }
    }
}
