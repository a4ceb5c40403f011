/*
 * Three LoggerBase subclasses differ only in MessagePrefix. Each looks its prefix up from
 * ResourceStrings by its own numeric id on every access rather than caching it.
 */
namespace Routing {
    internal class WindowsUpdateProvider : LoggerBase {
        protected override string MessagePrefix {
            get { return ResourceStrings.GetString(60320); }
        }
    }

    internal class OfflineUpdateProvider : LoggerBase {
        protected override string MessagePrefix {
            get { return ResourceStrings.GetString(60333); }
        }
    }

    internal class CatalogueUpdateProvider : LoggerBase {
        protected override string MessagePrefix {
            get { return ResourceStrings.GetString(60348); }
        }
    }
}
