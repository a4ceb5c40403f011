namespace Routing
{
    /// <summary>
    /// PickFolder asks for a folder and PickArchive for an archive file, each starting at the
    /// given path; both return null when the user cancels.
    /// </summary>
    public interface ITextTransform
    {
        string PickFolder(string path);
        string PickArchive(string path);
    }
}
