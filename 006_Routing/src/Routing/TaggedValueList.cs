using System;
using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// Attempt to keep track of tags which can appear more than once in S2-3 subfield. 
    /// </summary>
    internal class TaggedValueList : System.Collections.Generic.List<TaggedValue>
    {
        internal TaggedValueList()
        {
        }

        /// <summary>
        /// Returns the first match only, so later repeats of a tag are reachable only by indexing
        /// the list.
        /// </summary>
        public TaggedValue FindByTag(string tag)
        {
            using (System.Collections.Generic.List<TaggedValue>.Enumerator enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TaggedValue taggedValue = enumerator.Current;
                    if (taggedValue.Tag == tag)
                    {
                        return taggedValue;
                    }
                }
            }
            // A missing tag throws instead of returning null, so callers must either know the tag
            // is present or catch.
            throw new System.Exception("Cannot find subfield with tag: " + tag);
        }
    }
}
