/*
 * Turns reported record problems into RecordException2 throws, but only when the
 * ChainAnalyzer.Config given at construction is Alternate; under any other setting both Report
 * overloads return without doing anything.
 */
namespace Routing
{
    internal class Guard
    {
        private ChainAnalyzer.Config config;

        public Guard(ChainAnalyzer.Config config)
        {
            this.config = config;
        }

        public void Report(string message, string detail = "")
        {
            if (this.config == ChainAnalyzer.Config.Alternate)
            {
                throw new RecordException2(message, detail);
            }
        }

        public void Report(string message, ColumnKey key, string detail = "")
        {
            if (this.config == ChainAnalyzer.Config.Alternate)
            {
                throw new RecordException2(message, key, detail);
            }
        }
    }
}
