namespace Routing
{
    /// <summary>
    /// The display texts of the chart list rows (InstalledChartEntry) and the chart licence
    /// options (ChartLicenceOption).
    /// </summary>
    internal static class Lang
    {
        internal const string Colon = ": ";
        internal const string Comma = ", ";
        internal const string NewLine = "\n";
        internal const string Bullet = "- ";
        internal const string Etc = "...";
        internal const string ValidUntil = "Valid until ";
        internal const string NotFullyAuthorised = "Not fully authorised";
        internal const string ReadyForDownload = "Ready for download. ";
        internal const string ReplacedBy = " replaced by ";
        internal const string ReplacedByAlt = " replaced";
        internal const string IsWithdrawn = " withdrawn";
        internal const string WithdrawnExpiredFmt = "Withdrawn. ";
        internal const string EditionPrefix = "Edition held. ";
        internal const string InformationSources = "Information sources:";

        /// <summary>
        /// The three-letter name prefix of basket entries that are commercial charts rather than
        /// ENC cells.
        /// </summary>
        internal const string BasketManager = "COM";

        internal const string CommercialChart = "Commercial chart";
        internal const string HighDefinitionNavigationChart = "High definition navigation chart";
        internal const string ChartDetailApproach = "Approach";
        internal const string ChartDetailCoastal = "Coastal";
        internal const string ChartDetailHarbour = "Harbour";
        internal const string ChartDetailBerthing = "Berthing";
        internal const string GeneralChart = "General";
    }
}
