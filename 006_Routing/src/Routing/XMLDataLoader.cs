/*
 * Loads a catalog from XML and prices a list of named references against it. Catalog.Load walks
 * the document's top-level elements once, filling provider, date and week metadata, a name-keyed
 * table of data series, a pricing table and a replacement map. ResolvedPriceList then looks each
 * reference up by name and picks a product item for it. It moves the reference's revision to one
 * the product has a price for, merges items that share a product code, and sums the prices it
 * finds. The catalog must be fully loaded before a price list is built, since resolution reads its
 * lookup table and Pricing.
 */
namespace Routing
{
    using static global::System.Linq.Enumerable;

    using global::System;
    using global::System.Collections.Generic;
    using global::System.Globalization;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Xml;
    using global::System.Xml.Linq;

    /// <summary>
    /// A requested item: the name used for the catalog lookup and the revision to price it at.
    /// </summary>
    internal struct ItemReference
    {
        public readonly string Name;
        public readonly int Revision;
        public ItemReference(string name, int revision)
        {
            Name = name;
            Revision = revision;
        }
    }

    /// <summary>
    /// Code, Title and ForSale read through Detail, and Price is looked up at Revision on each
    /// read, so changing Revision changes the price.
    /// </summary>
    internal struct ResolvedItem
    {
        public string Code => Detail.Code;

        public string Title => Detail.Title;

        public bool ForSale => Detail.ForSale;

        public decimal? Price => Detail.GetPrice(Revision);

        public int Revision;

        /// <summary>
        /// One reference after Resolve; after MergeGroup, every reference folded into this code
        /// group.
        /// </summary>
        public ItemReference[] References;

        public ProductItem Detail;

    }

    internal class ResolvedPriceList
    {
        public readonly decimal Total;
        public readonly ResolvedItem[] Groups;

        /// <summary>
        /// The Select is lazy, so resolution runs when ToArray enumerates the grouping. Total must
        /// be computed after Groups is assigned, because CalculateTotal reads it.
        /// </summary>
        public ResolvedPriceList(IEnumerable<ItemReference> references, Catalog catalog)
        {
            IEnumerable<ResolvedItem> resolved = references.Select(reference =>
                Resolve(reference, catalog));
            Groups = resolved.GroupBy(item => item.Code).Select(MergeGroup).ToArray();
            Total = CalculateTotal();
        }

        /// <summary>
        /// Keeps the first item's Detail, the highest Revision in the group and all references
        /// concatenated. Example: two items for code A at revisions 3 and 5 become one item at
        /// revision 5 carrying both references, so the product is priced once.
        /// </summary>
        private ResolvedItem MergeGroup(IGrouping<string, ResolvedItem> group)
        {
            ResolvedItem selectedElement = group.First();
            ProductItem pricingModel = selectedElement.Detail;
            IGrouping<string, ResolvedItem> quantityGrouping = group;
            // Sorting and taking Last gives the maximum; a GroupBy group always has at least one
            // item, so Last has a value.
            int max = quantityGrouping.Select(item => item.Revision).OrderBy(revision => revision).Last();
            ItemReference[] identifiersWithHighestCommonQuantity = quantityGrouping.SelectMany(item => item.References).ToArray();
            return new ResolvedItem
            {
                Detail = pricingModel,
                References = identifiersWithHighestCommonQuantity,
                Revision = max
            };
        }

        internal ResolvedItem Resolve(ItemReference reference, Catalog catalog)
        {
            IDataSeries lookupResult = catalog.FindPage(reference.Name);
            ProductItem pricingItem = ResolveProduct(reference.Name, lookupResult, catalog);
            // The requested revision is replaced by the nearest one the product can price, so
            // Price reads a week that exists where possible.
            int optimalQty = NextRevision(reference.Revision, pricingItem);
            return new ResolvedItem
            {
                Detail = pricingItem,
                References = new[] { reference },
                Revision = optimalQty
            };
        }

