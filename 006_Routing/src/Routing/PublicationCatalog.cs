/*
 * Gives access to the publications stored under a data folder and plans updates for them. A
 * document store opened at construction supplies the product catalogs. A permit registry and a
 * holding loader are built lazily on first use, and they can be replaced so that the next access
 * rebuilds them. SelectPublications feeds catalogs, permits, holdings and the caller's filter into
 * an update planner, with a resolver whose order sets product priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable disable

namespace Routing
{
    internal class PublicationCatalog
    {
        /// <summary>
        /// PublicationOnly mode lets concurrent first accesses each run the factory and keeps
        /// whichever result finishes first. A factory exception is not cached, so a later access
        /// tries again.
        /// </summary>
        private Lazy<PermitRegistry> permitRegistry;

        private Lazy<HoldingLoader> holdingLoader;

        private DocumentStore store;

        private string sencPath;

        public DocumentStore Store
        {
            get
            {
                return store;
            }

            private set
            {
                store = value;
            }
        }

        public string SencPath
        {
            get
            {
                return sencPath;
            }

            private set
            {
                sencPath = value;
            }
        }

        public PublicationCatalog(string path)
        {
            // The lazy factories read SencPath when they first run, so it must be set before
            // Permits or Holdings is used.
            SencPath = path;
            InitializePermits();
            InitializeHoldings();
            Store = new DocumentStore(System.IO.Path.Combine(path, ResourceStrings.GetString(1806), ResourceStrings.GetString(37856)));
        }

        private void InitializeHoldings()
        {
            holdingLoader = new Lazy<HoldingLoader>(new System.Func<HoldingLoader>(CreateHoldingLoader), System.Threading.LazyThreadSafetyMode.PublicationOnly);
        }

        private void InitializePermits()
        {
            permitRegistry = new Lazy<PermitRegistry>(new System.Func<PermitRegistry>(CreatePermitRegistry), System.Threading.LazyThreadSafetyMode.PublicationOnly);
        }

        internal PermitRegistry Permits
        {
            get
            {
                return permitRegistry.Value;
            }
        }

        private PermitRegistry CreatePermitRegistry()
        {
            // The registry is stamped with the UTC time of its first access after each
            // initialization, not with the time the catalog was constructed.
            return new PermitRegistry(SencPath, System.DateTime.UtcNow);
        }

        internal HoldingLoader Holdings
        {
            get
            {
                return holdingLoader.Value;
            }
        }

        private HoldingLoader CreateHoldingLoader()
        {
            return new HoldingLoader(SencPath);
        }

        internal UpdateReport SelectPublications(EntryFilter filter)
        {
            UpdatePlanner planner = new UpdatePlanner(true);
            // Order lists product IDs by resolver priority: the optional secondary product comes
            // first when enabled, then the primary, then the FifthTypeId product.
            LicenceResolver resolver = new LicenceResolver((IFilter)Permits, System.Array.Empty<System.Guid>());
            if (AppSettings2.IncludeSecondaryProduct)
            {
                resolver.Order.Add(ProductGuids.SecondTypeId);
                planner.AddProduct(Store.GetDocument(ProductGuids.SecondTypeId));
            }
            Catalog primary = Store.GetDocument(ProductGuids.ThirdTypeId);
            // The FifthTypeId catalog is optional. When it is absent, null is passed to
            // AddProduct, yet its ID is still added to the resolver order below.
            Catalog secondary = Store.Exists(ProductGuids.FifthTypeId) ? Store.GetDocument(ProductGuids.FifthTypeId) : null;
            planner.AddProduct(primary).AddProduct(secondary);
            resolver.Order.Add(ProductGuids.ThirdTypeId);
            resolver.Order.Add(ProductGuids.FifthTypeId);
            // Reading Permits and Holdings here builds them if they were not built yet or were
            // just reinitialized.
            planner.AddExemption(Permits).AddRequirement(Holdings.Holding).AddCellSource(filter).ProviderCellChooser = resolver;
            return planner.PlanUpdates();
        }

        public VersionedFileStore OpenChartFile(System.Guid id)
        {
            // Each call returns a new store for the given ID, in a folder beside the document
            // store's folder.
            return new VersionedFileStore(System.IO.Path.Combine(SencPath, ResourceStrings.GetString(1806), ResourceStrings.GetString(37833)), id);
        }

        /// <summary>
        /// Replaces the lazy wrapper instead of resetting it, so the next Permits access builds a
        /// fresh registry with a new timestamp. A registry already handed out is not affected.
        /// </summary>
        internal void ReinitializeCache()
        {
            InitializePermits();
        }

        internal void ReinitializeRepository()
        {
            InitializeHoldings();
        }

        internal bool HasLocalOutlines()
        {
            System.Collections.Generic.List<Catalog> publications = GetPublications();

            return System.Linq.Enumerable.Any(System.Linq.Enumerable.Where(publications, publication => publication.IsLocalOutline));
        }

        /// <summary>
        /// A missing primary catalog counts the same as one that is only a local outline.
        /// </summary>
        internal bool IsPrimaryMissingOrLocalOutline()
        {
            Catalog primary = GetPrimaryPublication();
            if (primary == null)
            {
                return true;
            }

            return primary.IsLocalOutline;
        }

        internal Catalog GetPrimaryPublication()
        {
            if (Store.Exists(ProductGuids.ThirdTypeId))
            {
                return Store.GetDocument(ProductGuids.ThirdTypeId);
            }

            return null;
        }

        /// <summary>
        /// Returns the primary catalog, then the FifthTypeId one, skipping any that are not in the
        /// store. The list is empty when neither exists.
        /// </summary>
        internal System.Collections.Generic.List<Catalog> GetPublications()
        {
            System.Collections.Generic.List<Catalog> list = new System.Collections.Generic.List<Catalog>();
            if (Store.Exists(ProductGuids.ThirdTypeId))
            {
                list.Add(Store.GetDocument(ProductGuids.ThirdTypeId));
            }

            if (Store.Exists(ProductGuids.FifthTypeId))
            {
                list.Add(Store.GetDocument(ProductGuids.FifthTypeId));
            }

            return list;
        }
    }
}
