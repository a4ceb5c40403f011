/*
 * Checks online for new permits for an activated licence and keeps a reconciliation summary's busy
 * flag, confidence state and tooltip up to date. UpdateAsync sets Busy, fetches and installs
 * permits, rebuilds the chart reconciliation cache if something was installed, and records the
 * check time. It then refreshes the summary and marks it up to date, and Busy is cleared even when
 * the fetch throws. The folder and dropped-file entry points do nothing.
 */
using System;
using System.Threading.Tasks;

namespace Routing
{
    internal class UpdateCheckCommand : IAsyncItem
    {
        /// <summary>
        /// Supplies the activation state, the Senc value, the current licence key and the chart
        /// reconciliation cache used by UpdateAsync.
        /// </summary>
        private readonly LicenseManager knowledge;
        private readonly ReconciliationSummary associatedVM;
        /// <summary>
        /// Stays null until an update finishes without throwing; failed or unactivated checks leave
        /// the previous value.
        /// </summary>
        private DateTimeOffset? lastChecked;

        public string Name
        {
            get
            {
                return ResourceStrings.GetString(44469);
            }
        }

        public string ErrorDisplayTarget
        {
            get
            {
                return ErrorReport.UpdateErrorTarget;
            }
        }

        public bool Busy
        {
            get
            {
                return AssociatedVM.Busy;
            }
        }

        public LicenseManager Knowledge
        {
            get
            {
                return knowledge;
            }
        }

        public OBBEBEX.Enums.UpdateConfidence UpdateConfidence
        {
            get
            {
                return AssociatedVM.UpdateConfidence;
            }
        }

        public DateTimeOffset? LastChecked
        {
            get
            {
                return lastChecked;
            }
            private set
            {
                lastChecked = value;
            }
        }

        private ReconciliationSummary AssociatedVM
        {
            get
            {
                return associatedVM;
            }
        }

        public UpdateCheckCommand(LicenseManager licenseManager, ReconciliationSummary summary)
        {
            knowledge = licenseManager;
            associatedVM = summary;
        }

        public async Task CheckOnlineAsync()
        {
            // The bool result is dropped here, so callers learn the outcome only through
            // UpdateConfidence and LastChecked.
            await UpdateAsync().ConfigureAwait(false);
        }

        public async Task<bool> UpdateAsync()
        {
            // An unactivated licence fails fast: Busy, LastChecked and the tooltip are left
            // untouched.
            if (!Knowledge.IsActivated)
            {
                AssociatedVM.UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
                return false;
            }
            try
            {
                // Set inside the try so the finally block clears it on every exit path.
                AssociatedVM.Busy = true;
                PermitFetcher fetcher = new PermitFetcher(Knowledge.Senc, Knowledge.CurrentLicence.AKY);
                bool installed = await fetcher.InstallPermitAsync(Knowledge, ProductGuids.ThirdTypeId);
                if (installed)
                {
                    // The cache is rebuilt only when a permit was actually installed.
                    Knowledge.ChartReconciliation.ReinitializeCache();
                }
                // Stored in UTC, while the tooltip below shows local time formatted with a
                // resource format string.
                LastChecked = new DateTimeOffset?(DateTimeOffset.UtcNow);
                AssociatedVM.RefreshSummary();
                AssociatedVM.UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.UpToDate;
                AssociatedVM.ToolTip = ResourceStrings.GetString(459099) + DateTime.Now.ToString(ResourceStrings.GetString(28834));
                // False here still means a successful check with nothing new, so it can't be told
                // apart from failure without reading UpdateConfidence.
                return installed;
            }
            catch (Exception)
            {
                // Any exception is swallowed; the summary is not refreshed and the tooltip keeps
                // its old text.
                AssociatedVM.UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
                return false;
            }
            finally
            {
                AssociatedVM.Busy = false;
            }
        }

        /// <summary>
        /// This command installs no files, so dropped files and folder checks do nothing.
        /// </summary>
        public void HandleDroppedFiles(string[] files)
        {
        }

        public async Task CheckFolderAsync(string folder)
        {
        }
    }
}
