using System.Linq;

namespace Routing
{
    /// <summary>
    /// One step of an element path: a name and its predicates, written as an XPath step such as
    /// "Cell[2]".
    /// </summary>
    internal class PathStep
    {
        public PathStep(string nodeName, params string[] predicates)
        {
            NodeName = nodeName;
            Predicates = predicates;
        }

        public string NodeName { get; private set; }

        public string[] Predicates { get; private set; }

        public override string ToString()
        {
            return NodeName + string.Concat(Predicates.Select(predicate => "[" + predicate + "]"));
        }
    }
}
