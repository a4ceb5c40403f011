/*
 * Base exception for the licensing errors here. It has only a message constructor and a
 * message-with-inner-exception constructor.
 */
using System;
namespace Routing
{
    internal class LicensingException : Exception
    {
        internal LicensingException(string message) : base(message)
        {
        }
        internal LicensingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
