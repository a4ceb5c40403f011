using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using OBBEBEX.Enums;
using Xunit;

namespace Routing.Tests
{
    public class InteropTests
    {
        // Element names are the ones the code reads, taken from the same hidden-string calls.
        static XElement Area(int handle, string type, string label, XElement updatedTo = null, string licenced = null)
        {
            // The description is always the label plus " area", which the first test checks.
            var area = new XElement(ResourceStrings.GetString(62781),
                new XElement(ResourceStrings.GetString(3759), handle),
                new XElement(ResourceStrings.GetString(3999), type),
                new XElement(ResourceStrings.GetString(4008), label),
                new XElement(ResourceStrings.GetString(4019), label + " area"));
            if (updatedTo != null)
                area.Add(updatedTo);
            if (licenced != null)
                area.Add(new XElement(ResourceStrings.GetString(4070), licenced));
            return area;
        }

        static XElement UpdatedTo(int week, int year, string date)
        {
            return new XElement(ResourceStrings.GetString(4042),
                new XElement(ResourceStrings.GetString(3789), week),
                new XElement(ResourceStrings.GetString(3802), year),
                new XElement(ResourceStrings.GetString(4061), date));
        }

        class AreaReader : LicenceAreaProvider
        {
            /// <summary>
            /// By default no interop object is created.
            /// </summary>
            public Func<object> Create = () => null;

            protected override object CreateInteropObject()
            {
                return Create();
            }

            public IEnumerable<LicenceEntry> Parse(string xml)
            {
                return ParseLicenceAreaXml(xml);
            }
        }

        [Fact]
        public void LicenceAreaXmlBecomesOneEntryPerAreaAtAnyDepth()
        {
            var xml = new XElement("areas",
                Area(12, "ATT", "Tides", UpdatedTo(7, 2024, "2024-02-16"), ResourceStrings.GetString(22139)),
                new XElement("group", Area(40, "ADRS1345", "Radio"))).ToString();

            // Entries keep document order, 12 before 40.
            var entries = new AreaReader().Parse(xml).ToList();

            Assert.Equal(new[] { 12, 40 }, entries.Select(e => e.Handle));
            Assert.Equal(LicenceAreaType.ATT, entries[0].Type);
            Assert.Equal("Tides", entries[0].Label);
            Assert.Equal("Tides area", entries[0].Description);
            Assert.Equal(7, entries[0].UpdatedToWeek);
            Assert.Equal(2024, entries[0].UpdatedToYear);
            // The date string is parsed into a DateTime, not kept as text.
            Assert.Equal(new DateTime(2024, 2, 16), entries[0].UpdatedToDate);
            // The licenced element carries the same value used in the update check test, where it
            // also marks the entry licensed.
            Assert.True(entries[0].IsLicenced);
            // The year shows as its last two digits, 2024 → 24.
            Assert.Equal("Updated to 52:7 24", entries[0].UpdatedToDescription);
            // Without the optional blocks the area is unlicensed and has no updated-to week.
            Assert.Equal(LicenceAreaType.ADRS1345, entries[1].Type);
            Assert.False(entries[1].IsLicenced);
            Assert.Equal(0, entries[1].UpdatedToWeek);
            Assert.Equal(string.Empty, entries[1].UpdatedToDescription);
        }

        [Fact]
        public void LicenceAreaOutsideTheSchemaFailsWhenItIsRead()
        {
            var xml = new XElement("areas", Area(3, "ATT", "Tides"), Area(4, "NOSUCHTYPE", "Bad")).ToString();

            // Parsing is lazy: the bad area throws only when the list is walked to it.
            var entries = new AreaReader().Parse(xml);
            Assert.Equal(3, entries.First().Handle);
            var error = Assert.Throws<Exception>(() => entries.ToList());
            // The parse error arrives wrapped; the ArgumentException from the unknown type is the
            // inner exception.
            Assert.IsType<ArgumentException>(error.InnerException);
            // An area element with no children fails as well, once enumerated.
            Assert.Throws<Exception>(() => new AreaReader().Parse(new XElement("areas", new XElement(ResourceStrings.GetString(62781))).ToString()).ToList());
        }

        [Fact]
        public void ProductThatCannotBeCreatedFailsWithItsOwnError()
        {
            // The release step in finally must see the missing object and leave the creation error
            // as it is.
            var notInstalled = new System.Runtime.InteropServices.COMException("not installed", unchecked((int)0x80040154));
            var reader = new AreaReader { Create = () => throw notInstalled };

            var error = Assert.Throws<System.Runtime.InteropServices.COMException>(() => reader.GetLicenceAreas("<routeXml/>", 200));
            // It must be the very object thrown, not a wrapper around it.
            Assert.Same(notInstalled, error);
        }

        class Products : IDataSource
        {
            public IList<LicenceEntry> All = new List<LicenceEntry>();
            public int Calls;

            /// <summary>
            /// Both calls that reach the data source are counted, so the test can tell whether the
            /// check touched it.
            /// </summary>
            public string Title() { Calls++; return "<request/>"; }
            public string Description() { return string.Empty; }
            public IList<LicenceEntry> FindItems(string text, double range = 200d) { return new List<LicenceEntry>(); }
            public void Refresh() { }
            public IList<LicenceEntry> GetAll() { Calls++; return All; }
            public Action DataChanged { get; set; }
            public void Reset() { }
        }

        [Fact]
        public async Task UpdateCheckWithoutTheUpdaterFailsToItsCallerAndLeavesTheListEmpty()
        {
            var products = new Products();
            products.All.Add(new LicenceEntry(Area(12, "ATT", "Tides", UpdatedTo(7, 2024, "2024-02-16"), ResourceStrings.GetString(22139))));
            var service = new UpdateService(products);

            // The updater's settings object is the first thing the check makes; with no updater
            // that fails, and the error reaches the awaiting caller from the scheduler's thread.
            await Assert.ThrowsAnyAsync<Exception>(() => service.CheckForUpdatesAsync());
            // The failure happens before the data source is asked for anything.
            Assert.Equal(0, products.Calls);
            Assert.False(service.UpdatesAvailable);
            // A failed check leaves the list empty yet still counted as current.
            Assert.True(service.IsUpdateListCurrent());

            // The licensed products still load from the data source.
            Assert.False(service.PrirorioInstalled);
            // Only loading flips the flag: the single entry carries the licenced value.
            service.LoadProducts();
            Assert.True(service.PrirorioInstalled);
        }
    }
}
