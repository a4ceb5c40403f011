#nullable enable
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    /// <summary>
    /// Contains a collection of <see cref="ProductItem"/>s.
    /// </summary>
    /// <remarks>
    /// Not all of these are purchaseable, in which case their <see cref="ProductItem.ForSale"/> property will be <see langword="false"/>.
    /// </remarks>
    internal class ItemCatalog2
    {
        private ILookup<string, ProductItem> componentLookup;

        /// <summary>
        /// Create an empty collection, one with no <see cref="ProductItem"/>s.
        /// </summary>
        public ItemCatalog2()
        {
            var components = new List<ProductItem>();
            // An empty lookup keeps the lookup field non-null, so queries report "not found"
            // instead of throwing.
            componentLookup = components.ToLookup(c => c.Code);
        }

        /// <summary>
        /// Create an <see cref="ItemCatalog2"/> collection from the master pricing table element.
        /// </summary>
        /// <param name="x"></param>
        public ItemCatalog2(XElement x)
        {
            // Only direct "Components" children are read. Items sharing a code are grouped under
            // one key, and the later lookups use the first one in document order.
            componentLookup = x.Elements("Components").Select(c => new ProductItem(c)).ToLookup(c => c.Code);
        }

        /// <summary>
        /// Return the item for the given code.
        /// </summary>
        /// <remarks>
        /// This method will return the first <see cref="ProductItem"/> instance it finds for 
        /// the given code. Codes are expected to be unique, but the file may not enforce this. 
        /// The caller should call <see cref="ContainsCode(string)"/> first to ensure the collection contains the code.
        /// 
        /// Note the case sensitivity for the code.
        /// </remarks>
        /// <param name="componentId">A String that is the unique code of the <see cref="ProductItem"/>.</param>
        internal ProductItem GetItem(string componentId) => componentLookup[componentId].First();

        /// <summary>
        /// Returns a value indicating whether the item with the given code
        /// is not for sale.
        /// </summary>
        /// <remarks>
        /// The caller should call <see cref="ContainsCode(string)"/> first to ensure the collection contains an item with the given code.
        /// </remarks>
        /// <param name="componentId">A unique String identification for the item.</param>
        /// <returns><see langword="true"/> if the item exists and is discontinued, <see langword="false"/> if the collection is empty.</returns>
        public bool IsUnavailable(string componentId)
        {
            // An empty catalogue counts every code as available. A non-empty catalogue still
            // throws through GetItem when the code is absent.
            if (componentLookup.Any())
                return !GetItem(componentId).ForSale;
            return false;
        }

        /// <summary>
        /// Returns a value indicating whether the collection contains
        /// an item with the given code.
        /// </summary>
        /// <param name="componentId">A unique String identification for the item.</param>
        /// <returns><see langword="true"/> if the collection contains the code, <see langword="false"/> otherwise.</returns>
        public bool ContainsCode(string componentId) => componentLookup.Contains(componentId);

        /// <summary>
        /// Returns true if the item exists and has a price for the given number.
        /// </summary>
        /// <param name="componentID">The unique String code of the item.</param>
        /// <param name="priceTierNum">The number of the associated price.</param>
        /// <returns><see langword="true"/> if the item exists and has the price, <see langword="false"/> otherwise.</returns>
        public bool HasWeekPrice(string componentID, int priceTierNum)
        {
            if (!ContainsCode(componentID))
                return false;
            // Reading the first item matches GetItem, so duplicate codes resolve the same way in
            // every query.
            var modifiers = componentLookup[componentID].First().Prices;
            for (int i = 0; i < modifiers.Length; i++)
            {
                if (modifiers[i].Week == priceTierNum)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the price for an item according to the specified code and price 
        /// number.
        /// </summary>
        /// <param name="componentID">The unique String code of the item.</param>
        /// <param name="tierNum">The number of the associated price.</param>
        /// <returns>the price as a <see cref="decimal"/> value, or <see langword="null"/> if it doesn't exist.</returns>
        public decimal? GetPrice(string componentID, int tierNum)
        {
            // An unknown code and a known item without that week both return null, so the caller
            // cannot tell them apart.
            if (componentLookup.Contains(componentID))
            {
                foreach (var modifier in componentLookup[componentID].First().Prices)
                {
                    if (modifier.Week == tierNum)
                        return modifier.Amount;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the title of the item with the given code.
        /// </summary>
        /// <param name="componentId">The unique String code of the item.</param>
        /// <returns>
        ///  The title as a String, or <see cref="string.Empty"/> if there is no
        ///  associated item.
        ///  </returns>
        public string GetTitle(string componentId)
        {
            // An unknown code gives an empty title, the same result as a known item with no
            // Description attribute.
            if (!componentLookup.Contains(componentId))
                return string.Empty;
            var component = componentLookup[componentId].First();
            return component.Title;
        }
        /// <summary>
        /// Returns true if this collection contains no items.
        /// </summary>
        public bool IsEmpty => !componentLookup.Any();

    }
}
