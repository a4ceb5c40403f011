/*
 * Exception for record errors; each constructor passes its message and inner exception to the base
 * Exception.
 */
using System;

namespace Routing
{
    class RecordException : Exception
    {
        public RecordException() { }
        public RecordException(string message)
            : base(message) { }
        public RecordException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
