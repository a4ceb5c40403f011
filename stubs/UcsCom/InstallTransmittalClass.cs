// Stand-in for the cell installer of the chart system's COM type library (namespace UcsCom),
// another program that can't be had here. It holds only the members this code calls. The program
// counts as not installed: creating the class fails as COM does for a class that is not
// registered, so no cell or permit is ever installed through it.
using System.Runtime.InteropServices;

namespace UcsCom
{
    public interface IInstallTransmittal
    {
        void InstallPermits(string permitFile, string sencDirectory, string licenceKey, string source);

        string InstallDownloadedCell(string permit, string cellName, string sencDirectory, string sourceFolder);

        void RefreshCellDirectory(string sencDirectory);
    }

    /// <summary>
    /// Coclass interface: "new InstallTransmittal()" creates an InstallTransmittalClass.
    /// </summary>
    [ComImport, Guid("A01D3885-3E3B-46BB-B527-06E13731257D"), CoClass(typeof(InstallTransmittalClass))]
    public interface InstallTransmittal : IInstallTransmittal
    {
    }

    public class InstallTransmittalClass : InstallTransmittal
    {
        public InstallTransmittalClass()
        {
            throw NotInstalled();
        }

        public void InstallPermits(string permitFile, string sencDirectory, string licenceKey, string source)
        {
            throw NotInstalled();
        }

        public string InstallDownloadedCell(string permit, string cellName, string sencDirectory, string sourceFolder)
        {
            throw NotInstalled();
        }

        public void RefreshCellDirectory(string sencDirectory)
        {
            throw NotInstalled();
        }

        internal static COMException NotInstalled()
        {
            return new COMException("The chart system is not installed.", unchecked((int)0x80040154));
        }
    }
}
