/*
 * Tells whether a series' final item is a withdrawal; Last() throws when Items is empty.
 */
namespace Routing
{
    using System.IO.Compression;
    using System.Linq;

    internal static class SeriesExtensions
    {
        public static bool IsLatestWithdrawn(this IDataSeries series)
        {
            return series.Items.Last().IsWithdrawal;
        }
    }
}
