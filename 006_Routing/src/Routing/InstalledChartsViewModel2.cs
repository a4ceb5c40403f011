namespace Routing
{
    /// <summary>
    /// The rest of IChartInstallManager for the designer's sample list: the designer shows the
    /// sample cells and installs, removes or refreshes nothing.
    /// </summary>
    internal partial class InstalledChartsViewModel2
    {
        public bool SuppressAvcsHoldingManagement
        {
            get { return false; }
        }

        public void Refresh()
        {
        }

        public void Reset()
        {
        }

        public void Install(string[] names)
        {
        }

        public void Uninstall(string[] names)
        {
        }
    }
}
