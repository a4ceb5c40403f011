/*
 * Read-only license details: permit, version, product key, status text, file count and overlay
 * flag.
 */
namespace Routing
{
	public interface ILicenseInfo
	{
		string UserPermit
		{
			get;
		}

		string ApplicationVersion
		{
			get;
		}

		string InstalledProductKey
		{
			get;
		}

		string LicenseStatus
		{
			get;
		}

		int FileCount
		{
			get;
		}

		bool IncludeOverlays
		{
			get;
		}
	}
}
