using System;
using Xunit;

namespace Routing.Tests
{
    public class StartTests
    {
        // PostMessage is user32: off Windows the notify after each queued message fails, and the
        // message stays queued, as it does when the host window is gone.
        static void Queue(WindowMessenger messenger, XmlMessage message)
        {
            try
            {
                messenger.QueueAndNotify(message);
            }
            catch (Exception) when (!OperatingSystem.IsWindows())
            {
            }
        }

        // GetNextMessage hands the host the queued messages in the order they were queued,
        // then empty text (the second is the licence-change notice).
        [Fact]
        public void MessengerHandsOverQueuedMessagesInOrder()
        {
            var messenger = new WindowMessenger(IntPtr.Zero, 0x8001);
            Queue(messenger, new XmlMessage("RouteUpdate").AddField("Id", 7));
            Queue(messenger, new XmlMessage(OBBEBEX.Constants.IntegrationTabName));

            var first = System.Xml.Linq.XElement.Parse(messenger.TakeNextMessage());
            Assert.Equal("RouteUpdate", first.Attribute(ResourceStrings.GetString(0x8DEC)).Value);
            Assert.Equal("7", first.Element("Id").Value);
            Assert.Contains(OBBEBEX.Constants.IntegrationTabName, messenger.TakeNextMessage());
            Assert.Equal(string.Empty, messenger.TakeNextMessage());
        }

        // ApplyPermits: only the permits stored under this machine's key count, the
        // one that expires last per publication; the registration state reads the other keys.
        [Fact]
        public void PermitIndexKeepsThisMachinesLatestPermits()
        {
            const string content = @"{ ""RegistrationAttempts"": 3, ""Machines"": {
                ""pc_A_user"": [ { ""CatalogueNumber"": ""NP100"", ""Permit"": ""old"", ""Expiry"": ""2020-01-01T00:00:00Z"" },
                                { ""CatalogueNumber"": ""NP100"", ""Permit"": ""new"", ""Expiry"": ""2030-01-01T00:00:00Z"" } ],
                ""oldstyle"": [ { ""CatalogueNumber"": ""NP200"", ""Permit"": ""other"", ""Expiry"": ""2030-01-01T00:00:00Z"" } ] } }";
            var index = new ManifestIndex(content, "pc_A_user");
            Assert.Equal("new", index.GetPermit("np100").PermitString);
            Assert.Null(index.GetPermit("NP200"));
            Assert.True(index.FileValidForThisMachineExists);
            Assert.True(index.HasEntryFor("oldstyle"));
            Assert.Equal(3, index.RegistrationAttempts);
            Assert.False(new ManifestIndex(content, "pc_B_user").FileValidForThisMachineExists);
        }

        class Updater
        {
        }

        // The registry that Initialise fills hands out one instance per class and
        // fails on a required class that nobody registered (the weather request before the
        // information pane exists).
        [Fact]
        public void RegistryLooksUpRegisteredClassesAndFailsOnMissingRequiredOne()
        {
            var registry = new ClassRegistry();
            Assert.Null(registry.LookupClass<Updater>());
            Assert.Throws<InvalidOperationException>(() => registry.GetRequiredClass<Updater>());

            var created = registry.GetOrAdd(() => new Updater());
            Assert.Same(created, registry.GetOrCreate(() => new Updater()));
            Assert.Same(created, registry.Resolve<Updater>());

            var replacement = new Updater();
            registry.RegisterClass(replacement);
            Assert.Same(replacement, registry.GetRequiredClass<Updater>());
        }

        // A chart task published before the charts page has registered its handler (the
        // planning pane asks first) waits and reaches the handler when it registers; a later task
        // goes straight through, after it.
        [Fact]
        public void ChartTasksReachTheChartsPageHandlerInOrder()
        {
            var hub = new EventDispatcher();
            var early = new OBBEBEX.ChartTask(EntryFilter.ByProviderNames(new[] { "GB100001" }, ProductGuids.ThirdTypeId), "GB100001");
            hub.Publish(early);

            var received = new System.Collections.Generic.List<OBBEBEX.ChartTask>();
            hub.RegisterChartTaskHandler(received.Add);
            Assert.Same(early, Assert.Single(received));

            var all = OBBEBEX.ChartTask.CreateUpdateAll();
            hub.QueueChartTask(all);
            Assert.Equal(new[] { early, all }, received);
        }
}
}
