/*
 * Licensing exception type for lookup failures, created with a message and optionally the
 * exception that caused it.
 */
using System;
namespace Routing
{
    internal class LookupException : LicensingException
    {
        internal LookupException(string message) : base(message)
        {
        }
        internal LookupException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
