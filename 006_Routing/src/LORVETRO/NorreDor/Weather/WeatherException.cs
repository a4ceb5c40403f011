/*
 * Carries weather-read failures, with extra fields for a priority type, a step-state severity, a
 * replaceable inner exception and an additional message. Every constructor sets Type to
 * Priority4.Lowest, and all but the last fix Severity at StepState.Finished.
 */
using System;
using System.Runtime.Serialization;

using Routing;

namespace LORVETRO.NorreDor.Weather
{
	[Serializable]
	class WeatherException : Exception
    {
		public WeatherException( string message )
            : base(message)
        {
			Type = Priority4.Lowest;
			Severity = StepState.Finished;
			InnerException = null;
			AdditionalMessage = String.Empty;
        }

		public WeatherException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
			Type = Priority4.Lowest;
			Severity = StepState.Finished;
			InnerException = null;
			AdditionalMessage = String.Empty;
        }

		public WeatherException( string message, Exception innerException )
            : base( message, innerException )
        {
			Type = Priority4.Lowest;
			Severity = StepState.Finished;
			InnerException = innerException;
			AdditionalMessage = String.Empty;
        }

		/// <summary>
		/// This constructor passes no message to the base, so Message is Exception's default text,
		/// and the inner exception is stored only in the hiding InnerException property.
		/// </summary>
		public WeatherException( StepState severity, Exception innerException, string additionalMessage )
        {
            Type = Priority4.Lowest;
			Severity = severity;
			InnerException = innerException;
			AdditionalMessage = additionalMessage;
        }

        #region Properties

        public Priority4 Type { get; set; }

		public StepState Severity { get; set; }

		/// <summary>
		/// Declared with new, so code that reads InnerException through an Exception reference sees
		/// the base value, not this one.
		/// </summary>
		public new Exception InnerException { get; set; }

		public String AdditionalMessage { get; set; }

		#endregion
	}
}