        /// <summary>
        /// The checks run in this order. An unknown name yields a placeholder under that name with
        /// no unit. A suppressed series keeps its own name and unit and ignores the pricing data. A
        /// Unit found in Pricing returns the priced item. A blank Unit falls back to the series
        /// name. Any other Unit becomes a new item keyed by Unit and titled from the series.
        /// </summary>
        private ProductItem ResolveProduct(string name, IDataSeries series, Catalog catalog)
        {
            if (series == null)
            {
                return ProductItem.Create(name, string.Empty);
            }

            if (series.Suppressed)
            {
                return ProductItem.Create(series.Name, series.Unit);
            }

            if (catalog.Pricing.ContainsCode(series.Unit))
            {
                return catalog.Pricing.GetItem(series.Unit);
            }

            if (StringExtensions.IsBlank(series.Unit))
            {
                return ProductItem.Create(series.Name, string.Empty);
            }

            return ProductItem.Create(series.Unit, series.Title);
        }

        /// <summary>
        /// Example with priced weeks {2, 5, 9}: revision 5 is kept, revision 3 moves up to 5, and
        /// revision 10 falls back to 9.
        /// </summary>
        internal int NextRevision(int revision, ProductItem product)
        {
            if (product.HasWeekPrice(revision))
            {
                return revision;
            }

            // True when the product lists at least one price; with none, there is no week to move
            // to.
            bool hasMultiplePriceModels = product.Prices.Select(price => price.Week).OrderBy(week => week).Any();
            if (!hasMultiplePriceModels)
            {
                return revision;
            }

            foreach (int orderQty in product.Prices.Select(price => price.Week).OrderBy(week => week))
            {
                if (orderQty > revision)
                {
                    return orderQty;
                }
            }

            // Reached only when every priced week is at or below the revision, so the latest week
            // is used.
            return product.Prices.Select(price => price.Week).OrderBy(week => week).Last();
        }

        private decimal CalculateTotal()
        {
            // Groups with no price at their revision add nothing; an empty list totals zero.
            return Groups.Where(item => item.Price.HasValue).Select(item => item.Price.Value).Sum();
        }

    }

    internal class Catalog
    {
        public YearWeek WeekNumber
        {
            get
            {
                return weekNumber;
            }
            set
            {
                weekNumber = value;
            }
        }

        public bool IsLocalOutline
        {
            get
            {
                return isLocalOutline;
            }
            private set
            {
                isLocalOutline = value;
            }
        }

        public ItemCatalog2 Pricing
        {
            get
            {
                return pricing;
            }
            set
            {
                pricing = value;
            }
        }

        public CategoryMap Replacements
        {
            get
            {
                return replacements;
            }
            set
            {
                replacements = value;
            }
        }

        private IPackageInfo2 provider;
        public IPackageInfo2 Provider
        {
            get { return provider; }
            private set { provider = value; }
        }

        CellCollection cells;
        /// <summary>
        /// Built from components on first read and then cached.
        /// </summary>
        public CellCollection Cells
        {
            get
            {
                if (cells == null)
                {
                    cells = new CellCollection(components);
                }

                return cells;
            }
        }

        public IList<IDataSeries> Components
        {
            get { return components; }
        }


        private Dictionary<string, IDataSeries> lookup = new Dictionary<string, IDataSeries>();
        /// <summary>
        /// Returns null for unknown names, which ResolveProduct turns into a placeholder item.
        /// </summary>
        public IDataSeries FindPage(string name)
        {
            if (lookup.ContainsKey(name))
            {
                return lookup[name];
            }
            return null;
        }

        public DateTime UpdateDate
        {
            get { return updateDate; }
            private set { updateDate = value; }
        }

        public static Catalog Load(Stream catalogStream)
        {
            // All public overloads ignore whitespace and funnel into the private reader-based
            // Load.
            XmlReader reader = XmlReader.Create(new StreamReader(catalogStream, Encoding.UTF8),
                new XmlReaderSettings { IgnoreWhitespace = true });
            return Load(reader);
        }

        public static Catalog Load(string catalogXml)
        {
            TextReader sourceData = new StringReader(catalogXml);
            XmlReader reader = XmlReader.Create(sourceData,
                new XmlReaderSettings { IgnoreWhitespace = true });
            return Load(reader);
        }

