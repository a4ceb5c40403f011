/*
 * Declares two empty attribute classes, each carrying the first as a marker.
 */
using System;

namespace Routing
{
    /// <summary>
    /// The attribute is applied to its own declaration.
    /// </summary>
    [MarkerAttribute3]
    internal sealed class MarkerAttribute3 : Attribute
    {
    }

    [MarkerAttribute3]
    internal sealed class TagAttribute2 : Attribute
    {

    }
}
