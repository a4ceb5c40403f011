/*
 * Loads a weather file into a facade of wave, wind, current and swell providers. The constructor
 * checks that the file exists and hands a shared SeriesCache to a WeatherImporter. It records each
 * UpdateProgress message in Errors and the import result in Succeeded. It then reads series from
 * the cache by resource-string key, gap-fills each and assigns them to the providers. SeriesCache
 * creates a series the first time a key is requested, so later lookups of that key share one
 * instance.
 */
using LORVETRO.NorreDor.Weather;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;
namespace Routing
{
    internal struct SeriesKey
    {
        public readonly string Name;
        public readonly int? Count;
        /// <summary>
        /// Leaves Count null; the other constructor takes the count explicitly.
        /// </summary>
        public SeriesKey(string name)
        {
            this.Name = name;
            this.Count = null;
        }
        public SeriesKey(string name, int? count)
        {
            this.Count = count;
            this.Name = name;
        }
    }
    internal class WeatherLoader
    {
        private WeatherDataFacade weather;
        private bool succeeded;
        /// <summary>
        /// Created with the object, so Errors starts empty rather than null when no messages
        /// arrive.
        /// </summary>
        private List<string> errors = new List<string>();
        internal WeatherLoader(string path)
        {
            // Only the file's existence is checked here; an import that fails still completes
            // construction, with Succeeded false.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(path);
            }
            SeriesCache cache = new SeriesCache();
            WeatherImporter reader = new WeatherImporter(cache);
            // Subscribed before ImportFile so that messages raised during the import are
            // collected.
            reader.UpdateProgress += OnImportError;
            this.succeeded = reader.ImportFile(path);
            WeatherDataFacade facade = new WeatherDataFacade();
            WaveProvider wave = new WaveProvider();
            // Each grid comes from the cache by key; a key the cache has not seen yields a new,
            // empty GridSeries instead of an exception, and FillGaps runs on that.
            wave.DirectionGrid =
            cache.GetSeries(ResourceStrings.GetString(77066)).
            FillGaps();

            wave.HeightGrid =
            cache.GetSeries(ResourceStrings.GetString(77091)).
            FillGaps();

            wave.PeriodGrid =
            cache.GetSeries(ResourceStrings.GetString(77110)).
            FillGaps();
            facade.WaveDataStorage = wave;
            WindSampler wind = new WindSampler();
            wind.DirectionData =
            cache.GetSeries(ResourceStrings.GetString(77129)).
            FillGaps();

            wind.SpeedData =
            cache.GetSeries(ResourceStrings.GetString(77156)).
            FillGaps();
            facade.WindDataStorage = wind;
            CurrentProvider current = new CurrentProvider();
            current.DirectionGrid =
            cache.GetSeries(ResourceStrings.GetString(77175)).
            FillGaps();

            current.SpeedGrid =
            cache.GetSeries(ResourceStrings.GetString(77208)).
            FillGaps();
            facade.CurrentDataStorage = current;
            // Swell uses the same WaveProvider type as the waves, with its own three series, and
            // is stored in a separate slot.
            WaveProvider swell = new WaveProvider();
            swell.DirectionGrid =
            cache.GetSeries(ResourceStrings.GetString(77233)).
            FillGaps();

            swell.HeightGrid =
            cache.GetSeries(ResourceStrings.GetString(77262)).
            FillGaps();

            swell.PeriodGrid =
            cache.GetSeries(ResourceStrings.GetString(77285)).
            FillGaps();
            facade.SwellDataStorage = swell;
            this.weather = facade;
        }
        internal WeatherDataFacade Weather
        {
            get { return this.weather; }
            private set { this.weather = value; }
        }
        internal bool Succeeded
        {
            get { return this.succeeded; }
            private set { this.succeeded = value; }
        }
        internal List<string> Errors
        {
            get { return this.errors; }
            private set { this.errors = value; }
        }
        /// <summary>
        /// Keeps only the message text; the sender is ignored.
        /// </summary>
        private void OnImportError(Object sender, ImportErrorEventArgs e)
        {
            this.errors.Add(e.Message);
        }
    }
    internal class SeriesCache : IRouteResolver
    {
        private readonly Dictionary<string, GridSeries> series = new Dictionary<string, GridSeries>();
        public SeriesCache() : base()
        {
        }
        public GridSeries GetSeries(string key)
        {
            // The first request for a key stores a new GridSeries, so every later request for that
            // key returns the same object.
            if (!this.series.ContainsKey(key))
            {
                this.series.Add(key, new GridSeries());
            }
            return this.series[key];
        }
    }
}
