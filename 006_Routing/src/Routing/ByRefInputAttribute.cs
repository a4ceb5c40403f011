/*
 * A sealed attribute with no data, itself tagged with MarkerAttribute5.
 */
using System;

namespace Routing
{
    [MarkerAttribute5]
    sealed class ByRefInputAttribute : Attribute
    {
        public ByRefInputAttribute() : base() { }
    }
}
