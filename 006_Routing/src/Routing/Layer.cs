/*
 * Wraps a data series together with its rate records, holding the records in ascending version
 * order, and forwards every descriptive property to the wrapped series. An abstract combiner type
 * declares how several series are merged into one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
    {
    abstract internal class MeasureCombiner
        {
        abstract public IDataSeries Combine(IEnumerable<IDataSeries> coOtherLayers);
        }

    internal class OrderedMeasure : IDataSeries, IEquatable<IDataSeries>
        {
        private readonly IDataSeries item;
        private readonly List<IRateRecord> coVersions;

        internal OrderedMeasure(IDataSeries item, IEnumerable<IRateRecord> coVersions)
            {
            this.item = item;
            // Sorting once here lets Items expose versions oldest first. OrderBy is stable, so
            // records with equal version numbers keep their input order.
            this.coVersions = coVersions.OrderBy(a => a.VersionNumber).ToList();
            }

        public IDataSeries Underlying { get { return item; } }

        public IPackageInfo2 Provider { get { return item.Provider; } }
        public string Name { get { return item.Name; } }
        public string Title { get { return item.Title; } }
        public long? Scale { get { return item.Scale; } }
        public string Unit { get { return item.Unit; } }
        public string Tags { get { return item.Tags; } }
        public bool Suppressed { get { return item.Suppressed; } }
        public RouteCollection Extent { get { return item.Extent; } }

        public IReadOnlyList<IRateRecord> Items { get { return coVersions.AsReadOnly(); } }

        public bool Equals(IDataSeries other)
            {
            // Providers are compared by reference rather than by value, and names ordinally. Other
            // must not be null, because its Provider is read directly.
            return ((object)this.Provider == (object)other.Provider && this.Name == other.Name);
            }
        }
    }
