using System.Collections.Generic;

namespace Routing
{
	/// <summary>
	/// Holds bounded items inside an area and returns those whose box meets a query box.
	/// </summary>
	internal class ItemCache<T> where T : IGeoBounded
	{
		private readonly LatLngRect bounds;
		private readonly List<T> items = new List<T>();

		public ItemCache(LatLngRect bounds)
		{
			this.bounds = bounds;
		}

		public void Add(T item)
		{
			items.Add(item);
		}

		public void Insert(T item)
		{
			Add(item);
		}

		public IEnumerable<T> Fetch(ref LatLngRect box)
		{
			return Fetch(box);
		}

		private IEnumerable<T> Fetch(LatLngRect query)
		{
			foreach (T item in items)
			{
				LatLngRect itemBox = item.BoundingBox;
				if (query.Intersects2(in itemBox))
					yield return item;
			}
		}
	}
}