        public static Catalog Load(Uri fileLocation)
        {
            // The absolute URI string is handed to XmlReader, which resolves and opens the
            // resource itself.
            Catalog catalog = Load(XmlReader.Create(fileLocation.AbsoluteUri,
                new XmlReaderSettings { IgnoreWhitespace = true }));
            return catalog;
        }

        private static Catalog Load(XmlReader source)
        {
            // Positions the reader on the first content node, skipping the declaration and any
            // leading comments.
            XmlNodeType startingPoint = source.MoveToContent();
            Catalog catalog = new Catalog();
            var allElements = new List<IDataSeries>();

            // Helpers built on XNode.ReadFrom consume their whole element and leave the reader on
            // the following node. Unmatched nodes are stepped over with a single Read.
            while (!source.EOF)
            {
                if (source.IsStartElement(ResourceStrings.GetString(51295)))
                {
                    ParseArchitecturalDescriptions(catalog, source);
                }
                else if (source.IsStartElement(ResourceStrings.GetString(39363)))
                {
                    ParseHeaderData(catalog, source);
                }
                else if (source.IsStartElement(ResourceStrings.GetString(30555)))
                {
                    // DataSeries.FromXml receives whatever Provider has been parsed so far, so the
                    // header element must come before module elements for them to get one.
                    IDataSeries element = ParseModule(catalog, source);
                    allElements.Add(element);
                    // Dictionary.Add throws ArgumentException when two series share a name.
                    catalog.lookup.Add(element.Name, element);
                }
                else if (source.IsStartElement(ResourceStrings.GetString(381775)))
                {
                    // A later price or replacement section replaces an earlier one; when none
                    // appears, the default instances set on the fields remain.
                    catalog.Pricing = ParsePriceDetails(source);
                }
                else if (source.IsStartElement(ResourceStrings.GetString(381788)))
                {
                    catalog.Replacements = ParseRepairSection(source);
                }
                else
                {
                    source.Read();
                }
            }

            // The series list is attached only after the whole document has been read.
            catalog.components = allElements;
            return catalog;
        }

        private static void ParseHeaderData(Catalog catalog, XmlReader metaDataSegment)
        {
            XElement node = (XElement)XNode.ReadFrom(metaDataSegment);
            catalog.Provider = IdentifiedProvider.FromXml(node);
        }

        private static void ParseArchitecturalDescriptions(Catalog catalog, XmlReader architecturalDescriptions)
        {
            XElement node = (XElement)XNode.ReadFrom(architecturalDescriptions);
            // Only the presence of the child element counts; its content is not read.
            catalog.IsLocalOutline = node.Element(ResourceStrings.GetString(58996)) != null;
            // The date child must exist and match the exact format. AssumeUniversal reads an
            // offsetless value as UTC, and ToUniversalTime converts the locally adjusted result
            // back to a UTC value.
            catalog.UpdateDate = DateTime.ParseExact(node.Element(ResourceStrings.GetString(379024)).Value, ResourceStrings.GetString(2829)
                , CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();

            XElement weekNode = node.Element(ResourceStrings.GetString(379029));
            // Without a week element, the week is derived from UpdateDate, which is why the date
            // is parsed first.
            catalog.WeekNumber = (weekNode != null)
                ? YearWeek.Parse(weekNode.Value)
                : new YearWeek(catalog.UpdateDate);
        }

        private static IDataSeries ParseModule(Catalog catalog, XmlReader componentSegment)
        {
            return DataSeries.FromXml(catalog.Provider, componentSegment);
        }

        private static ItemCatalog2 ParsePriceDetails(XmlReader providerSegment)
        {
            return new ItemCatalog2((XElement)XNode.ReadFrom(providerSegment));
        }

        private static CategoryMap ParseRepairSection(XmlReader element)
        {
            return new CategoryMap((XElement)XNode.ReadFrom(element));
        }

        List<IDataSeries> components;
        DateTime updateDate;
        YearWeek weekNumber;

        bool isLocalOutline;
        /// <summary>
        /// Default empty instances let Pricing and Replacements be used when the document has no
        /// such section.
        /// </summary>
        ItemCatalog2 pricing = new ItemCatalog2();
        CategoryMap replacements = new CategoryMap();
    }
}
