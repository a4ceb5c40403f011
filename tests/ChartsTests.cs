using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Xunit;
using Zalvedor.Ucsx.Security;

namespace Routing.Tests
{
    // Shares LicenceService's service-address setting with WeatherTests, so the two don't run at once.
    [Collection("Application folders")]
    public class ChartsTests
    {
        const string HardwareId = "12345ABCDE";

        // A cell permit line as an issuer writes it: name, expiry, two encrypted keys, and the
        // CRC-32 of those 48 characters encrypted with the hardware id.
        static string PermitLine(string cell, DateTime expiry, string hardwareId)
        {
            var cipher = new BlockCipher(hardwareId + hardwareId.Substring(0, 2));
            string key1 = Convert.ToHexString(cipher.Encrypt(new byte[] { 1, 2, 3, 4, 5, 3, 3, 3 }));
            string key2 = Convert.ToHexString(cipher.Encrypt(new byte[] { 6, 7, 8, 9, 10, 3, 3, 3 }));
            string text = cell + expiry.ToString("yyyyMMdd") + key1 + key2;
            byte[] crc = new Crc32Hash().ComputeHash(Encoding.ASCII.GetBytes(text));
            byte[] check = cipher.Encrypt(crc.Concat(new byte[] { 4, 4, 4, 4 }).ToArray());
            return text + Convert.ToHexString(check) + ",0,1,GB,,";
        }

        static CatalogKeyProvider Provider(params string[] lines)
        {
            PermitReport report = PermitReport.FromText(string.Empty);
            report.LoadFirstBlock(lines.Select(line => new PermitLine(line)).ToList());
            return new CatalogKeyProvider(report, HardwareId, 42UL);
        }

        // Only permits issued for this hardware id and still in date open a cell.
        [Fact]
        public void CellPermitsOpenOnlyTheirOwnCellsWhileInDate()
        {
            string tampered = PermitLine("GB100003", DateTime.UtcNow.AddYears(1), HardwareId);
            tampered = tampered.Substring(0, 20) + (tampered[20] == '0' ? '1' : '0') + tampered.Substring(21);
            CatalogKeyProvider provider = Provider(
                PermitLine("GB100001", DateTime.UtcNow.AddYears(1), HardwareId),
                PermitLine("GB100002", DateTime.UtcNow.AddYears(-1), HardwareId),
                tampered,
                PermitLine("GB100004", DateTime.UtcNow.AddYears(1), "FFFFFFFFFF"));

            Assert.True(provider.IsValid("GB100001"));
            Assert.NotNull(provider.GetRange("GB100001"));
            Assert.False(provider.IsValid("GB100002"));
            Assert.False(provider.IsValid("GB100003"));
            Assert.Null(provider.GetRange("GB100003"));
            Assert.False(provider.IsValid("GB100004"));
        }

        class CountingSource : TextSource
        {
            public int Calls;
            public bool Fail;

            public override Task<TextResult> RunAsync()
            {
                Calls++;
                if (Fail)
                    throw new InvalidOperationException("server down");
                return Task.FromResult(new TextResult("token" + Calls));
            }
        }

        // Downloads ask for a bearer token; a failed fetch is reported as unavailable and
        // retried on the next request, a fetched token is reused.
        [Fact]
        public async Task TokenIsFetchedOnceAndRetriedAfterAFailure()
        {
            var source = new CountingSource { Fail = true };
            var tokens = new TokenProvider(source);

            await Assert.ThrowsAsync<TokenUnavailableException>(() => tokens.GetTokenAsync());
            Assert.True(tokens.TokenUnavailable);
            Assert.False(tokens.HasSessionID);

            source.Fail = false;
            Assert.Equal("token2", (await tokens.GetTokenAsync()).ToString());
            Assert.Equal("token2", (await tokens.GetTokenAsync()).ToString());
            Assert.Equal(2, source.Calls);
            Assert.False(tokens.TokenUnavailable);
        }

