namespace Routing
{
    /// <summary>
    /// Receives each package once it is installed.
    /// </summary>
    internal interface IEntryProcessor
    {
        void Process(InstalledPackage package);
    }
}
