using System.Windows;

namespace Routing
{
    /// <summary>
    /// Holds the one resource dictionary that every pane, page and control takes as its
    /// Resources. ObbebexPaneCom records the region from the distributor key and the theme id
    /// from the host before a page is built. No theme dictionaries ship with the code, so the
    /// dictionary starts empty.
    /// </summary>
    internal static class ResourceLoader
    {
        private static readonly ResourceDictionary sharedResources = new ResourceDictionary();

        private static Weekday region = Weekday.Day0;

        private static int themeId;

        internal static void SetRegion(Weekday value)
        {
            region = value;
        }

        internal static void SetLocale(int value)
        {
            themeId = value;
        }

        internal static ResourceDictionary SharedResources
        {
            get
            {
                return sharedResources;
            }
        }

        internal static ResourceDictionary GetSharedResources()
        {
            return SharedResources;
        }

        internal static ResourceDictionary Resources => SharedResources;

        internal static ResourceDictionary Dictionary => SharedResources;

        internal static ResourceDictionary Instance => SharedResources;

        internal static ResourceDictionary ThemeDictionary => SharedResources;

        internal static ResourceDictionary StyleDictionary => SharedResources;

        internal static ResourceDictionary RouteMapResources => SharedResources;

        internal static ResourceDictionary OverviewResources => SharedResources;

        internal static ResourceDictionary PanelResources => SharedResources;
    }
}