        // A catalogue update names the cells it changes; the stored catalogue is merged
        // with it, replacing one cell and changing attributes of another, the rest untouched.
        [Fact]
        public void CatalogueUpdateIsMergedIntoTheStoredCatalogue()
        {
            var source = new XmlDocument();
            source.LoadXml("<Catalog><Cell id='1' ed='1'/><Cell id='2' ed='1'><Note/></Cell><Cell id='3' ed='1'/></Catalog>");
            var update = new XmlDocument();
            update.LoadXml("<Catalog xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:u='http://lorvevel.net/adprogs'>"
                + "<Cell u:Command='Remove' u:Locator=\"xpredicate(@id='2')\" id='2' ed='3'/>"
                + "<Cell u:Command='Attributes' u:Locator=\"xpredicate(@id='1')\" ed='2'/>"
                + "</Catalog>");

            XmlDocument merged = DocumentTree.Transform(source, update);

            Assert.Equal("2", merged.SelectSingleNode("/Catalog/Cell[@id='1']/@ed").Value);
            Assert.Equal("3", merged.SelectSingleNode("/Catalog/Cell[@id='2']/@ed").Value);
            Assert.Null(merged.SelectSingleNode("/Catalog/Cell[@id='2']/Note"));
            Assert.Equal("1", merged.SelectSingleNode("/Catalog/Cell[@id='3']/@ed").Value);
            Assert.Equal(3, merged.SelectNodes("/Catalog/Cell").Count);
            Assert.Equal("1", source.SelectSingleNode("/Catalog/Cell[@id='1']/@ed").Value);
        }

        // The update must say which schema it follows; anything else is refused before any change.
        [Fact]
        public void CatalogueUpdateWithoutSchemaDeclarationIsRefused()
        {
            var source = new XmlDocument();
            source.LoadXml("<Catalog/>");
            var update = new XmlDocument();
            update.LoadXml("<Catalog/>");
            Assert.Throws<System.IO.InvalidDataException>(() => DocumentTree.Transform(source, update));
        }

        // A self-closing step that opens no scope (a bare locator, or a command other than
        // Remove or Attributes) leaves the next step at its own level.
        [Fact]
        public void CatalogueUpdateStepsAfterSelfClosingStepsApplyAtTheirLevel()
        {
            var source = new XmlDocument();
            source.LoadXml("<Catalog><Cell id='1' ed='1'/><Cell id='2' ed='1'/><Cell id='3' ed='1'/></Catalog>");
            var update = new XmlDocument();
            update.LoadXml("<Catalog xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:u='http://lorvevel.net/adprogs'>"
                + "<Cell u:Locator=\"xpredicate(@id='3')\"/>"
                + "<Cell u:Command='Keep' u:Locator=\"xpredicate(@id='2')\"/>"
                + "<Cell u:Command='Attributes' u:Locator=\"xpredicate(@id='1')\" ed='2'/>"
                + "</Catalog>");

            XmlDocument merged = DocumentTree.Transform(source, update);

            Assert.Equal("2", merged.SelectSingleNode("/Catalog/Cell[@id='1']/@ed").Value);
        }

        static string HoldingsFile(int version, params XElement[] charts)
        {
            string path = System.IO.Path.GetTempFileName();
            new XElement(ResourceStrings.GetString(373457), new XAttribute(ResourceStrings.GetString(69983), version), charts).Save(path);
            return path;
        }

        // Element and attribute names are the ones the code reads, from the same hidden-string calls.
        static XElement Chart(string name, int edition, int update, string baseIssued = null, bool? withdrawn = null)
        {
            var chart = new XElement(ResourceStrings.GetString(373537),
                new XAttribute(ResourceStrings.GetString(164), name),
                new XAttribute(ResourceStrings.GetString(373557), 50000),
                new XAttribute(ResourceStrings.GetString(373566), edition),
                new XAttribute(ResourceStrings.GetString(373575), update),
                new XAttribute(ResourceStrings.GetString(373584), "2024-05-01T00:00:00Z"),
                new XAttribute(ResourceStrings.GetString(373617), baseIssued ?? " "));
            if (withdrawn.HasValue)
                chart.Add(new XAttribute(ResourceStrings.GetString(373638), withdrawn.Value));
            return chart;
        }

