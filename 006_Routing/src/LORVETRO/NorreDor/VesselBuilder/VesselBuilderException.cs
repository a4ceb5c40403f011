using System;

namespace LORVETRO.NorreDor.VesselBuilder
{
	/// <summary>
	/// Exception raised when a vessel model cannot be built
	/// </summary>
	[Serializable]
	internal class VesselBuilderException : Exception
	{
		/// <summary>
		/// Creates the exception with a message
		/// </summary>
		/// <param name="message">The error message</param>
		public VesselBuilderException(string message) : base(message)
		{
		}

		/// <summary>
		/// Creates the exception with a message and the causing exception
		/// </summary>
		/// <param name="message">The error message</param>
		/// <param name="innerException">The causing exception</param>
		public VesselBuilderException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
