/*
 * File importer that can also load overlays, switched by ImportOverlays.
 */
namespace Routing
{
	public interface IOverlayImporter : IFileImporter
	{
		bool ImportOverlays
		{
			get;
			set;
		}

		ValidationResult3 LoadOverlay(string path);
	}
}
