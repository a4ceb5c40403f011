/*
 * Custom attribute that takes one string argument, which its constructor does not store.
 */
using System;

namespace Routing
{
    internal class RouteTagAttribute : Attribute
    {
        public RouteTagAttribute(string str)
        {
        }
    }
}
