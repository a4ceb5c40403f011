/*
 * A sealed attribute with no data, applied to its own class.
 */
using System;

namespace Routing
{
    [MarkerAttribute5]
    sealed class MarkerAttribute5 : Attribute
    {
        public MarkerAttribute5() : base() { }
    }
}
