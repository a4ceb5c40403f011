/*
 * Builds an exchange set on disk from cell editions gathered through LoadCellsFromDirectory,
 * AddEditionFromPath or Process, with optional permits set beforehand. BuildAsync is the final
 * call: it prepares the destination, checks free space, copies each cell's chosen editions under
 * ENC_ROOT, then writes the catalogue, the record file and certificates for encrypted providers,
 * permits and licence files. Adding cells is serialized on cellsLock, and directory setup is
 * guarded by a double-checked flag. On cancellation the partly written set is deleted and held
 * packages are disposed; progress goes to an optional IProgress sink.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Routing {
    internal class ExchangeSetBuilder : IEntryProcessor {
        /// <summary>
        /// Convenience constructor with no progress sink, CancellationToken.None (so no
        /// cancellation check ever fires), a new LogWriter, and Tabulated mode by default.
        /// </summary>
        public ExchangeSetBuilder (
            Catalog catalog ,
            VersionedFileStore supplementsStore ,
            string destinationDirectory ,
            ResponseMode mode = ResponseMode.Tabulated
            ) : this (catalog , supplementsStore , destinationDirectory , mode , null , CancellationToken.None , new LogWriter ()) { }

        private Catalog TheCatalogue { get; set; }
        private VersionedFileStore SupplementsStore { get; set; }
        readonly IProgress<ProgressReport> progress;
        readonly CancellationToken cancellationToken;
        readonly LogWriter log;
        /// <summary>
        /// Any nonzero value adds an update-number folder level in CopyEditionAsync; it is also
        /// passed to CatalogWriter.
        /// </summary>
        public ToggleState2 FormatOptions { get; set; }
        /// <summary>
        /// When Selected, BuildAsync writes an extra file under DOC; the value is also passed to
        /// FixedWidthRecord.
        /// </summary>
        public SelectionState Type { get; set; }
        /// <summary>
        /// When true, WritePermits also writes a permit filtered down to the cells in this set
        /// under ENC_ROOT/PERMITS.
        /// </summary>
        public bool ExportPartialPermits { get; set; } = true;

        /// <summary>
        /// Set only after setup succeeds; it is read outside the lock as a fast path.
        /// </summary>
        bool outputDirectoryCreated;
        ResponseMode mode;
        readonly string destinationDirectory;
        /// <summary>
        /// One tracker per distinct cell name, changed only under cellsLock while adding.
        /// </summary>
        internal List<CellUpdateTracker> cells = new List<CellUpdateTracker> ();
        object directoryLock = new object ();
        /// <summary>
        /// Replaced wholesale by SetPermits; while empty, WritePermits writes nothing.
        /// </summary>
        IEnumerable<IPackageInfo> permits = new List<IPackageInfo> ();
        object cellsLock = new object ();
        /// <summary>
        /// Packages from Process stay open until the copy phase ends or the build is cancelled,
        /// because their files are read while copying.
        /// </summary>
        List<InstalledPackage> installedPackages = new List<InstalledPackage> ();
        /// <summary>
        /// Used only as the total in progress reports sent while adding cells.
        /// </summary>
        int editionNumber;

        public ExchangeSetBuilder (
            Catalog catalog ,
            VersionedFileStore supplementsStore ,
            string destinationDirectory ,
            ResponseMode mode ,
            IProgress<ProgressReport> progress ,
            CancellationToken cancellationToken ,
            LogWriter log
            ) {
            this.destinationDirectory = destinationDirectory;
            this.cancellationToken = cancellationToken;
            TheCatalogue = catalog;
            SupplementsStore = supplementsStore;
            this.progress = progress;
            this.log = log;
            this.mode = mode;
        }

        /// <summary>
        /// Double-checked locking: the flag is tested outside and inside the lock, so concurrent
        /// callers prepare the directory once.
        /// </summary>
        public void CreateOutputDirectory () {
            if (!outputDirectoryCreated) {
                lock (directoryLock) {
                    if (!outputDirectoryCreated) {
                        // In Tabulated mode, existing exchange-set content is removed first; a
                        // failed delete step makes the helper return false and aborts setup here.
                        if (mode == ResponseMode.Tabulated && !DeleteExistingExchangeSet (destinationDirectory , cancellationToken)) {
                            throw new Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException ("Cannot have duplicate update cells in PRIVATE distribution. (WEEK NOT SET)");
                        }
                        // After clean-up, a remaining ENC_ROOT, DOCUMENTS, CATALOG.031 or
                        // ReadMe.htm makes the folder count as an exchange set and stops setup.
                        if (IsExchangeSetDirectory (destinationDirectory)) {
                            throw new Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException ("Destination dir is not a valid exchange set folder, try PRIVAT");
                        }
                        Directory.CreateDirectory (destinationDirectory);
                        // Set only after CreateDirectory returns, so an exception leaves the flag
                        // false and a later call retries.
                        outputDirectoryCreated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Tests whether the directory already holds an exchange set
        /// </summary>
        /// <param name="path">Directory to be tested</param>
        /// <returns>True if the directory looks like an exchange set</returns>
        public static bool IsExchangeSetDirectory (string path) {
            // A null or empty path, or a directory that does not exist, is not an exchange set.
            if (string.IsNullOrEmpty (path)) {
                return false;
            }
            DirectoryInfo directory = new DirectoryInfo (path);
            if (!directory.Exists) {
                return false;
            }
            // The tested directory being named ENC_ROOT itself is enough; the name comparison
            // ignores case.
            if (string.Equals (directory.Name , "ENC_ROOT" , StringComparison.InvariantCultureIgnoreCase)) {
                return true;
            }
            var subdirectories = directory.GetDirectories ();
            // Any of an ENC_ROOT or DOCUMENTS subfolder or a CATALOG.031 file gives true;
            // otherwise ReadMe.htm alone decides. For example, a folder holding only ReadMe.htm
            // gives true, and an empty folder gives false.
            if (!subdirectories.Any (subdirectory => string.Equals (subdirectory.Name , "ENC_ROOT" , StringComparison.InvariantCultureIgnoreCase))
                && !subdirectories.Any (subdirectory => string.Equals (subdirectory.Name , "DOCUMENTS" , StringComparison.InvariantCultureIgnoreCase))
                && !directory.GetFiles ().Any (file => string.Equals (file.Name , "CATALOG.031" , StringComparison.InvariantCultureIgnoreCase))) {
                return directory.GetFiles ().Any (file => string.Equals (file.Name , "ReadMe.htm" , StringComparison.InvariantCultureIgnoreCase));
            }
            return true;
        }

        public void LoadCellsFromDirectory (string path) {
            cancellationToken.ThrowIfCancellationRequested ();
            ReportProgress (ProgressReport.ProgressState.Idle);
            // Walks the tree depth-first with an explicit stack instead of recursion; cancellation
            // is checked per entry, so cells added before a cancel stay in place.
            Stack<string> pending = new Stack<string> ();
            pending.Push (path);
            while (pending.Any ()) {
                foreach (FileSystemInfo entry in new DirectoryInfo (pending.Pop ()).EnumerateFileSystemInfos ("*" , SearchOption.TopDirectoryOnly)) {
                    cancellationToken.ThrowIfCancellationRequested ();
                    switch (entry) {
                        case DirectoryInfo _:
                            pending.Push (entry.FullName);
                            break;
                        case FileInfo _:
                            // The comparison ignores case, so ".CEL" matches too.
                            if (string.Compare (entry.Extension , ".cel" , StringComparison.InvariantCultureIgnoreCase) == 0) {
                                // The add result is ignored, so cells a tracker rejects are
                                // skipped without notice.
                                AddEditionFromPath (CellInfo.LoadCell (entry.FullName));
                            }
                            break;
                    }
                }
            }
        }

        public void SetPermits (IEnumerable<IPackageInfo> packages) {
            // Only the reference is kept; the sequence is enumerated in WritePermits, so a lazy
            // sequence is evaluated at build time.
            permits = packages;
        }

        /// <summary>
        /// Add a file to the creator
        /// </summary>
        /// <param name="path">Filepath as string</param>
        /// <returns>True if the cell was added</returns>
        internal bool AddEditionFromPath (string path) {
            // Loads the cell from disk and hands it to the CellInfo overload.
            return AddEditionFromPath (CellInfo.LoadCell (path));
        }

        /// <summary>
        /// Add a cell to the creator for inclusion in the export
        /// </summary>
        /// <param name="cell"></param>
        /// <returns>True if the cell was added</returns>
        public bool AddEditionFromPath (CellInfo cell) {
            cancellationToken.ThrowIfCancellationRequested ();
            CellUpdateTracker existing;
            bool added;
            // Lookup and insert happen under one lock, so two concurrent adds of the same name
            // cannot create two trackers. Names are matched with ==, which is case-sensitive.
            lock (cellsLock) {
                existing = cells.FirstOrDefault (tracker => tracker.CellName == cell.CellName);
                if (existing != null) {
                    // Edition 0 marks a withdrawal and takes the edition of the tracker's first
                    // version; for example, with edition 5 tracked, an incoming edition 0 becomes
                    // a withdrawal of edition 5, and TryAddCell then decides.
                    if (cell.EditionNumber == 0) {
                        cell.IsWithdrawal = true;
                        cell.EditionNumber = existing.Versions.First ().EditionNumber;
                    }
                    added = existing.TryAddCell (cell);
                } else {
                    // A new tracker joins cells only if it accepts its first cell.
                    var tracker = new CellUpdateTracker (cell.CellName , TheCatalogue);
                    if (tracker.TryAddCell (cell)) {
                        // The count is taken before the new tracker is appended, so it leaves out
                        // this cell.
                        ReportProgress (ProgressReport.ProgressState.Idle , cells.SelectMany (item => item.Versions).Count () , editionNumber , cell.CellName);
                        cells.Add (tracker);
                        added = true;
                    } else {
                        added = false;
                    }
                }
            }
            return added;
        }

        public void SetEditionNumber (int value) {
            editionNumber = value;
        }

        public async Task<WarningLog> BuildAsync () {
            // An empty set fails before anything on disk is touched.
            if (!cells.Any ()) {
                throw new Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException ("Not cells to export");
            }

            var warnings = new WarningLog ();
            // Collected before any copying: one entry per tracker that is not discoverable.
            GetWarnings ().ToList ().ForEach (warnings.AddWarning);

            CreateOutputDirectory ();

            cancellationToken.ThrowIfCancellationRequested ();

            if (!HasSufficientFreeSpace ()) {
                // Bytes become whole megabytes by integer division; for example, 31,457,280 bytes
                // gives 30.
                var requiredMegabytes = GetRequiredSpace () / 1048576;
                throw new Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException ("The output directory has insufficient free space (" + requiredMegabytes + "MB required)");
            }

            // Counts every version, including those of non-discoverable cells, where
            // SelectEditions may choose fewer, so done can finish below total.
            int total = cells.SelectMany (cell => cell.Versions).Count ();

            try {
                ReportProgress (ProgressReport.ProgressState.Reading , 0 , total , "");
                int done = 0;
                foreach (var cell in cells) {
                    // Discoverable cells copy every version; the others copy only the run picked
                    // by SelectEditions.
                    IEnumerable<CellInfo> editions = cell.IsDiscoverable ? cell.Versions : SelectEditions (cell);
                    foreach (var edition in editions) {
                        cancellationToken.ThrowIfCancellationRequested ();

                        // Editions are copied one at a time; ConfigureAwait(false) keeps the
                        // continuation off any captured context.
                        await CopyEditionAsync (edition).ConfigureAwait (false);
                        log.WriteCellSection (edition);
                        ReportProgress (ProgressReport.ProgressState.Reading , ++done , total , "");
                    }
                }
                // Packages are released only once all edition files have been read from them.
                DisposeInstalledPackages ();

                // The writing phase reports steps 0 to 3 out of 3.
                ReportProgress (ProgressReport.ProgressState.Writing , 0 , 3);

                cancellationToken.ThrowIfCancellationRequested ();
                if (Type == SelectionState.Selected) {
                    Directory.CreateDirectory (Path.Combine (destinationDirectory , "DOC"));
                    File.WriteAllText (Path.Combine (destinationDirectory , "DOC" , "_DONTMAKEUSEOFMEPLEASE") , "Why did you end up here?, drink some tea and play Frets on Fire");
                }

                ReportProgress (ProgressReport.ProgressState.Writing , 1 , 3);

                cancellationToken.ThrowIfCancellationRequested ();
                WriteCatalogue ();

                ReportProgress (ProgressReport.ProgressState.Writing , 2 , 3);

                cancellationToken.ThrowIfCancellationRequested ();
                // The record file and the IHO certificates are written only when the catalogue's
                // provider is encrypted.
                if (TheCatalogue.Provider.Encrypted) {
                    WriteRecordFile ();
                }

                ReportProgress (ProgressReport.ProgressState.Writing , 3 , 3);

                if (TheCatalogue.Provider.Encrypted) {
                    WriteIhoCertificates ();
                }

                WritePermits ();

                CopyLicenceFiles ();

                ReportProgress (ProgressReport.ProgressState.Complete , done , 0);
            } catch (OperationCanceledException) {
                ReportProgress (ProgressReport.ProgressState.Verifying);
                var cleaned = DeleteExistingExchangeSet (destinationDirectory , CancellationToken.None);
                DisposeInstalledPackages ();
                throw;
            }
            return warnings;
        }

        /// <summary>
        /// Takes the highest edition number, keeps that edition's versions, groups adjacent
        /// versions whose update number rises by one, and returns the first group that starts with
        /// a base. For example, updates 0 (base), 1, 2, 4 give groups [0,1,2] and [4], so 0 to 2
        /// are returned; with no group starting at a base, nothing is returned.
        /// </summary>
        IEnumerable<CellInfo> SelectEditions (CellUpdateTracker cell) {
            var latestEdition = cell.Versions.Max (edition => edition.EditionNumber);
            var latestEditions = cell.Versions.Where (edition => edition.EditionNumber == latestEdition);
            IEnumerable<CellInfo> chain = GeneralExtensions2.ChunkWhile (latestEditions , (previous , next) => next.UpdateNumber == previous.UpdateNumber + 1)
                .FirstOrDefault (run => run.First ().IsBase);
            return chain ?? Enumerable.Empty<CellInfo> ();
        }

        void DisposeInstalledPackages () {
            foreach (var package in installedPackages) {
                package.Dispose ();
            }
            // Clearing makes a second call harmless, as when the cancel path runs after the copy
            // phase has already disposed the packages.
            installedPackages.Clear ();
        }

        IEnumerable<string> GetWarnings () {
            // Yields lazily, one line per non-discoverable tracker; BuildAsync materializes it
            // with ToList.
            foreach (var cell in cells.Where (item => !item.IsDiscoverable)) {
                yield return "v" + cell.CellName + ".";
            }
        }

        /// <summary>
        /// Writes two embedded resources into Supplements, creating the folder first, and logs each
        /// path.
        /// </summary>
        void WriteIhoCertificates () {
            var certificatePath = Path.Combine (destinationDirectory , "Supplements" , "IHO_CRT.DER");
            Directory.CreateDirectory (Path.GetDirectoryName (certificatePath));
            File.WriteAllBytes (certificatePath , ChartResources.IhoCrtData);
            log.AppendMessage (certificatePath);

            var publicKeyPath = Path.Combine (destinationDirectory , "Supplements" , "IHO_Public_Key_Block.gpg");
            File.WriteAllBytes (publicKeyPath , ChartResources.IhoPubData);
            log.AppendMessage (publicKeyPath);
        }

        void ReportProgress (ProgressReport.ProgressState state , int numberDone = 0 , int totalToDo = 0 , string lastFile = "") {
            // Without a sink, every report is a no-op.
            if (progress != null) {
                progress.Report (new ProgressReport () { NumberDone = numberDone , TotalToDo = totalToDo , State = state , LastFile = lastFile });
            }
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first failing step and returns false; items that do
        /// not exist count as success.
        /// </summary>
        bool DeleteExistingExchangeSet (string path , CancellationToken token) {
            token.ThrowIfCancellationRequested ();
            ReportProgress (ProgressReport.ProgressState.Finalizing);
            var success = true;
            success = success && DeleteFile (Path.Combine (path , "ENC_ROOT" , "CATALOG.031"));
            success = success && DeleteDirectory (Path.Combine (path , "DOCUMENTS") , token);

            success = success && DeleteFile (Path.Combine (path , "ReadMe.htm"));
            success = success && DeleteFile (Path.Combine (path , "S57ENC.TXT"));
            success = success && DeleteDirectory (Path.Combine (path , "ENC_ROOT") , token);
            success = success && DeleteDirectory (Path.Combine (path , "Supplements") , token);

            return success;
        }

        /// <summary>
        /// Deletes files one by one through a depth-first walk, then removes the tree recursively.
        /// Any exception, including cancellation or an access error rethrown by DeleteFile, makes
        /// it return false.
        /// </summary>
        bool DeleteDirectory (string path , CancellationToken token) {
            if (!Directory.Exists (path)) {
                return true;
            }
            try {
                var pending = new Stack<string> ();
                pending.Push (path);
                while (pending.Any ()) {
                    var directory = new DirectoryInfo (pending.Pop ());
                    if (directory.Exists) {
                        foreach (FileSystemInfo entry in directory.EnumerateFileSystemInfos ("*" , SearchOption.TopDirectoryOnly)) {
                            token.ThrowIfCancellationRequested ();
                            switch (entry) {
                                case DirectoryInfo _:
                                    pending.Push (entry.FullName);
                                    break;
                                default:
                                    var deleted = DeleteFile (entry.FullName);
                                    break;
                            }
                        }
                    }
                }
                Directory.Delete (path , true);
                while (File.Exists (path)) {
                    Thread.SpinWait (100);
                }
                return true;
            } catch (System.Exception) {
                return false;
            }
        }

        /// <summary>
        /// A missing file counts as success. After deleting, it spins until the file is gone;
        /// access errors propagate, and any other failure returns false.
        /// </summary>
        bool DeleteFile (string path) {
            try {
                if (File.Exists (path)) {
                    File.Delete (path);
                }
                while (File.Exists (path)) {
                    Thread.SpinWait (100);
                }
                return true;
            } catch (UnauthorizedAccessException) {
                throw;
            } catch (System.Exception) {
                return false;
            }
        }

        /// <summary>
        /// Lays files out as ENC_ROOT/country/cell/edition, plus an update folder when
        /// FormatOptions is nonzero. For example, country GB, cell GB123, edition 4, update 2 gives
        /// ENC_ROOT/GB/GB123/4/2.
        /// </summary>
        async Task CopyEditionAsync (CellInfo edition) {
            cancellationToken.ThrowIfCancellationRequested ();
            string editionDirectory;
            if (FormatOptions != 0) {
                editionDirectory = Path.Combine (destinationDirectory , "ENC_ROOT" , edition.CountryCode , edition.CellName , edition.EditionNumber.ToString () , edition.UpdateNumber.ToString ());
            } else {
                editionDirectory = Path.Combine (destinationDirectory , "ENC_ROOT" , edition.CountryCode , edition.CellName , edition.EditionNumber.ToString ());
            }
            if (!Directory.Exists (editionDirectory)) {
                Directory.CreateDirectory (editionDirectory);
            }

            foreach (var file in edition.FilePaths) {
                // Only the file name is kept, so same-named sources from different folders land on
                // the same destination.
                var destination = Path.Combine (editionDirectory , Path.GetFileName (file));
                await CopyFileAsync (file , destination).ConfigureAwait (false);
            }
        }

        async Task CopyFileAsync (string sourcePath , string destinationPath) {
            var directory = Path.GetDirectoryName (destinationPath);
            if (!Directory.Exists (directory)) {
                Directory.CreateDirectory (directory);
            }

            using (var source = new FileStream (sourcePath , FileMode.Open , FileAccess.Read)) {
                // FileMode.Create truncates an existing destination before copying.
                using (var destination = new FileStream (destinationPath , FileMode.Create , FileAccess.Write)) {
                    await source.CopyToAsync (destination);
                }
            }
        }

        void WriteCatalogue () {
            // Any failure is wrapped in ExchangeSetCreationException with the original as inner
            // exception.
            try {
                var cataloguePath = Path.Combine (destinationDirectory , "ENC_ROOT" , "CATALOG.031");
                var writer = new CatalogWriter ();
                writer.WriteCatalog (cataloguePath , cells , TheCatalogue , FormatOptions);
                log.AppendMessage (cataloguePath);
            } catch (System.Exception exception) {
                throw new Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException ("Catalogue creation failed." , exception);
            }
        }

        void WriteRecordFile () {
            try {
                // FixedWidthRecord chooses its own output path under the destination.
                var record = new FixedWidthRecord (TheCatalogue , Type);
                var outputPath = record.GetOutputPath (destinationDirectory);
                record.WriteToFile (outputPath);
                log.AppendMessage (outputPath);
            } catch (System.Exception exception) {
                throw new Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException ("CRC Failure" , exception);
            }
        }

        void WritePermits () {
            try {
                if (permits.Any ()) {
                    foreach (IPackageInfo package in permits) {
                        // A package without permit text is logged as MISSING, and no file is
                        // written for it.
                        if (string.IsNullOrEmpty (package.PermitTxt)) {
                            log.AppendFormatLine (package.Name , "MISSING");
                        } else {
                            // The folder name is the package name in upper case, sanitized for the
                            // file system.
                            var permitDirectory = Path.Combine (destinationDirectory , "DOC" , "PERMIT" , FileSystemHelper.SanitizeFileName (package.Name.ToUpperInvariant ()));
                            Directory.CreateDirectory (permitDirectory);
                            File.WriteAllText (Path.Combine (permitDirectory , "PERMIT.TXT") , package.PermitTxt);
                            log.AppendFormatLine (package.Name , "ADDED");

                            if (ExportPartialPermits) {
                                var allowedCellNames = cells.Select (cell => cell.CellName).Distinct ();
                                var partialPermitDirectory = Path.Combine (destinationDirectory , "ENC_ROOT" , "PERMITS" , FileSystemHelper.SanitizeFileName (package.Name.ToUpperInvariant ()));

                                var report = PermitReport.FromText (package.PermitTxt);
                                // Keeps first-block lines whose cell is in this set, matched
                                // case-sensitively, plus any DUMMY line in any case. For example,
                                // a permit for A, B, C with cells A and C keeps A, C and DUMMY.
                                var allowedLines = report.FirstBlockLines.Where (line => allowedCellNames.Contains (line.CellName) || line.CellName.Equals ("DUMMY" , StringComparison.InvariantCultureIgnoreCase)).ToList ();
                                report.LoadFirstBlock (allowedLines);
                                Directory.CreateDirectory (partialPermitDirectory);
                                File.WriteAllText (Path.Combine (partialPermitDirectory , "PERMIT.TXT") , report.BuildText ());
                            }
                        }
                    }
                }
            } catch (System.Exception exception) {
                throw new Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException ("Permit failure." , exception);
            }
        }

        void CopyLicenceFiles () {
            // Both licence files come from the supplements store into DOC.
            CopySupplementFile ("License.txt" , "DOC/License.txt");
            CopySupplementFile ("Distributor_License.txt" , "DOC/Distributor_License.txt");
        }

        void CopySupplementFile (string name , string relativeDestination) {
            try {
                var destination = Path.Combine (destinationDirectory , relativeDestination);
                Directory.CreateDirectory (Path.GetDirectoryName (destination));
                // A missing entry becomes a FileNotFoundException, which the catch below wraps
                // with the file name and target.
                if (!SupplementsStore.Contains (name)) {
                    throw new System.IO.FileNotFoundException ("Cannot locate embedded supplementary support file: " + name);
                }

                var source = SupplementsStore.Open (name);

                using (var output = File.OpenWrite (destination)) {
                    source.CopyTo (output);
                }
            } catch (System.Exception exception) {
                throw new Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException ("Failure copying : " + name + " to " + relativeDestination , exception);
            }
        }

        bool HasSufficientFreeSpace () {
            var directory = new DirectoryInfo (destinationDirectory);
            long? freeSpace;
            freeSpace = null;
            var root = directory.Root.ToString ();
            // Matches the destination's root against ready drives, ignoring case; if no drive
            // matches, the check is skipped.
            foreach (var drive in DriveInfo.GetDrives ().Where (item => item.IsReady)) {
                if (string.Compare (drive.Name , root , StringComparison.InvariantCultureIgnoreCase) == 0) {
                    freeSpace = drive.TotalFreeSpace;
                }
            }

            if (freeSpace.HasValue) {
                var required = GetRequiredSpace ();
                // Requires strictly more free bytes than GetRequiredSpace returns.
                return freeSpace.GetValueOrDefault () > required & freeSpace.HasValue;
            }
            // With no matching drive, free space is unknown and the build goes ahead.
            return true;
        }

        long GetRequiredSpace () {
            // A margin of 20,971,520 bytes (20 × 1,048,576) plus the size of every source file of
            // every tracked version; each file is stat'ed on every call.
            return 20971520 + cells.SelectMany (cell => cell.Versions).SelectMany (edition => edition.FilePaths).Sum (file => new FileInfo (file).Length);
        }

        /// <summary>
        /// The package stays open because its files are copied later. It is tracked for disposal
        /// whether or not the cell is accepted.
        /// </summary>
        public void Process (InstalledPackage package) {
            package.DisposeAfterInstallation = false;
            var added = AddEditionFromPath (CellInfo.LoadFromSource (package));
            installedPackages.Add (package);
        }
    }
}
