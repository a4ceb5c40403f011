/*
 * Fetches a permit into a permit store under the licence manager's data directory and hands its
 * text to an installer. When the client reports a download, the permit is loaded with the current
 * licence's user permit, written to a temporary file and installed with the directory and key
 * fixed at construction.
 */
using Routing;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UcsCom;

namespace Routing {
    [ComVisible(false)]
    sealed class PermitFetcher
    {
        readonly string installDirectory;
        readonly string installKey;

        public PermitFetcher(string installDirectory, string installKey)
        {
            this.installDirectory = installDirectory;
            this.installKey = installKey;
        }

        public async Task<bool> InstallPermitAsync(LicenseManager licenseManager, Guid permitId)
        {
            // Without an install key, nothing is fetched and false is returned.
            if (string.IsNullOrWhiteSpace(installKey)) return false;

            string storePath = System.IO.Path.Combine(licenseManager.DataDirectory,
                                                      ResourceStrings.GetString(54151));
            var store = new PermitStore(storePath, true);
            var downloaded = await licenseManager.UcsClient.CheckMetadataAsync(permitId, store);
            if (downloaded)
            {
                PermitReport report =
                store.LoadPermit(permitId,
                                 licenseManager.CurrentLicence.UserPermit);
                InstallPermitText(report.BuildText());
            }

            // Reports the download result, not whether any permit text was installed.
            return downloaded;
        }

        void InstallPermitText(string permitText)
        {
            // Empty text creates no temporary file and calls no installer.
            if (string.IsNullOrWhiteSpace(permitText)) return;

            string tempFile = System.IO.Path.GetTempFileName();
            // The writer is disposed before the installer runs, so the file is flushed and closed
            // when it is read.
            using (var writer = new System.IO.StreamWriter(tempFile, false)) {
                writer.Write(permitText);
            }

            var installer = new InstallTransmittalClass();
            installer.InstallPermits(tempFile,
                                     installDirectory,
                                     installKey,
                                     ResourceStrings.GetString(39087));
            System.IO.File.Delete(tempFile);
        }
    }
}
