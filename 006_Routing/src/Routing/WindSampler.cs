using System;
using LORVETRO.NorreDor.Data;
using LORVETRO.NorreDor.Weather;

namespace Routing
{
    /// <summary>
    /// Defines the <see cref="Routing.WindSampler" /> class.
    /// </summary>
    public class WindSampler : ILocationLookup<WindData>
    {
        /// <summary>
        /// Contains the speed data.
        /// </summary>
        private IGridDefinition speedData;

        /// <summary>
        /// Contains the direction data.
        /// </summary>
        private IGridDefinition directionData;

        /// <summary>
        /// Contains the resolver.
        /// </summary>
        private CombinedGrid resolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="Routing.WindSampler"/> class.
        /// </summary>
        public WindSampler()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the speed data.
        /// </summary>
        /// <value>The speed data.</value>
        public IGridDefinition SpeedData
        {
            get
            {
                return this.speedData;
            }

            set
            {
                this.speedData = value;
                // Changing either grid drops the cached CombinedGrid, so it is rebuilt from the
                // current pair on the next lookup.
                this.resolver = null;
            }
        }

        /// <summary>
        /// Gets or sets the direction data.
        /// </summary>
        /// <value>The direction data.</value>
        public IGridDefinition DirectionData
        {
            get
            {
                return this.directionData;
            }

            set
            {
                this.directionData = value;
                this.resolver = null;
            }
        }

        /// <summary>
        /// Computes the wind speed and direction at given time and position.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="time">The time.</param>
        /// <param name="data">The variable data.</param>
        /// <returns>The wind speed and direction.</returns>
        public bool TryLookup(double latitude, double longitude, DateTime time, out WindData data)
        {
            return this.TryLookupFromSource(latitude, longitude, time, GridSeries.DefaultAccessor, out data);
        }

        /// <summary>
        /// Computes the wind speed and direction at given time and position.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="time">The time.</param>
        /// <param name="source">The source to retrieve the data from.</param>
        /// <param name="data">The variable data.</param>
        /// <returns>The wind speed and direction.</returns>
        public bool TryLookupFromSource(double latitude, double longitude, DateTime time, IWeatherSource2 source, out WindData data)
        {
            // Variables.
            data = null;

            // Pre-checks.
            if (GridSeries.IsNullOrEmpty(this.SpeedData) ||
                 GridSeries.IsNullOrEmpty(this.DirectionData))
            {
                return false;
            }

            // Check the kind of fail over to use.
            if (source == null)
            {
                source = GridSeries.DefaultAccessor;
            }

            // Create the resolver.
            if (null == this.resolver)
            {
                // The CombinedGrid is built once and reused until SpeedData or DirectionData is
                // set again.
                this.resolver = new CombinedGrid(this.SpeedData, this.DirectionData);
            }

            // Compute the wind.
            double wspeed, wdir;
            if (!CombinedGrid.TryGetDirection(source.GetWeatherData(this.resolver, latitude, longitude, time), out wspeed, out wdir))
            {
                return false;
            }

            // Set the value.
            data = new WindData
                {
                    MeanSpeed = wspeed,
                    GustSpeed = wspeed,
                    Direction = wdir,
                };

            return true;
        }

        /// <summary>
        /// Computes the wind speed and direction at given time and position.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="time">The time.</param>
        /// <returns>The wind speed and direction.</returns>
        public WindData Lookup(double latitude, double longitude, DateTime time)
        {
            return this.LookupFromSource(latitude, longitude, time, GridSeries.DefaultAccessor);
        }

        /// <summary>
        /// Computes the wind speed and direction at given time and position.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="time">The time.</param>
        /// <param name="source">The source to retrieve the data from.</param>
        /// <returns>The wind speed and direction.</returns>
        public WindData LookupFromSource(double latitude, double longitude, DateTime time, IWeatherSource2 source)
        {
            if (source == null)
            {
                source = GridSeries.DefaultAccessor;
            }

            // Create the wind object.
            var wind = new WindData();
            // Unlike TryLookupFromSource, this only checks for null. Empty grids still reach the
            // resolver, and a failed lookup returns a default WindData rather than null.
            if (this.SpeedData == null || this.DirectionData == null)
            {
                return wind;
            }

            // Create the resolver.
            if (null == this.resolver)
            {
                this.resolver = new CombinedGrid(this.SpeedData, this.DirectionData);
            }

            // Compute the wind.
            double wspeed, wdir;
            if (CombinedGrid.TryGetDirection(source.GetWeatherData(this.resolver, latitude, longitude, time), out wspeed, out wdir))
            {
                wind.MeanSpeed = wspeed;
                wind.GustSpeed = wspeed;
                wind.Direction = wdir;
            }

            return wind;
        }
    }
}
