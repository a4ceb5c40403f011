using System;

namespace Routing
{
    /// <summary>
    /// Stores a date as well as some limited version
    /// information.
    /// </summary>
    public struct ReleaseInfo
    {
        /// <summary>
        /// Both fields are readonly. A default ReleaseInfo has DateTime.MinValue and a null
        /// version.
        /// </summary>
        private readonly DateTime releaseDate;

        private readonly string releaseVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="Routing.ReleaseInfo"/> struct.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <param name="version">The version.</param>
        internal ReleaseInfo(DateTime dateTime, string version)
        {
            releaseDate = dateTime;
            releaseVersion = version;
        }

        /// <summary>
        /// Gets the date.
        /// </summary>
        public DateTime Date
        {
            get { return releaseDate; }
        }

        /// <summary>
        /// The version of the underlying library used 
        /// </summary>
        public string Version
        {
            get { return releaseVersion; }
        }
    }
}
