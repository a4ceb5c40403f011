/*
 * Abstract base holding a name fixed at construction; ToString renders it as a space-prefixed line
 * ending in a newline.
 */
using System;

namespace Routing
{
    abstract class NamedItem
    {
        private readonly string name;

        protected NamedItem(string fldName)
        {
            name = fldName;
        }

        public string Name { get => name; }

        public override string ToString()
        {
            return " " + name + Environment.NewLine;
        }
    }
}
