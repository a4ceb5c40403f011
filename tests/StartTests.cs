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

        // Job 2: GetNextMessage hands the host the queued messages in the order they were queued,
        // then empty text.
        [Fact]
        public void MessengerHandsOverQueuedMessagesInOrder()
        {
            var messenger = new WindowMessenger(IntPtr.Zero, 0x8001);
            Queue(messenger, new XmlMessage("RouteUpdate").AddField("Id", 7));
            Queue(messenger, new XmlMessage("IntegrationTab"));

            var first = System.Xml.Linq.XElement.Parse(messenger.TakeNextMessage());
            Assert.Equal("RouteUpdate", first.Attribute(ResourceStrings.GetString(0x8DEC)).Value);
            Assert.Equal("7", first.Element("Id").Value);
            Assert.Contains("IntegrationTab", messenger.TakeNextMessage());
            Assert.Equal(string.Empty, messenger.TakeNextMessage());
        }

        class Updater
        {
        }

        // Job 1 and 26: the registry that Initialise fills hands out one instance per class and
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
    }
}
