using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Routing.Tests
{
    [Collection("Application folders")]
    public class ShellTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "shell-" + Guid.NewGuid().ToString("N"));

        public ShellTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // A one-page PDF with one text form field ("Name", at most maxLength characters).
        private static void WriteFormPdf(string path, int maxLength)
        {
            var document = new PdfDocument();
            PdfPage page = document.AddPage();
            var field = new PdfDictionary(document);
            field.Elements["/Type"] = new PdfName("/Annot");
            field.Elements["/Subtype"] = new PdfName("/Widget");
            field.Elements["/FT"] = new PdfName("/Tx");
            field.Elements["/T"] = new PdfString("Name");
            field.Elements["/MaxLen"] = new PdfInteger(maxLength);
            field.Elements["/Rect"] = new PdfRectangle(new XRect(50, 50, 200, 20));
            document.Internals.AddObject(field);
            page.Elements["/Annots"] = new PdfArray(document, field.Reference);
            var form = new PdfDictionary(document);
            form.Elements["/Fields"] = new PdfArray(document, field.Reference);
            document.Internals.AddObject(form);
            document.Internals.Catalog.Elements["/AcroForm"] = form.Reference;
            document.Save(path);
        }

        // A route plan template package (.qcpackage): the three files it must hold and the given
        // form pages.
        private string WritePackage(string name, params string[] pages)
        {
            string path = Path.Combine(folder, name + ".qcpackage");
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                string pdf = Path.Combine(folder, "form.pdf");
                WriteFormPdf(pdf, 0);
                foreach (string page in new[] { "Document.pdf" }.Concat(pages))
                {
                    archive.CreateEntryFromFile(pdf, page);
                }
                using (var writer = new StreamWriter(archive.CreateEntry("package.xml").Open()))
                {
                    writer.Write("<" + ResourceStrings.GetString(70501) + " " + ResourceStrings.GetString(39135) + "=\"1\"/>");
                }
                archive.CreateEntry("XSOutput.xml");
            }
            return path;
        }

        // A route plan template is imported into the template folder and selected; a
        // package without a waypoint form page is refused before anything is copied.
        [Fact]
        public void RouteTemplateIsImportedAndSelected()
        {
            string data = Path.Combine(folder, "data");
            var library = new TemplateLibrary(data);

            library.ImportTemplate(WritePackage("Coastal", "TestData_1.pdf", "Sample_1.pdf"));
            Assert.True(File.Exists(Path.Combine(data, "PanTemplates", "Coastal.qcpackage")));
            Assert.Equal("Coastal", library.SelectedTemplate.Name);
            Assert.Single(library.Templates, t => t.Name == "Coastal");

            Assert.ThrowsAny<Exception>(() => library.ImportTemplate(WritePackage("Broken", "Sample_1.pdf")));
            Assert.False(File.Exists(Path.Combine(data, "PanTemplates", "Broken.qcpackage")));
            Assert.Equal("Coastal", library.SelectedTemplate.Name);
        }

        // The download plan of a publication sync takes the packages new to the catalogue
        // (a package changed in place counts as new) and copies the updates only when the old list
        // is wholly kept.
        [Fact]
        public void DownloadPlanTakesNewAndChangedPackages()
        {
            PackageRecord P(string title, long size) => new PackageRecord { Title = title, Location = title + ".zip", Size = size };
            var old = new FileSnapshot(new[] { P("a", 1), P("b", 2) });

            var plan = new DownloadPlan2(old, new FileSnapshot(new[] { P("a", 1), P("b", 3), P("c", 4) }));
            Assert.Equal(new[] { "b", "c" }, plan.Downloads.Select(d => d.Title));
            Assert.False(plan.CopyUpdates);

            plan = new DownloadPlan2(old, new FileSnapshot(new[] { P("a", 1), P("b", 2), P("c", 4) }));
            Assert.Equal(new[] { "c" }, plan.Downloads.Select(d => d.Title));
            Assert.True(plan.CopyUpdates);
        }

        // A dropped deactivation record applies to this machine only when the machine and
        // user it names match (both when it names both, ignoring case); another document never
        // matches, and a record naming neither is refused.
        [Fact]
        public void DeactivationRecordMatchesItsMachineAndUser()
        {
            string Record(string machine, string upn) =>
                "<" + ResourceStrings.GetString(37873) + ">" +
                (machine == null ? "" : "<" + ResourceStrings.GetString(37898) + ">" + machine + "</" + ResourceStrings.GetString(37898) + ">") +
                (upn == null ? "" : "<" + ResourceStrings.GetString(37921) + ">" + upn + "</" + ResourceStrings.GetString(37921) + ">") +
                "</" + ResourceStrings.GetString(37873) + ">";

            var both = new DeactivationRecord(Record("BRIDGE-PC", "mate@ship"));
            Assert.True(both.Matches("bridge-pc", "MATE@ship"));
            Assert.False(both.Matches("bridge-pc", "master@ship"));
            Assert.True(new DeactivationRecord(Record(" BRIDGE-PC ", null)).Matches("BRIDGE-PC", "anyone"));
            Assert.False(new DeactivationRecord("<Licence><Machine>BRIDGE-PC</Machine></Licence>").Matches("BRIDGE-PC", ""));
            Assert.Throws<FormatException>(() => new DeactivationRecord(Record(" ", null)));
        }

        // The route map sheets of the route report. Each waypoint form is filled (text
        // longer than the field spills into a copy of the form), flattened and stacked onto pages
        // of a PDF that a reader opens, with no form left in it.
        [Fact]
        public void RouteSheetsAreFilledFlattenedAndMerged()
        {
            File.WriteAllText(Path.Combine(folder, "package.xml"), "<" + ResourceStrings.GetString(70501) + " " + ResourceStrings.GetString(39135) + "=\"1\"/>");
            File.WriteAllText(Path.Combine(folder, "XSOutput.xml"), "<x/>");
            WriteFormPdf(Path.Combine(folder, "Document.pdf"), 3);
            WriteFormPdf(Path.Combine(folder, "TestData_1.pdf"), 3);
            WriteFormPdf(Path.Combine(folder, "Sample_1.pdf"), 0);

            var merger = new PdfSheetMerger(new DocumentSource(folder));
            byte[] pdf = merger.MergeRecords(new OptionFactory(), new IPackageResolver[] { new OptionFactory(), new OptionFactory() }).Draw();

            using PdfDocument read = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import);
            Assert.True(read.PageCount >= 1);
            Assert.Null(read.Internals.Catalog.Elements["/AcroForm"]);
        }

        // The permits certificate lists the catalogue's publications this machine holds a
        // valid permit for, puts the expired ones under limitations, and is written as a PDF.
        [Fact]
        public void PermitsCertificateListsHeldPublicationsAndIsWritten()
        {
            var paths = new ContentPaths(folder);
            Directory.CreateDirectory(paths.PublicationsPath);
            string Entry(string number) =>
                "<ProductUpdate><Description>" + number + "</Description><Name>Book " + number + "</Name><FilePath>" + number + ".aenp</FilePath><Hash>0</Hash><FileSize>10</FileSize>" +
                "<ProductAttributes><PublicationStatus>current</PublicationStatus></ProductAttributes><LeasedCountries><ISO3166Countries/></LeasedCountries></ProductUpdate>" +
                "<Dataset><Description>" + number + "</Description><ProductAttributes>forsale</ProductAttributes><LicenseConfig><WorldPriceInfo><Currency>GBP</Currency><RRP>1</RRP><Duration><Months>12</Months></Duration></WorldPriceInfo></LicenseConfig></Dataset>";
            File.WriteAllText(paths.CatalogueFile, "<Catalogue><AdmiraltyProductRepo><FileIdentifier>1</FileIdentifier></AdmiraltyProductRepo>" + Entry("NP1") + Entry("NP2") + Entry("NP3") + "</Catalogue>");
            string permits = "{ \"Machines\": { \"M1\": [ { \"CatalogueNumber\": \"NP1\", \"Permit\": \"a\", \"Expiry\": \"2999-01-01T00:00:00Z\" }, { \"CatalogueNumber\": \"NP2\", \"Permit\": \"b\", \"Expiry\": \"2000-01-01T00:00:00Z\" } ] } }";

            var report = new PermitReport2(paths, new ManifestIndex(permits, "M1"), ProductProfile.CreateBaseProfile(), "Vessel", "1234567");
            Assert.Equal(new[] { "NP1" }, report.BooksAndExpiry.Select(b => b.Code));
            Assert.Equal(new[] { "NP2" }, report.LimitationList.Select(b => b.Code));

            string output = Path.Combine(folder, "certificate.pdf");
            new CertificateDocumentBuilder(report).CreateDocument().Save(output);
            using PdfDocument read = PdfReader.Open(output, PdfDocumentOpenMode.Import);
            Assert.Equal(1, read.PageCount);
        }
    

        // The support zip holds the data folder's own files and lists the ones it looked
        // for and did not find; it is written under the help-desk folder.
        [Fact]
        public void SupportZipHoldsTheDataFilesAndListsTheMissingOnes()
        {
            File.WriteAllText(Path.Combine(folder, ResourceStrings.GetString(45622)), "settings");

            string zip = UpdatePathExtensions.CreateArchive(folder, Path.Combine(folder, "senc"), false, false, false, false);

            Assert.StartsWith(Path.Combine(folder, ResourceStrings.GetString(46221)), zip);
            using ZipArchive archive = ZipFile.OpenRead(zip);
            Assert.Contains(archive.Entries, e => e.FullName.EndsWith(ResourceStrings.GetString(45622)));
            using var listing = new StreamReader(archive.GetEntry(ResourceStrings.GetString(46465)).Open());
            string text = listing.ReadToEnd();
            Assert.Contains(ResourceStrings.GetString(45647), text);
            Assert.DoesNotContain(ResourceStrings.GetString(45622), text);
        }

        // A folder brought on disk is checked and its catalogue and publications are
        // copied into the data folder, one progress step each; a folder with two permit files is
        // refused before anything is copied.
        [Fact]
        public void ImportFolderInstallsItsCatalogueAndPublications()
        {
            string source = Path.Combine(folder, "usb");
            Directory.CreateDirectory(Path.Combine(source, "Publications"));
            File.WriteAllText(Path.Combine(source, "Catalogue.xml"), "<Catalogue/>");
            File.WriteAllText(Path.Combine(source, "Publications", "NP100_1.pdf"), "book");
            var paths = new ContentPaths(Path.Combine(folder, "data"));

            var checker = new InstallationChecker(source, paths);
            int steps = 0;
            var installer = new UpdateInstaller(checker, paths, new FileBackedStore(paths.Root), string.Empty, _ => { }, () => steps++, new System.Threading.CancellationTokenSource());
            installer.InstallAsync(false).GetAwaiter().GetResult();

            Assert.Equal("<Catalogue/>", File.ReadAllText(paths.CatalogueFile));
            Assert.True(File.Exists(Path.Combine(paths.PublicationsPath, "NP100_1.pdf")));
            Assert.Equal(installer.CountPendingSteps(), steps);

            // A folder with one permit file: recording the permits is its one progress step.
            string permits = Path.Combine(folder, "permits");
            Directory.CreateDirectory(permits);
            File.WriteAllText(Path.Combine(permits, "Permits.xml"), "<p/>");
            steps = 0;
            installer = new UpdateInstaller(new InstallationChecker(permits, paths), paths, new FileBackedStore(paths.Root), string.Empty, _ => { }, () => steps++, new System.Threading.CancellationTokenSource());
            installer.InstallAsync(false).GetAwaiter().GetResult();
            Assert.Equal(1, steps);

            Directory.CreateDirectory(Path.Combine(source, "a"));
            Directory.CreateDirectory(Path.Combine(source, "b"));
            File.WriteAllText(Path.Combine(source, "a", "Permits.xml"), "<p/>");
            File.WriteAllText(Path.Combine(source, "b", "Permits.xml"), "<p/>");
            checker = new InstallationChecker(source, new ContentPaths(Path.Combine(folder, "other")));
            Assert.False(checker.CanInstall);
            installer = new UpdateInstaller(checker, paths, new FileBackedStore(paths.Root), string.Empty, _ => { }, () => { }, new System.Threading.CancellationTokenSource());
            Assert.Throws<FormatException>(() => installer.InstallAsync(false).GetAwaiter().GetResult());
            Assert.False(Directory.Exists(Path.Combine(folder, "other")));
            // Two dropped folders with one permit file each are refused as well.
            Assert.False(new InstallationChecker(new[] { Path.Combine(source, "a"), Path.Combine(source, "b") }, paths).CanInstall);
        }

        // The publication order sent to the licence service names the licence, the user
        // permit and each publication in the basket, as Base64 of the order XML.
        [Fact]
        public void PublicationOrderPayloadNamesTheLicenceAndEachBook()
        {
            // The manager's constructor starts WPF dispatching, which does not run here; the
            // payload reads only its licence and version.
            var manager = (LicenseManager)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(LicenseManager));
            manager.CurrentLicence = new Licence("KEY-1") { UserPermit = "PERMIT-1" };
            manager.CyrotoVersion = "3.1";
            var order = Guid.NewGuid();
            var books = new System.Collections.Generic.List<PublicationItem>
            {
                new PublicationItem { Number = "NP100", Publication = "Tides" },
                new PublicationItem { Number = "NP200", Publication = "Lights" },
            };

            string payload = LicenseReportService.BuildReportPayload(order, books, manager);

            var root = System.Xml.Linq.XElement.Parse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            Assert.Equal(manager.CurrentLicence.LicenceKey, (string)root.Attribute("licenseID"));
            Assert.Equal("PERMIT-1", (string)root.Attribute("userPermit"));
            Assert.Equal(order.ToString(), (string)root.Attribute("uniqueID"));
            Assert.Equal(new[] { "NP100", "NP200" }, root.Elements().Select(e => (string)e.Attribute("filesNumber")));
            Assert.Equal(new[] { "Tides", "Lights" }, root.Elements().Select(e => (string)e.Attribute("publication")));
        }

        // The holdings report lists the installed charts and the permit-only ones and is
        // written as a PDF that a reader opens.
        [Fact]
        public void HoldingsReportIsWrittenAsPdf()
        {
            var entries = new[]
            {
                OBBEBEX.Charts.InstalledChartEntry.Installed(new CellRecord { CellName = "GB100001", Description = "Dover", Scale = 50000, Edition = 3, Update = 1 }),
                OBBEBEX.Charts.InstalledChartEntry.OnlyHavePermit("GB100002", DateTimeOffset.UtcNow.AddDays(90)),
            };
            string output = Path.Combine(folder, "holdings.pdf");

            new InstalledChartPdfBuilder(new PublicationCatalog(Path.Combine(folder, "senc")), entries).SaveToFile(output);

            using PdfDocument read = PdfReader.Open(output, PdfDocumentOpenMode.Import);
            Assert.True(read.PageCount >= 1);
        }
    

        // A licence file whose key the licensing component does not accept is refused and
        // the licence in use stays; a deactivation record for this machine and the licence's user
        // clears the licence.
        [Fact]
        public void LicenceFileIsRefusedUnlessItsKeyActivatesAndDeactivationClearsTheLicence()
        {
            string S(int n) => ResourceStrings.GetString(n);
            string File64(string xml)
            {
                string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".key");
                File.WriteAllText(path, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml)));
                return path;
            }
            // The manager's constructor starts WPF dispatching, which does not run here; the import
            // reads and sets only its licence.
            var manager = (LicenseManager)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(LicenseManager));
            manager.CurrentLicence = new Licence("KEY-1") { UserPermit = "PERMIT-1" };
            Licence inUse = manager.CurrentLicence;
            var import = new LicenseImportViewModel(null, manager);

            string licenceFile = File64("<" + S(37619) + "><" + S(37713) + ">ok</" + S(37713) + "><" + S(37740) + ">" + S(37524) + "</" + S(37740) + "><" + S(37753) + ">KEY-2</" + S(37753) + "></" + S(37619) + ">");
            Exception refused = Assert.ThrowsAny<Exception>(() => import.ImportLicenseFile(licenceFile));
            Assert.Equal(OBBEBEX.Exceptions.MemorizedMemberResource.AVCSAKYIsInvalid, refused.Message);
            Assert.Same(inUse, manager.CurrentLicence);

            import.ImportLicenseFile(File64("<" + S(37873) + "><" + S(37898) + ">" + Environment.MachineName + "</" + S(37898) + "><" + S(37921) + ">PERMIT-1</" + S(37921) + "></" + S(37873) + ">"));
            Assert.NotSame(inUse, manager.CurrentLicence);
            Assert.False(manager.CurrentLicence.IsActivated);
        }
    

        private sealed class CancelAfterFirstFile : IProgress<ProgressState>
        {
            private readonly System.Threading.CancellationTokenSource cancel;
            public CancelAfterFirstFile(System.Threading.CancellationTokenSource cancel) { this.cancel = cancel; }
            public void Report(ProgressState state) { if (state.CurrentProgress > 0) cancel.Cancel(); }
        }

        // The workspace folders are backed up into one archive, which is checked against
        // this installation and restored beside the live workspace (its folders renamed with the
        // backup suffix), leaving the live files as they are.
        [Fact]
        public void WorkspaceIsBackedUpAndRestoredBesideIt()
        {
            ProductProfile distributor = ProductProfile.CreateBaseProfile();
            string workspace = Path.Combine(folder, distributor.ApplicationName);
            // The manager's constructor starts WPF dispatching, which does not run here; its folders
            // are set as the constructor sets them, under the application's data folder.
            var manager = (LicenseManager)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(LicenseManager));
            manager.CurrentLicence = new Licence("KEY-1") { UserPermit = "PERMIT-1" };
            manager.CyrotoVersion = "3.1";
            manager.Distributor = distributor;
            void Set(string field, object value) => typeof(LicenseManager).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(manager, value);
            Set("installedProductKey", "PRODUCT");
            Set("senc", Path.Combine(workspace, "Senc"));
            Set("aenpFolders", ContentPaths.FromDirectory(workspace));
            foreach (string field in new[] { "weatherFolder", "navAreaFolder", "routePlanTemplatesFolder", "weatherRouteOptFolder" })
                Set(field, Path.Combine(workspace, field));
            // The application's data folder, where the loggers write, is the test's folder.
            AppPaths2.SetApplicationName(workspace);
            Directory.CreateDirectory(AppPaths2.LogFolder);
            Directory.CreateDirectory(Path.Combine(workspace, "Senc", "ENC"));
            File.WriteAllText(Path.Combine(workspace, "Senc", "ENC", "GB100001.000"), "cell");
            Directory.CreateDirectory(Path.Combine(workspace, "routePlanTemplatesFolder"));
            File.WriteAllText(Path.Combine(workspace, "routePlanTemplatesFolder", "Coastal.qcpackage"), "template");
            string archive = Path.Combine(folder, "backup.zip");
            var progress = new Progress<ProgressState>();

            new ArchiveExporter(manager).RunAsync(archive, progress, System.Threading.CancellationToken.None).GetAwaiter().GetResult();
            var importer = new ArchiveImporter(manager);
            // The restore tab's view model, its handlers attached as its constructor attaches them
            // (the constructor itself needs WPF): a restart is asked for only after a whole restore.
            var view = (BackupRestoreViewModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(BackupRestoreViewModel));
            importer.Finished += view.OnRestoreSucceeded;
            importer.Started += view.OnRestoreCompleted;
            Assert.Empty(importer.LoadOverlay(archive).Errors);
            // A restore cancelled after its first file takes that file away again.
            var cancel = new System.Threading.CancellationTokenSource();
            Assert.ThrowsAny<OperationCanceledException>(() => importer.RunAsync(archive, new CancelAfterFirstFile(cancel), cancel.Token).GetAwaiter().GetResult());
            Assert.False(File.Exists(Path.Combine(workspace + "_CentralisedWorkspaceBackup", "Senc", "ENC", "GB100001.000")));
            Assert.False(view.RestartRequired);
            importer.RunAsync(archive, progress, System.Threading.CancellationToken.None).GetAwaiter().GetResult();
            Assert.True(view.RestartRequired);

            string restored = workspace + "_CentralisedWorkspaceBackup";
            Assert.Equal("cell", File.ReadAllText(Path.Combine(restored, "Senc", "ENC", "GB100001.000")));
            Assert.Equal("template", File.ReadAllText(Path.Combine(restored, "routePlanTemplatesFolder", "Coastal.qcpackage")));
            Assert.Equal("cell", File.ReadAllText(Path.Combine(workspace, "Senc", "ENC", "GB100001.000")));

            Set("installedProductKey", "OTHER");
            Assert.NotEmpty(importer.LoadOverlay(archive).Errors);
        }
    }
}
