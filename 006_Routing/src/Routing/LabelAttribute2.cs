/*
 * An attribute that takes a label string, which its constructor does not store.
 */
using System;

namespace Routing
{
    class LabelAttribute2 : Attribute
    {
        public LabelAttribute2(string label) { }
    }
}
