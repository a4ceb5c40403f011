/*
 * Exception type raised with only a message for routing errors.
 */
using System;

namespace Routing
{
    public class RouteException : Exception
    {
        public RouteException(string message) : base(message)
        {

        }
    }
}
