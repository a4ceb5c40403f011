using System;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Almost-base logged data class. All logged data classes inherits this class.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LoggedBase : IComparable<LoggedBase>
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public LoggedBase()
        {
        }

        #region Properties

        /// <summary>
        /// Get or set ID.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Id")]
        public int ID { get; set; }
        /// <summary>
        /// Get or set parameter description.
        /// </summary>
        public string ParameterDescription { get; set; }
        /// <summary>
        /// Get or set parameter originator.
        /// </summary>
        public string ParameterSentenceOriginator { get; set; }
        /// <summary>
        /// Get or set unique parameter ID.
        /// </summary>
        public StatId ParameterUniqueIdentifier { get; set; }

        /// <summary>
        /// Get or set param ID and try to convert string value to it.
        /// </summary>
        public string ParameterUniqueIdentifierString
        {
            // Always yields an enum name or number, including the default value when nothing was
            // assigned.
            get
            {
                return this.ParameterUniqueIdentifier.ToString();
            }

            set
            {
                StatId param;
                // Strings that cannot be parsed are ignored, and the earlier identifier is kept
                // without an error. Enum.TryParse also accepts numeric strings, even values that
                // are not defined in the enum.
                if (Enum.TryParse(value, out param))
                {
                    ParameterUniqueIdentifier = param;
                }
            }
        }

        /// <summary>
        /// Get or set number of measurement samples.
        /// </summary>
        public long NumberOfSamples { get; set; }
        /// <summary>
        /// Get or set UTC time of first sample.
        /// </summary>
        public DateTime TimeOfFirstSample_UTC { get; set; }
        /// <summary>
        /// Get or set UTC time of last sample.
        /// </summary>
        public DateTime TimeOfLastSample_UTC { get; set; }
        /// <summary>
        /// Get or set logged data.
        /// </summary>
        public LoggedData LoggedData { get; set; }
        #endregion

        /// <summary>
        /// Comparison by time of first sample.
        /// </summary>
        /// <param name="other">Other logged data.</param>
        /// <returns>Comarison result: CompareTo function result of DateTimes.</returns>
        public int CompareTo(LoggedBase other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Orders by first sample time only, so entries with equal times compare as 0 whatever
            // their identifiers.
            return TimeOfFirstSample_UTC.CompareTo(other.TimeOfFirstSample_UTC);
        }
    }
}