        // The installed-chart list is read from the holdings catalogue; a catalogue of an
        // unknown version is refused.
        [Fact]
        public void HoldingsCatalogueListsInstalledChartsAndRefusesUnknownVersions()
        {
            var catalog = new ChartCatalog(HoldingsFile(2,
                Chart("GB100001", 3, 2, "2023-01-01T00:00:00Z"),
                Chart("GB100002", 1, 0, withdrawn: true)));

            Assert.Equal(new[] { "GB100001", "GB100002" }, catalog.Charts.Select(c => c.CellName));
            CellRecord first = catalog.Charts[0];
            Assert.Equal((3, 2, 50000), (first.Edition, first.Update, first.Scale));
            Assert.Equal(new DateTimeOffset(2023, 1, 1, 0, 0, 0, TimeSpan.Zero), first.BaseIssued);
            Assert.False(first.Withdrawn);
            Assert.Null(catalog.Charts[1].BaseIssued);
            Assert.True(catalog.Charts[1].Withdrawn);

            Assert.Throws<FormatException>(() => new ChartCatalog(HoldingsFile(3)));
        }

        static string NewFolder()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            System.IO.Directory.CreateDirectory(path);
            return path;
        }

        static XElement E(int name, params object[] content)
        {
            return new XElement(ResourceStrings.GetString(name), content);
        }

        // A catalogue cell as the store reads it (element names from the reader's own hidden-string
        // calls), with one base version offered as a plain package of the given size.
        static XElement CatalogueCell(string name, string unit, bool suppressed = false, long packageSize = 0)
        {
            return E(30555, E(11696, name), E(27593, "Cell " + name), E(30564, 50000), E(375335, unit), E(375344, suppressed), E(375316),
                E(375374, E(107901, E(375391, 1), E(375406, 0), E(375423, true),
                    E(375511, E(11696, DataPackageManager.VersionPackageFormat), E(3871, packageSize)))));
        }

        // The primary catalogue saved in the SENC's document store, as the catalogue sync does.
        static PublicationCatalog SaveCatalogue(string senc, params object[] content)
        {
            return SaveCatalogue(senc, false, content);
        }

        static PublicationCatalog SaveCatalogue(string senc, bool encrypted, params object[] content)
        {
            var catalog = new PublicationCatalog(senc);
            var document = new XmlDocument();
            document.LoadXml(new XElement("Catalogue", E(39363, E(22473, ProductGuids.ThirdTypeId), E(11696, "Primary"), E(375547, encrypted)), content).ToString());
            catalog.Store.Save(ProductGuids.ThirdTypeId, document);
            return catalog;
        }

