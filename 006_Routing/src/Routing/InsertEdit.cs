namespace Routing
{
    /// <summary>
    /// An element of the source that the target lacks, at the given path.
    /// </summary>
    internal class InsertEdit : DiffEdit
    {
        public InsertEdit(DiffPath path)
            : base(path)
        {
        }
    }
}
