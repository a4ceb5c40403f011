/*
 * Imports licence key files into a LicenseManager, from the top level of a folder or from a
 * dropped file list, and reports results through a LicenceStatusViewModel. Each file's Base64
 * content is decoded to UTF-8 text. A deactivation record matching this machine clears the
 * licence. Otherwise the text is read as a service response, which must be authorised, activated
 * and in date before it replaces the current licence. A failure on one file is shown and logged,
 * and the loop moves on. A single success message follows if at least one file imported.
 */
using OBBEBEX.Model;
using OBBEBEX.Resources.Constants;
using OBBEBEX.Storage;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Routing
{
    class LicenseImportViewModel : IAsyncItem
    {
        #region Data
        /// <summary>
        /// Supplies the busy flag and receives every result message.
        /// </summary>
        private LicenceStatusViewModel _associatedVM;
        /// <summary>
        /// Holds the CurrentLicence that is read for deactivation matching and replaced on import.
        /// </summary>
        private readonly LicenseManager _knowledge;
        #endregion

        public LicenseImportViewModel(LicenceStatusViewModel a, LicenseManager k)
        {
            AssociatedVM = a;
            _knowledge = k;
        }

        #region Properties

        private LicenceStatusViewModel AssociatedVM
        {
            get { return _associatedVM; }
            set { _associatedVM = value; }
        }

        private LicenseManager Knowledge
        {
            get { return _knowledge; }
        }

        public string Name { get { return OBBEBEX.Models.Constants.Constants.MDSTitle; } }

        public string ErrorDisplayTarget { get { return ErrorReport.MDSErrors; } }

        public bool Busy { get { return AssociatedVM.CheckBusy; } }
        #endregion

        #region Methods

        /// <summary>
        /// A file that imports is renamed with the imported-key extension, while a failing file
        /// keeps its name. If the rename itself throws, the licence has already been applied but an
        /// error is still reported for that file.
        /// </summary>
        public async Task CheckFolderAsync(string dir)
        {
            var keyFiles = Directory.EnumerateFiles(dir, OBBEBEX.Resources.Constants.FileExtensions.KeyFileSearchPattern, SearchOption.TopDirectoryOnly);

            bool importSuccess = false;
            foreach (string fileName in keyFiles)
            {
                try
                {
                    ImportLicenseFile(fileName);
                    File.Move(fileName, Path.ChangeExtension(fileName, OBBEBEX.Resources.Constants.FileExtensions.ImportedKeyFile));
                    importSuccess = true;
                }
                catch (Exception ex)
                {
                    AssociatedVM.ShowResultMessage(MessageSource.InvalidLicenseError, ex.Message);
                    CrashLogger.WriteToFile("Cannot load license file ", ex);
                }
            }
            // One success message covers all files, even when other files in the same folder
            // produced errors.
            if (importSuccess)
            {
                AssociatedVM.ShowResultMessage(MessageSource.SucessfulEnumerationError, OBBEBEX.UI.Constants.SuccessLicense.KnowledgeInstalled);
            }
        }

        public async Task CheckOnlineAsync()
        {
            await AssociatedVM.CheckLicenceAsync();
        }

        /// <summary>
        /// Unlike the folder path, dropped files are filtered by comparing their extension,
        /// ignoring case, and they are not renamed after import.
        /// </summary>
        public void HandleDroppedFiles(string[] files)
        {
            var filterWithoutNewFilePatternOperand = files.Where(a => Path.GetExtension(a).Equals(OBBEBEX.Resources.Constants.FileExtensions.KeyFile, StringComparison.InvariantCultureIgnoreCase));

            bool AssociatedVMSuccess = false;
            foreach (string fileName in filterWithoutNewFilePatternOperand)
            {
                try
                {
                    ImportLicenseFile(fileName);
                    AssociatedVMSuccess = true;
                }
                catch (Exception ex)
                {
                    AssociatedVM.ShowResultMessage(MessageSource.InvalidLicenseError, ex.Message);
                    // log
                    CrashLogger.WriteToFile("Cannot load license file ", ex);
                }
            }
            if (AssociatedVMSuccess)
            {
                AssociatedVM.ShowResultMessage(MessageSource.SucessfulEnumerationError, OBBEBEX.UI.Constants.SuccessLicense.KnowledgeInstalled);
            }
        }

        /// <summary>
        /// Throws on an unreadable file, invalid Base64 or any failed licence check, and each
        /// caller catches this per file.
        /// </summary>
        public void ImportLicenseFile(string file)
        {
            var content = File.ReadAllText(file);
            var buff = System.Convert.FromBase64String(content);
            var enc = System.Text.Encoding.UTF8;
            var result = enc.GetString(buff);
            var base64package = new DeactivationRecord(result);
            // A record that matches the machine name and the current user permit installs an empty
            // licence and returns before any response checks.
            if (base64package.Matches(Environment.MachineName, Knowledge.CurrentLicence.UserPermit))
            {
                Knowledge.CurrentLicence = new Licence(string.Empty);
                return;
            }

            var aenpfull = new ServiceStatusResponse(result);
            // A response flagged not authorised throws the date message. One that is simply not
            // authorised throws the not-activated message.
            if (aenpfull.IsNotAuthorised)
            {
                throw new Exception(OBBEBEX.Exceptions.MemorizedUserAccountSecurityCredentialsResource.AVCSDate);
            }

            if (!aenpfull.IsAuthorised)
            {
                throw new Exception(OBBEBEX.Exceptions.MemorizedUserAccountSecurityCredentialsResource.AVCSNotActivated);
            }

            // Nothing is stored if the AKY licence is not activated or is out of date.
            var body = new Licence(aenpfull.AKY);
            if (!body.IsActivated)
            {
                throw new Exception(OBBEBEX.Exceptions.MemorizedMemberResource.AVCSAKYIsInvalid);
            }

            if (body.LicenceExpiry == OBBEBEX.Enums.Expiry.OutOfDate)
            {
                throw new Exception(OBBEBEX.Exceptions.MemorizedMemberResource.AVCSAccessLicenseExpired);
            }

            // From here the licence is committed, and the vessel titles are saved even if the
            // permit step below fails.
            Knowledge.CurrentLicence = body;
            RouteSettingsPage.SaveTitles(aenpfull.VesselName, aenpfull.ImoNumber);
            bool u = false;
            // Permits are stored, encrypted and applied only when present. A failure is logged as
            // critical without failing the import and leaves u false.
            if (!string.IsNullOrWhiteSpace(aenpfull.AenpPermits))
            {
                try
                {
                    FileSyncer.CreateDefault().StoreContent(Knowledge.AenpStore,
                        aenpfull.AenpLastUpdated ?? DateTime.UtcNow,
                        aenpfull.AenpPermits);

                    OBBEBEX.Storage.FileStore.EncryptDirectoryStructure(Knowledge.AenpStore.RootPath, Knowledge.AENPFolders,
                        OBBEBEX.Encryption.EncryptionConstants.EncryptionModeCheckSelectedFiles);
                    Knowledge.ApplyPermits();
                    u = true;
                }
                catch (Exception ex)
                {
                    CrashLogger.LogCritical("Unable to write AENP update: ", ex);
                }
            }

            // Notifies listeners only when permits were applied and the current licence shares the
            // key of the one imported here. The single & evaluates both operands.
            if (Licence.AreSameKey(Knowledge.CurrentLicence, body) & u) Knowledge.NotifyLicenceChanged();
        }
        #endregion
    }
}
