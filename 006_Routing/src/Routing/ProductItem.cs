#nullable enable
using System;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    internal class ProductItem
    {
        public readonly string Code;
        public readonly string Title;
        public readonly ProductPrice[] Prices;
        private bool _forSale = true;
        internal ProductItem(XElement element)
        {
            // The explicit string conversion yields null when the Item attribute is absent, so
            // Code can be null.
            Code = (string) element.Attribute("Item");
            var description = element.Attribute("Description");
            if (description is null)
                Title = string.Empty;
            else
                Title = description.Value;
            // Every attribute whose name contains "Price-" becomes a price; the rest of the name
            // must parse as an int, or construction throws. For example, "Price-12" with value
            // 9.50 gives week 12 at 9.50.
            Prices = element.Attributes().Where(attr => attr.Name.ToString().Contains("Price-")).Select(attr => new ProductPrice((decimal) attr, ParseNumber(attr.Name.ToString()))).ToArray();
            // A missing ForSale attribute defaults to true; a present attribute that is not a
            // valid xs:boolean throws.
            var forSale = (bool?) element.Attribute("ForSale") ?? true;
            _forSale = forSale;
        }

        ProductItem(string item, string description, bool forSale)
        {
            Code = item;
            Title = description;
            Prices = new ProductPrice[0];
            _forSale = forSale;
        }

        /// <summary>
        /// Items built here have no prices and are never for sale, so HasAnyPrice is false for
        /// them.
        /// </summary>
        internal static ProductItem Create(string item, string description)
        {
            return new ProductItem(item, description, false);
        }

        /// <summary>
        /// Only the "Price-" text is removed, so the rest of the name must be a bare integer, and a
        /// sign is accepted.
        /// </summary>
        internal static int ParseNumber(string nameAndNumber) => int.Parse(nameAndNumber.Replace("Price-", string.Empty));
        public decimal? GetPrice(int tierNumber)
        {
            // The first price with a matching week wins if the XML repeats a week.
            foreach (var modifier in Prices)
            {
                if (modifier.Week == tierNumber)
                    return modifier.Amount;
            }
            return null;
        }
        public bool ForSale
        {
            get => _forSale;
            set => _forSale = value;
        }
        /// <summary>
        /// Return whether this item has a price for the specified number.
        /// Note that an item may be <b>discontinued</b> but return true for this method.
        /// </summary>
        /// <remarks>
        /// Discontinued items are not for sale, see the accessor <see cref="ForSale"/> for that.
        /// </remarks>
        /// <param name="tierNumber"></param>
        /// <returns></returns>
        public bool HasWeekPrice(int tierNumber) => Prices.Select(m => m.Week).Contains(tierNumber);
        /// <summary>
        /// This is true only when at least one price exists and the item is for sale, unlike
        /// HasWeekPrice, which ignores ForSale.
        /// </summary>
        public bool HasAnyPrice => Prices.Any() && ForSale;
    }
    /// <summary>
    /// A ProductPrice is a price of an item for a given number.
    /// </summary>

    struct ProductPrice
    {
        public readonly decimal Amount;
        public readonly int Week;

        public ProductPrice(decimal value, int tier)
        {
            Amount = value;
            Week = tier;
        }
    }
}
