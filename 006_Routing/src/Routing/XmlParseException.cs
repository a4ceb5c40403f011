/*
 * Licensing exception type for XML parse errors, created with a message and optionally the
 * exception that caused it.
 */
using System;
namespace Routing
{
    internal class XmlParseException : LicensingException
    {
        internal XmlParseException(string message) : base(message)
        {
        }
        internal XmlParseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
