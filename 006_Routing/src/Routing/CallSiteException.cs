/*
 * Licensing exception type for call-site failures, created with a message and optionally the
 * exception that caused it.
 */
using System;
namespace Routing
{
    internal class CallSiteException : LicensingException
    {
        internal CallSiteException(string message) : base(message)
        {
        }
        internal CallSiteException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
