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

        // Job 40: a route plan template is imported into the template folder and selected; a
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

        // Job 32: the download plan of a publication sync takes the packages new to the catalogue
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

        // Job 37: a dropped deactivation record applies to this machine only when the machine and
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

        // Job 17: the route map sheets of the route report. Each waypoint form is filled (text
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

        // Job 32: the permits certificate lists the catalogue's publications this machine holds a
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
    }
}
