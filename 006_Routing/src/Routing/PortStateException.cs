/*
 * Licensing exception type for port-state errors, created with a message and optionally the
 * exception that caused it.
 */
using System;
namespace Routing
{
    internal class PortStateException : LicensingException
    {
        internal PortStateException(string message) : base(message)
        {
        }
        internal PortStateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
