/*
 * Attribute whose constructor takes a single name string.
 */
using System;
namespace Routing
{
    internal class SerializedNameAttribute : Attribute
    {
        public SerializedNameAttribute(string name)
        {
        }
    }
}
