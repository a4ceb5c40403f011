/*
 * Checks a web service for data updates, downloads them to a timestamped temp folder and has a COM
 * updater apply them, tracking licence state from an injected data source. CheckForUpdatesAsync
 * fills the update list, DownloadUpdatesAsync sets the working directory and writes files into it,
 * and ApplyUpdatesAsync reads from that directory, so they must run in that order. Each async
 * entry point runs its blocking work on a fresh two-slot LimitedTaskScheduler that is disposed
 * after the await. COM objects are created and released inside the same task.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Routing {
    internal partial class UpdateService
    {
        #region Methods

        /// <summary>
        /// Both lists start empty, so UpdatesAvailable and IsUpdateListCurrent work before any
        /// fetch, and an empty update list counts as current.
        /// </summary>
        public UpdateService(IDataSource dataSource)
        {
            Updates=new List<UpdateEntry>();
            Licences=new List<LicenceEntry>();
            this.dataSource=dataSource;
        }

        #endregion


        #region Properties

        public bool UpdatesAvailable
        {
            get { return Updates.Any(); }
        }

        public bool PrirorioInstalled
        {
            get { return Licences.Any(); }
        }

        private bool HasLicencedEntries
        {
            get { return LicencedEntries.Any(); }
        }

        private IList<LicenceEntry> Licences
        {
            get { return licences; }
            set { licences=value; }
        }

        /// <summary>
        /// The filter runs again on each enumeration, so it reflects whatever list Licences holds
        /// at that moment.
        /// </summary>
        private IEnumerable<LicenceEntry> LicencedEntries
        {
            get { return Licences.Where(licence => licence.IsLicenced); }
        }

        private List<UpdateEntry> Updates
        {
            get { return updates; }
            set { updates=value; }
        }
        #endregion

        #region Fields

        private List<UpdateEntry> updates;
        private IList<LicenceEntry> licences;
        /// <summary>
        /// Set only by DownloadUpdatesAsync; DownloadUpdate, CheckWorkingPath and Apply all read
        /// it, so it is null until a download has begun.
        /// </summary>
        private string workingDirectory;
        private IDataSource dataSource;
        #endregion

        /// <summary>
        /// Refreshes the licence list without touching Updates, for example before calling
        /// IsUpdateListCurrent after an apply.
        /// </summary>
        internal void LoadProducts()
        {
            Licences=dataSource.GetAll();
        }

        /// <summary>
        /// Runs synchronously on the scheduler thread and blocks on each HTTP call through Result.
        /// Any failure propagates to CheckForUpdatesAsync and leaves the previous Updates list
        /// unchanged.
        /// </summary>
        private void FetchUpdates()
        {
            PRIRORIO.Updating.Settings settings=new PRIRORIO.Updating.SettingsClass();

            try
            {
                // Licences are reloaded first because IsHandleLicenced filters the fetched entries
                // against them.
                Licences=dataSource.GetAll();


                string var_char=dataSource.Title();

                using(System.Net.Http.HttpClient c=new System.Net.Http.HttpClient())
                {
                    List<UpdateEntry> var_list=new List<UpdateEntry>();

                    // The data source title is posted as the request body; a non-success status
                    // throws before any parsing.
                    var updatesResponse = c.PostAsync(settings.WebServiceURL_GetUpdateInfo, new StringContent(var_char, Encoding.UTF8, ResourceStrings.GetString(4245))).Result;
                    updatesResponse.EnsureSuccessStatusCode();

                    // The response is walked down three nested elements and filtered on one
                    // child's value, compared case-insensitively. A missing element yields null
                    // from Element and makes the chain throw.
                    var var_xelement=XElement.Parse(updatesResponse.Content.ReadAsStringAsync().Result)
                        .Element(ResourceStrings.GetString(4262))
                        .Element(ResourceStrings.GetString(4279))
                        .Elements(ResourceStrings.GetString(4302))
                        .Where(element => string.Equals(element.Element(ResourceStrings.GetString(37740))
                            .Value, ResourceStrings.GetString(450841), StringComparison.InvariantCultureIgnoreCase));

                    foreach(var var_xelementinstance in var_xelement)
                    {
                        var var_update=new UpdateEntry(var_xelementinstance);

                        // Updates for handles with no licensed entry are dropped, so the list
                        // holds only products the user may update.
                        if(IsHandleLicenced(var_update.Handle))
                            var_list.Add(var_update);
                    }

                    // The list is swapped in only after the whole response has been read, so a
                    // partial result is never stored.
                    Updates=var_list;
                }

            }
            finally
            {
                if(settings!=null)
                    Marshal.ReleaseComObject(settings);
            }
        }

        /// <summary>
        /// The fetch starts on its own scheduler, and disposing it after the await keeps the
        /// scheduler alive for the whole run.
        /// </summary>
        public async Task CheckForUpdatesAsync()
        {
            LimitedTaskScheduler var_anonymousscheduler=CreateScheduler();

            using(var_anonymousscheduler)
            {
                await Task.Factory.StartNew(RunFetchUpdates, CancellationToken.None, TaskCreationOptions.None, var_anonymousscheduler);
            }
        }

        private LimitedTaskScheduler CreateScheduler()
        {
            return new LimitedTaskScheduler(2);

        }

        /// <summary>
        /// Each call creates a new working folder under the temp root, named from the current UTC
        /// time, and later steps read from that folder.
        /// </summary>
        public async Task DownloadUpdatesAsync(CancellationToken cancellationToken, IProgress<double> progress=null)
        {
            workingDirectory=Path.Combine(GetWorkingRoot(), DateTime.UtcNow.ToString(ResourceStrings.GetString(450860), CultureInfo.InvariantCulture));
            Directory.CreateDirectory(workingDirectory);

            LimitedTaskScheduler var_anonymousscheduler=CreateScheduler();
            using(var_anonymousscheduler)
            {
                await Task.Factory.StartNew(new Action(() =>
                {
                    PRIRORIO.Updating.Settings set=new PRIRORIO.Updating.SettingsClass();
                    try
                    {
                        var var_list=Updates;
                        int s = var_list.Count;
                        int i = 0;
                        foreach(var var_update in var_list)
                        {
                            // Cancellation is checked only between files, so a download already
                            // running finishes or fails on its own. The token is not passed to
                            // StartNew, so the task starts even if cancellation was requested
                            // beforehand.
                            cancellationToken.ThrowIfCancellationRequested();
                            if(DownloadUpdate(set, var_update))
                            {
                                i++;
                                // Progress counts completed downloads against the list size; with
                                // three updates it reports 0.33, 0.67 and 1.0. The loop body runs
                                // only when the list has entries, so the count is never zero here.
                                if(progress!=null)
                                    progress.Report((double)i / s);
                            }
                        }
                    }

                    finally
                    {
                        Marshal.ReleaseComObject(set);
                    }

                }), CancellationToken.None, TaskCreationOptions.None, var_anonymousscheduler);
            }
        }

        /// <summary>
        /// Needs a prior DownloadUpdatesAsync in the same instance, because Apply reads
        /// workingDirectory.
        /// </summary>
        public async Task ApplyUpdatesAsync(CancellationToken cancellationToken, IProgress<double> progress=null)
        {
            LimitedTaskScheduler var_anonymousscheduler=CreateScheduler();

            using(var_anonymousscheduler)
            {
                await Task.Factory.StartNew(() => Apply(cancellationToken, progress), CancellationToken.None, TaskCreationOptions.None, var_anonymousscheduler);
            }
        }

        /// <summary>
        /// Returns false as soon as an update has no licence with the same handle, or that
        /// licence's week and year lie before the update's target.
        /// </summary>
        internal bool IsUpdateListCurrent()
        {
            foreach(UpdateEntry update in Updates)
            {
                LicenceEntry var_action;
                if((var_action=Licences.FirstOrDefault(licence => licence.Handle==update.Handle))==null)
                    return false;
                
                if(!IsAtLeast(var_action.UpdatedToWeek, var_action.UpdatedToYear, update.ToWeek, update.ToYear))
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Years are compared first and weeks only within the same year. Week 10 of year 5 against
        /// week 50 of year 4 gives true; week 4 against week 5 in the same year gives false.
        /// </summary>
        private bool IsAtLeast(int week, int year, int targetWeek, int targetYear)
        {
            if(year==targetYear)
            {
                return week>=targetWeek;
            }

            return year>=targetYear;
        }

        /// <summary>
        /// The updater validates the folder; its error message is not used, and the thrown
        /// exception names only the path.
        /// </summary>
        private void CheckWorkingPath()
        {
            PRIRORIO.Updating.ApplyDataUpdates var_updatestate=new PRIRORIO.Updating.ApplyDataUpdatesClass();

            try
            {
                string var_errormessage;
                if(!var_updatestate.CheckPath(workingDirectory, out var_errormessage))
                    throw new Exception(string.Format(ResourceStrings.GetString(4323), workingDirectory));
            }
            finally
            {
                Marshal.ReleaseComObject(var_updatestate);
            }
        }

        /// <summary>
        /// Hands the downloaded updates to the updater once the working folder has passed its
        /// check. Its progress reports go to progress, and it is asked to stop at its next report
        /// once cancellation is requested.
        /// </summary>
        private void Apply(CancellationToken cancellationToken, IProgress<double> progress)
        {
            CheckWorkingPath();

            PRIRORIO.Updating.ApplyDataUpdates var_applyupdates=new PRIRORIO.Updating.ApplyDataUpdatesClass();
            // The handler guards nOverall against zero before dividing. It also passes the token's
            // state back through bCancel so the updater can stop midway.
            PRIRORIO.Updating._IApplyDataUpdatesEvents_OnProgressEventHandler var_onprogress=delegate(int nProgress, int nOverall, string sDescription, out bool bCancel)
            {
                if(progress!=null && nOverall>0)
                    progress.Report((double)nProgress / nOverall);
                bCancel=cancellationToken.IsCancellationRequested;
            };

            try
            {
                var_applyupdates.OnProgress+=var_onprogress;
                bool var_applied=var_applyupdates.FromPath(workingDirectory);
                var_applyupdates.OnProgress-=var_onprogress;

                // A cancelled run surfaces as OperationCanceledException rather than the
                // not-applied error below.
                cancellationToken.ThrowIfCancellationRequested();
                if(!var_applied)
                    throw new Exception(string.Format("The updates in {0} were not applied.", workingDirectory));
            }
            finally
            {
                Marshal.ReleaseComObject(var_applyupdates);
            }
        }

        /// <summary>
        /// The updater draws the certificate into a GDI bitmap handle, and FromHbitmap wraps it as
        /// a managed Bitmap.
        /// </summary>
        public async Task<Bitmap> GetCertificateAsync()
        {
            LimitedTaskScheduler var_anonymousscheduler=CreateScheduler();

            using(var_anonymousscheduler)
            {
                return await Task.Factory.StartNew(() =>
                {

                    PRIRORIO.Updating.UpdateState var_updatestate=null;
                    try
                    {
                        var_updatestate=new PRIRORIO.Updating.UpdateStateClass();
                        return Image.FromHbitmap(new IntPtr(var_updatestate.DrawCertificate()));
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(var_updatestate);
                    }
                }, CancellationToken.None, TaskCreationOptions.None, var_anonymousscheduler);

            }
        }

        /// <summary>
        /// Tries up to eleven times, from attempt 0 to 10 inclusive, and sleeps one second after
        /// each failed attempt. Any exception is retried, including a bad file name, and the final
        /// failure is rethrown.
        /// </summary>
        private bool DownloadUpdate(PRIRORIO.Updating.Settings settings, UpdateEntry update)
        {
            int var_MaxRetryAttempts=10;
            TimeSpan var_RetrySleep=TimeSpan.FromSeconds(1);

            for(int var_i=0; var_i<=var_MaxRetryAttempts; var_i++)
            {
                try
                {
                    var url=settings.WebServiceURL_GetUpdateFile+ResourceStrings.GetString(4492)+update.UpdateID;
                    var request=new HttpRequestMessage(HttpMethod.Get, url);
                    using(var m_httpClient=new System.Net.Http.HttpClient())
                    {
                        var response=m_httpClient.SendAsync(request).Result;
                        response.EnsureSuccessStatusCode();

                        IEnumerable<string> disposition;
                        if(response.Content.Headers.TryGetValues(ResourceStrings.GetString(4495), out disposition))
                        {
                            string contentDisposition=disposition.First();
                            // The file name is the text after the first '=' in the header, and
                            // GetFileName strips any directory parts from it.
                            string fileName=Path.GetFileName(contentDisposition.Substring(contentDisposition.IndexOf('=')+1));
                            // The trailing separator keeps a sibling folder whose name only starts
                            // with the working folder's name from passing the StartsWith test
                            // below.
                            string baseDirectory=Path.GetFullPath(workingDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)+Path.DirectorySeparatorChar;
                            string filePath=Path.GetFullPath(Path.Combine(baseDirectory, fileName));
                            if(string.IsNullOrEmpty(fileName)||!filePath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                                throw new InvalidDataException("Invalid update file name.");
                            // FileMode.Create overwrites a file of the same name left by an
                            // earlier attempt.
                            using(var filestream=new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                response.Content.CopyToAsync(filestream).Wait();
                            }
                        }
                    }
                    return true;
                }
                catch
                {
                    if(var_i==var_MaxRetryAttempts) throw;
                    System.Threading.Thread.Sleep(var_RetrySleep);
                }
            }
            return false;

        }

        private string GetWorkingRoot()
        {
            return Path.Combine(Path.GetTempPath(), ResourceStrings.GetString(4534));
        }

        /// <summary>
        /// Builds the label from the oldest coverage among licensed entries, with the year reduced
        /// to two digits. For entries (week 40, year 1230), (week 12, year 1230) and (week 3, year
        /// 1231), the minimum year is 1230 and its lowest week is 12, so the label gets 12 and 30.
        /// </summary>
        public string GetCoverageLabel()
        {
            if(HasLicencedEntries)
                return string.Format(ResourceStrings.GetString(4368), GetMinimumWeek(), GetMinimumYear()%100);
            return ResourceStrings.GetString(4435);
        }

        /// <summary>
        /// Takes the lowest week only among entries in the minimum year, so a lower week in a later
        /// year is ignored.
        /// </summary>
        private int GetMinimumWeek()
        {
            return LicencedEntries.Any() ? LicencedEntries.Where(IsInMinimumYear).Min(licence => licence.UpdatedToWeek) : 0;
        }

        private int GetMinimumYear()
        {
            return LicencedEntries.Any() ? LicencedEntries.Min(licence => licence.UpdatedToYear) : 0;
        }

        private void RunFetchUpdates()
        {
            FetchUpdates();
        }

        /// <summary>
        /// Matches on handle alone; several licence entries with the same handle are all treated
        /// alike.
        /// </summary>
        private bool IsHandleLicenced(int handle)
        {
            return LicencedEntries.Any(licence => licence.Handle==handle);
        }

        private bool IsInMinimumYear(LicenceEntry licence)
        {
            return licence.UpdatedToYear==GetMinimumYear();
        }
    }
}
