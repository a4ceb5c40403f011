using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// The element path a differ is at, from the root down. CreateFactory takes a copy that an
    /// edit keeps while the differ moves on.
    /// </summary>
    internal class DiffPath
    {
        private readonly List<PathStep> steps;

        public DiffPath()
        {
            steps = new List<PathStep>();
        }

        private DiffPath(IEnumerable<PathStep> steps)
        {
            this.steps = steps.ToList();
        }

        public IReadOnlyList<PathStep> Steps => steps.AsReadOnly();

        public void Push(string nodeName)
        {
            steps.Add(new PathStep(nodeName));
        }

        public void Push(string nodeName, string[] predicates)
        {
            steps.Add(new PathStep(nodeName, predicates));
        }

        public void Push(PathStep step)
        {
            steps.Add(step);
        }

        public void Pop()
        {
            steps.RemoveAt(steps.Count - 1);
        }

        public DiffPath CreateFactory()
        {
            return new DiffPath(steps);
        }

        public DiffPath Append(PathStep step)
        {
            steps.Add(step);
            return this;
        }

        public override string ToString()
        {
            return string.Join("/", steps);
        }
    }
}
