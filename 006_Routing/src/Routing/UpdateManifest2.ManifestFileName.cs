namespace Routing
{
    internal partial class UpdateManifest2
    {
        /// <summary>
        /// Name of the manifest file inside an update package; its root element is "version"
        /// (see LoadFromStream).
        /// </summary>
        private const string MANIFEST_FILE_NAME = "version.xml";
    }
}
