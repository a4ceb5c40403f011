namespace Routing
{
    /// <summary>
    /// One difference found by a differ, at the path where it was found.
    /// </summary>
    internal abstract class DiffEdit
    {
        protected DiffEdit(DiffPath path)
        {
            Path = path;
        }

        public DiffPath Path { get; private set; }

        public override string ToString()
        {
            return GetType().Name + " " + Path;
        }
    }
}