        static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }

        // The manager's constructor starts WPF dispatching and reads the registry, which do not run
        // here; the tests below read only its catalogue and licence.
        static LicenseManager Manager(PublicationCatalog catalog)
        {
            var manager = (LicenseManager)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(LicenseManager));
            SetField(manager, "chartReconciliation", catalog);
            manager.CurrentLicence = new Licence("KEY-1") { UserPermit = "PERMIT-1" };
            manager.CyrotoVersion = "3.1";
            return manager;
        }

        // The catalogue overview lists the primary catalogue's cells with their permit
        // expiry, flags the permits that run out within a month, shows cells with no permit without
        // an expiry, and leaves out suppressed cells and cells of units no longer for sale.
        [Fact]
        public void ReconciliationReportsExpiringAndMissingPermits()
        {
            PublicationCatalog catalog = SaveCatalogue(NewFolder(),
                CatalogueCell("GB100001", "U1"), CatalogueCell("GB100002", "U1"), CatalogueCell("GB100003", "U1"),
                CatalogueCell("GB100004", "U1", suppressed: true), CatalogueCell("GB100005", "U2"),
                E(381775, new XElement("Components", new XAttribute("Item", "U1")), new XElement("Components", new XAttribute("Item", "U2"), new XAttribute("ForSale", false))));
            // Permit files date their expiry in a hidden format; the registry is given its permits
            // as its parser would leave them.
            DateTime soon = DateTime.UtcNow.AddDays(10), later = DateTime.UtcNow.AddYears(1);
            catalog.Permits.Permits.Add(new PermitRegistry.Permit2 { Key = "GB100001", Expiry = soon });
            catalog.Permits.Permits.Add(new PermitRegistry.Permit2 { Key = "GB100002", Expiry = later });
            catalog.Permits.Permits.Add(new PermitRegistry.Permit2 { Key = "GB100004", Expiry = soon });

            // The two-argument constructor also hooks the scheduler, whose WPF timers don't load
            // here; the view model is given its manager as that constructor would.
            var overview = new CatalogueReconciliationViewModel();
            SetField(overview, "m_globals", Manager(catalog));
            overview.LoadCatalogue();

            Assert.False(overview.NoCatalogue);
            Assert.Equal(new[] { "GB100001", "GB100002", "GB100003" }, overview.List.Select(e => e.CellName));
            Assert.Equal(new[] { true, false, false }, overview.List.Select(e => e.IsExpiring));
            Assert.Equal(new DateTimeOffset?[] { soon, later, null }, overview.List.Select(e => e.Expiry));
        }

        static string NewFile(string folder, params string[] path)
        {
            string file = System.IO.Path.Combine(folder, System.IO.Path.Combine(path));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, "x");
            return file;
        }

        // Dropped files are sorted into the import's steps: the exchange set folder named by
        // its CATALOG.031 (its cell files go with it), loose cell files, cell and special permits,
        // and the email update's manifest, whose sequence must follow the last one imported.
        // (Dropped folders and archives are searched with a hidden file pattern, and the exchange
        // set header is read with hidden codes, so CellImporter is not reached here.)
        [Fact]
        public async Task DroppedFilesAreSortedIntoImportSteps()
        {
            string folder = NewFolder();
            string catalogue = NewFile(folder, "ENC_ROOT", "CATALOG.031");
            string setCell = NewFile(folder, "ENC_ROOT", "GB", "GB100001", "1", "GB100001.000");
            string looseCell = NewFile(folder, "loose", "GB200001.000");
            string permits = NewFile(folder, "PERMIT.TXT");
            string special = NewFile(folder, "vessel.pmt");
            string manifest = System.IO.Path.Combine(folder, "version.xml");
            System.IO.File.WriteAllText(manifest, "<version sequence='8'><ExpectedToFullyUpdate>false</ExpectedToFullyUpdate></version>");

            using (var package = new SubmissionPackage(new[] { catalogue, setCell, looseCell, permits, special, manifest }))
            {
                Assert.True(await package.ScanAsync());

                Assert.Equal(new[] { System.IO.Path.GetDirectoryName(catalogue) }, package.Transmittals);
                Assert.Equal(new[] { looseCell }, package.LooseFiles);
                Assert.Equal(new[] { permits }, package.PermitFiles);
                Assert.Equal(new[] { special }, package.SpecialPermitFiles);
                Assert.Equal(8, package.Manifest.Sequence);
                Assert.False(SequenceRules.HasNewerSequence(package, 7));
                Assert.False(SequenceRules.IsUpToDate(package, 7));
                Assert.True(SequenceRules.HasNewerSequence(package, 6));
                Assert.True(SequenceRules.IsUpToDate(package, 8));
            }
        }

        // The exchange set keeps each cell from its latest base on; an older edition is
        // refused, edition 0 of a held cell is its withdrawal, and a cell whose updates have a gap is
        // not complete. (Writing CATALOG.031 names its fields with hidden strings, so BuildAsync
        // stops there on the placeholders.)
        [Fact]
        public void ExchangeSetKeepsEachCellFromItsLatestBase()
        {
            string folder = NewFolder();
            PublicationCatalog catalog = SaveCatalogue(NewFolder(), CatalogueCell("GB100001", "P1001"), CatalogueCell("GB100002", "P1001"));
            var builder = new ExchangeSetBuilder(catalog.GetPrimaryPublication(), null, System.IO.Path.Combine(folder, "out"));
            Func<string, int, int, bool> add = (name, edition, update) =>
                builder.AddEditionFromPath(new CellInfo(folder, name + ".00" + update) { EditionNumber = edition, UpdateNumber = update });

            Assert.True(add("GB100001", 2, 0));
            Assert.True(add("GB100001", 3, 0));
            Assert.True(add("GB100001", 3, 1));
            Assert.False(add("GB100001", 2, 2));
            Assert.True(add("GB100001", 0, 2));
            Assert.True(add("GB100002", 1, 0));
            Assert.True(add("GB100002", 1, 2));

            CellUpdateTracker first = builder.cells.Single(c => c.CellName == "GB100001");
            Assert.Equal(new[] { new MajorMinorVersion(3, 0), new MajorMinorVersion(3, 1), new MajorMinorVersion(3, 2) }, first.Versions.Select(v => v.Version));
            Assert.True(first.Versions.Last().IsWithdrawal);
            Assert.True(first.IsDiscoverable);
            Assert.False(builder.cells.Single(c => c.CellName == "GB100002").IsDiscoverable);
        }

        private sealed class CancelAfterFirstEdition : IProgress<ProgressReport>
        {
            private readonly CancellationTokenSource cancel;
            public CancelAfterFirstEdition(CancellationTokenSource cancel) { this.cancel = cancel; }
            public void Report(ProgressReport report) { if (report.State == ProgressReport.ProgressState.Reading && report.NumberDone == 1) cancel.Cancel(); }
        }

        // An export cancelled while its cells are copied removes the partial exchange set.
        [Fact]
        public async Task CancelledExportRemovesItsPartialOutput()
        {
            string folder = NewFolder();
            NewFile(folder, "GB100001.000");
            NewFile(folder, "GB100002.000");
            string output = System.IO.Path.Combine(folder, "out");
            PublicationCatalog catalog = SaveCatalogue(NewFolder(), CatalogueCell("GB100001", "P1001"), CatalogueCell("GB100002", "P1001"));
            var cancel = new CancellationTokenSource();
            var builder = new ExchangeSetBuilder(catalog.GetPrimaryPublication(), null, output, ResponseMode.Tabulated, new CancelAfterFirstEdition(cancel), cancel.Token, new LogWriter(NewFolder()));
            foreach (string name in new[] { "GB100001", "GB100002" })
                Assert.True(builder.AddEditionFromPath(new CellInfo(folder, name + ".000") { EditionNumber = 1, UpdateNumber = 0, CellFileExtension = ".000" }));

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => builder.BuildAsync());
            Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(output, "ENC_ROOT")));
        }

        // The data protection file's first line gives the provider, date, week, base flag and
        // media numbers of the exchange sets beside it.
        [Fact]
        public void DataProtectionFileGivesTheMediaSet()
        {
            string folder = NewFolder();
            System.IO.File.WriteAllLines(System.IO.Path.Combine(folder, "DATAPROTECTION.INFORMATION"), new[] { "BU 20240215 W07 Base C1D2", "" });

            var info = new ExchangeSetInfo2(folder);

            Assert.Equal(ProductGuids.FourthTypeId, info.Provider);
            Assert.Equal((7, 2024), (info.WeekNumber.Week, info.WeekNumber.Year));
            Assert.True(info.IsBase);
            Assert.Equal((1, 2), (info.CurrentMediaSet, info.NumberOfMediaSets));
            Assert.Empty(info.ExchangeSets);
        }

        // A local chart server on 127.0.0.1: every request is answered with the given package and
        // its MD5 (the one the client checks), whatever path and method the hidden strings name.
        static System.Net.HttpListener ServePackage(byte[] package, byte[] md5, out string address, int[] requests = null)
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            address = "http://127.0.0.1:" + port + "/";
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    System.Net.HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    if (requests != null)
                        Interlocked.Increment(ref requests[0]);
                    context.Response.Headers.Add("Content-MD5", Convert.ToBase64String(md5));
                    context.Response.ContentLength64 = package.Length;
                    await context.Response.OutputStream.WriteAsync(package);
                    context.Response.Close();
                }
            });
            return listener;
        }

        static byte[] ZipOf(string name, byte[] content)
        {
            var buffer = new System.IO.MemoryStream();
            using (var zip = new System.IO.Compression.ZipArchive(buffer, System.IO.Compression.ZipArchiveMode.Create, true))
            using (var entry = zip.CreateEntry(name).Open())
                entry.Write(content);
            return buffer.ToArray();
        }

        // Downloads GB100001's plain package as the chart update does: the storage client is made
        // for the service-address setting (read from the registry on Windows, set here where that
        // read leaves it); the licence token can't be had here, and these requests go without one.
        static Task Download(string senc, long packageSize, string address)
        {
            PublicationCatalog catalog = SaveCatalogue(senc, CatalogueCell("GB100001", "P1001", packageSize: packageSize));
            IRateRecord version = catalog.GetPrimaryPublication().FindPage("GB100001").Items.Single();
            typeof(LicenceService).GetProperty(nameof(LicenceService.AdeptLicensingWebService)).SetValue(null, address);
            var client = new StorageClient(LicenceService.UcsServiceAddress, new LicenseFetcher(Manager(catalog)));
            var paths = new PathResolver(senc);
            var downloader = new UpdateDownloader(client, new DirectoryInstaller(paths), paths.TempDownloadFolder);
            return downloader.DownloadAllAsync(new[] { new PackageItem(version, DataPackageManager.VersionPackageFormat) }, CancellationToken.None, null, null);
        }

        // A cell's package is fetched from the chart server named by the service-address
        // setting, checked against the server's MD5, unpacked and handed to the download folder;
        // the cached package is removed. A package whose MD5 doesn't match is refused and nothing is
        // installed. (The encrypted format's decryptor needs CellArchive, still pending.)
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task CellPackageIsDownloadedCheckedAndInstalled(bool corrupt)
        {
            byte[] cell = Encoding.ASCII.GetBytes("cell data");
            byte[] package = ZipOf("GB100001.000", cell);
            byte[] md5 = System.Security.Cryptography.MD5.HashData(corrupt ? cell : package);
            string senc = NewFolder();
            var paths = new PathResolver(senc);
            using (ServePackage(package, md5, out string address))
            {
                Task download = Download(senc, package.Length, address);

                string installed = System.IO.Path.Combine(paths.TempDownloadFolder, "GB100001", "GB100001.000");
                if (corrupt)
                {
                    await Assert.ThrowsAnyAsync<Exception>(() => download);
                    Assert.False(System.IO.File.Exists(installed));
                }
                else
                {
                    await download;
                    Assert.Equal(cell, System.IO.File.ReadAllBytes(installed));
                }
                Assert.Empty(System.IO.Directory.EnumerateFiles(paths.TempDownloadFolder, "*" + DataPackageManager.VersionPackageFormat, System.IO.SearchOption.AllDirectories));
            }
        }

        // A complete package already in the download cache (from an interrupted run) is checked
        // against the server's MD5 and installed without being fetched again.
        [Fact]
        public async Task CachedPackageIsNotFetchedAgain()
        {
            byte[] cell = Encoding.ASCII.GetBytes("cell data");
            byte[] package = ZipOf("GB100001.000", cell);
            string senc = NewFolder();
            var paths = new PathResolver(senc);
            string cached = System.IO.Path.Combine(paths.TempDownloadFolder, @"SkyScan\HydroSweepDb", "GB100001-" + new MajorMinorVersion(1, 0) + "." + DataPackageManager.VersionPackageFormat);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(cached));
            System.IO.File.WriteAllBytes(cached, package);
            var requests = new int[1];
            using (ServePackage(package, System.Security.Cryptography.MD5.HashData(package), out string address, requests))
            {
                await Download(senc, package.Length, address);
            }

            Assert.Equal(1, requests[0]);
            Assert.Equal(cell, System.IO.File.ReadAllBytes(System.IO.Path.Combine(paths.TempDownloadFolder, "GB100001", "GB100001.000")));
            Assert.False(System.IO.File.Exists(cached));

            // A partly cached package is completed; a server that ignores the range request sends
            // the whole package, which replaces the cached part.
            string partSenc = NewFolder();
            string partCached = System.IO.Path.Combine(partSenc, System.IO.Path.GetRelativePath(senc, cached));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(partCached));
            System.IO.File.WriteAllBytes(partCached, package.Take(package.Length / 2).ToArray());
            using (ServePackage(package, System.Security.Cryptography.MD5.HashData(package), out string partAddress))
                await Download(partSenc, package.Length, partAddress);
            Assert.Equal(cell, System.IO.File.ReadAllBytes(System.IO.Path.Combine(new PathResolver(partSenc).TempDownloadFolder, "GB100001", "GB100001.000")));
        }

        // Reconciling the encrypted catalogue with holdings and permits plans the
        // downloads: a permitted cell that isn't held needs its base version, a selected cell with
        // no permit is reported as a missing licence, and suppressed cells are left out. (Holdings
        // are listed with a hidden file pattern, so this SENC holds none.)
        [Fact]
        public void ReconciliationPlansPermittedCellsAndReportsMissingLicences()
        {
            PublicationCatalog catalog = SaveCatalogue(NewFolder(), true,
                CatalogueCell("GB100001", "P1001"), CatalogueCell("GB100002", "P1001"), CatalogueCell("GB100003", "P1001", suppressed: true));
            foreach (string cell in new[] { "GB100001", "GB100003" })
                catalog.Permits.Permits.Add(new PermitRegistry.Permit2 { Key = cell, ProviderGuidText = "C", Expiry = DateTime.UtcNow.AddYears(1) });

            UpdateReport report = catalog.SelectPublications(OBBEBEX.ChartTask.CreateUpdateAll().GetChartSelection());

            IRateRecord download = Assert.Single(report.UpdatedVersions);
            Assert.Equal(("GB100001", new MajorMinorVersion(1, 0), true), (download.Cell.Name, download.VersionNumber, download.IsBase));
            Assert.Equal(new[] { "GB100002" }, report.MissingLicenses.Select(c => c.Name));
            Assert.Empty(report.UpToDateCells);
        }

        // Charts ordered from the list join the basket as their priced units, the licence
        // period's price is taken from the catalogue, and the order payload names only the charts
        // still included. Prices are shown only where the licence allows it, which this one doesn't.
        [Fact]
        public void PurchaseBasketPricesUnitsAndOrderNamesIncludedCharts()
        {
            PublicationCatalog catalog = SaveCatalogue(NewFolder(),
                E(51295, E(379024, new DateTime(2024, 5, 1, 10, 20, 30).ToString(ResourceStrings.GetString(2829), System.Globalization.CultureInfo.InvariantCulture))),
                CatalogueCell("GB100001", "P1001"), CatalogueCell("GB100002", "P1001"), CatalogueCell("GB200001", "P2001"),
                E(381775, new XElement("Components", new XAttribute("Item", "P1001"), new XAttribute("Price-3", "9.00"), new XAttribute("Price-12", "25.50")),
                    new XElement("Components", new XAttribute("Item", "P2001"), new XAttribute("Price-12", "40.00"))));
            LicenseManager manager = Manager(catalog);
            var messenger = WindowMessenger.Empty;
            bool? tabShown = null;
            var basket = new ChartPurchaseViewModel(manager, messenger, null, null, shown => tabShown = shown);
            // Outlines go to the host through user32, which isn't here (its failure is logged through
            // WPF); the basket runs as with outlines switched off before this order.
            SetField(basket, "showChartOutlines", false);

            basket.SetIncluded("GB100001", true);
            basket.SetIncluded("GB100002", true);
            basket.SetIncluded("GB200001", true);
            basket.SetIncluded("GB200001", false);

            Assert.True(tabShown);
            Assert.Equal(new[] { "P1001", "P2001" }, basket.ChartsForPurchase.Select(c => c.Name));
            Assert.Equal(new[] { true, false }, basket.ChartsForPurchase.Select(c => c.Included));
            Assert.Equal(25.50m, basket.ChartsForPurchase[0].Rrp);
            Assert.Equal(string.Empty, basket.FormattedOrderPrice);

            string payload = LicenseReportService.BuildExtendedReportPayload(Guid.NewGuid(), basket.ChartsForPurchase, new List<XElement>(), manager, catalog.GetPrimaryPublication());

            var order = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            Assert.Equal("PERMIT-1", (string)order.Attribute("userPermit"));
            XElement line = Assert.Single(order.Elements("NunoFile"));
            Assert.Equal(("P1001", true, 12), ((string)line.Attribute("fileName"), (bool)line.Attribute("isPriced"), (int)line.Attribute("updateTime")));
        }

        // An order from a chart task: the reconciliation's missing licences and the permits running
        // out within a month become the suggested order, which is merged into the basket with the
        // task; the order payload carries the task as its metadata.
        [Fact]
        public void TaskOrderSuggestsMissingAndExpiringLicences()
        {
            PublicationCatalog catalog = SaveCatalogue(NewFolder(), true,
                CatalogueCell("GB100001", "P1001"), CatalogueCell("GB100002", "P2001"), CatalogueCell("GB100003", "P3001"),
                E(51295, E(379024, new DateTime(2024, 5, 1, 10, 20, 30).ToString(ResourceStrings.GetString(2829), System.Globalization.CultureInfo.InvariantCulture))),
                E(381775, new[] { "P1001", "P2001", "P3001" }.Select(unit => new XElement("Components", new XAttribute("Item", unit), new XAttribute("Price-12", "10.00")))));
            DateTime soon = DateTime.UtcNow.AddDays(10);
            catalog.Permits.Permits.Add(new PermitRegistry.Permit2 { Key = "GB100002", ProviderGuidText = "C", Expiry = soon });
            catalog.Permits.Permits.Add(new PermitRegistry.Permit2 { Key = "GB100003", ProviderGuidText = "C", Expiry = soon.AddYears(1) });
            var task = new OBBEBEX.ChartTask(EntryFilter.ForAll(), "Dover to Calais");
            UpdateReport report = catalog.SelectPublications(task.GetChartSelection());

            var suggested = new LicenceSummaryBuilder(report, catalog.Permits, PricingConfig.LicencePeriod, task.GetMissingLicenceMode(), catalog.GetPrimaryPublication()).Summaries;
            LicenseManager manager = Manager(catalog);
            var basket = new ChartPurchaseViewModel(manager, WindowMessenger.Empty, null, null, shown => { });
            SetField(basket, "showChartOutlines", false);
            basket.MergeIntoOrder(task.Purpose, suggested);

            Assert.Equal(new[] { ("P1001", ""), ("P2001", soon.ToString("dd'/'MM'/'yy")) }, basket.ChartsForPurchase.Select(c => (c.Name, c.ExpiryString)).OrderBy(c => c.Name));
            var order = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(
                LicenseReportService.BuildExtendedReportPayload(Guid.NewGuid(), basket.ChartsForPurchase, new List<XElement> { task.Purpose }, manager, catalog.GetPrimaryPublication()))));
            Assert.Equal(new[] { "P1001", "P2001" }, order.Elements("NunoFile").Select(f => (string)f.Attribute("fileName")).Order());
            Assert.Equal("Dover to Calais", (string)order.Element("NunoMetadata").Element("ChartTask").Attribute("Name"));
        }

        // A selected export into a fresh folder writes its DOC marker before the catalogue (where
        // the hidden strings stop BuildAsync here), not failing on the missing DOC folder.
        [Fact]
        public async Task SelectedExportIntoFreshFolderWritesItsDocMarker()
        {
            string folder = NewFolder();
            NewFile(folder, "GB100001.000");
            string output = System.IO.Path.Combine(folder, "out");
            PublicationCatalog catalog = SaveCatalogue(NewFolder(), CatalogueCell("GB100001", "P1001"));
            var builder = new ExchangeSetBuilder(catalog.GetPrimaryPublication(), null, output, ResponseMode.Tabulated, null, CancellationToken.None, new LogWriter(NewFolder())) { Type = SelectionState.Selected };
            Assert.True(builder.AddEditionFromPath(new CellInfo(folder, "GB100001.000") { EditionNumber = 1, UpdateNumber = 0, CellFileExtension = ".000" }));

            await Assert.ThrowsAsync<Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException>(() => builder.BuildAsync());
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(output, "DOC", "_DONTMAKEUSEOFMEPLEASE")));
        }
    }
}
