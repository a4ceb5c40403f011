/*
 * Licensing exception type for interop binding failures, created with a message and optionally the
 * exception that caused it.
 */
using System;
namespace Routing
{
    internal class InteropBindingException : LicensingException
    {
        internal InteropBindingException(string message) : base(message)
        {
        }
        internal InteropBindingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
