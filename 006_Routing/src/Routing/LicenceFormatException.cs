/*
 * Licensing exception type for licence format errors, created with a message and optionally the
 * exception that caused it.
 */
using System;
namespace Routing
{
    internal class LicenceFormatException : LicensingException
    {
        internal LicenceFormatException(string message) : base(message)
        {
        }
        internal LicenceFormatException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
