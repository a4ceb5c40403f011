/*
 * Indexes items by geographic bounds in a binary tree stored in an array, where node i has
 * children 2i and 2i+1 and the root is 1. Node areas are not stored but recomputed from the index,
 * with levels alternately halving the region by longitude and by latitude and wrapping at the map
 * width. Insert walks down split nodes to the deepest node where the item fits in a single half,
 * then splits overfull nodes. Query and Remove2 instead find a start node by mapping box corners
 * onto a 64 by 32 leaf grid and taking their common ancestor, then scan that node's subtree or
 * ancestors.
 */
namespace Routing
{
	class TileIndex<TItem>
		where TItem : IPageSource, System.IEquatable<TItem>
	{
		private GeoBox currentRegion;
		private readonly long centerLongitude;
		private readonly long latitudeSpan;
		private readonly long longitudeSpan;
		private ushort[] spreadBitsTable;
		private byte[] compactBitsTable;
		/// <summary>
		/// Slot 0 is unused, and a node counts only after MarkExists is called on it.
		/// </summary>
		private GuardedCollection<TItem>[] nodes;
		public TileIndex(GeoBox region)
		{
			// Every slot is filled up front, so later code tests Exists rather than null.
			nodes = new GuardedCollection<TItem>[MaxTreeSize];
			for (int i = 0; i < MaxTreeSize; i++)
			{
				nodes[i] = new GuardedCollection<TItem>();
			}
			currentRegion = region;
			latitudeSpan = currentRegion.Height;
			longitudeSpan = currentRegion.Width;
			// Midpoint longitude of the region, which ToGridCoord uses to decide whether a point
			// lies across the map seam.
			centerLongitude = System.Convert.ToInt64(currentRegion.West + longitudeSpan / 2);
			BuildLookupTables();
		}
		private int Depth => 12;
		/// <summary>
		/// 2^12 = 4096 slots, so the deepest level is 11 (indices 2048 to 4095), matching the 64 by
		/// 32 leaf grid.
		/// </summary>
		private int MaxTreeSize => (int)System.Math.Pow(2, Depth);
		public void Insert(TItem item)
		{
			GeoBox bounds = item.Bounds;
			if (bounds.IsEmpty)
			{
				return;
			}
			// Descends only through nodes already split; an item touching both halves, or neither,
			// stays at the current node.
			int node = 1;
			while (node < MaxTreeSize && nodes[node].Exists && nodes[node].IsSplit)
			{
				int leftChild = node * 2;
				int rightChild = leftChild + 1;
				GeoBox leftBounds = GetNodeBounds(leftChild);
				GeoBox rightBounds = GetNodeBounds(rightChild);
				bool inLeft = leftBounds.Intersects(bounds);
				bool inRight = rightBounds.Intersects(bounds);
				if (inLeft && inRight)
				{
					break;
				}
				if (!inLeft && !inRight)
				{
					break;
				}
				node = (inLeft ? leftChild : rightChild);
			}
			if (!nodes[node].Exists)
			{
				nodes[node].MarkExists();
			}
			nodes[node].Add(item);
			// A split is attempted only while children 2·node and 2·node+1 still fit in the array;
			// at depth 11 nodes just grow.
			if (nodes[node].NeedsSplit && node * 2 < MaxTreeSize)
			{
				SplitNode(node);
			}
		}
		/// <summary>
		/// Starts at the node FindNodeIndex picks for the item's bounds and climbs to the root,
		/// removing from the first node that holds the item; returns false when none of those nodes
		/// does.
		/// </summary>
		public bool Remove2(TItem item)
		{
			for (int node = FindNodeIndex(item.Bounds); node > 0; node /= 2)
			{
				if (nodes[node].Exists && nodes[node].Remove(item))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Lazily yields intersecting items from the start node's whole subtree first, then from
		/// its ancestors, which hold items that straddle a split.
		/// </summary>
		public System.Collections.Generic.IEnumerable<TItem> Query(GeoBox bounds)
		{
			int i = FindNodeIndex(bounds);
			foreach (TItem item in GetDescendantItems(i))
			{
				if (item.Bounds.Intersects(bounds))
				{
					yield return item;
				}
			}
			foreach (TItem item2 in GetAncestorItems(i))
			{
				if (item2.Bounds.Intersects(bounds))
				{
					yield return item2;
				}
			}
		}
		private System.Collections.Generic.IEnumerable<TItem> GetAncestorItems(int index)
		{
			for (index /= 2; index > 0; index /= 2)
			{
				if (!nodes[index].Exists)
				{
					continue;
				}
				foreach (TItem item in nodes[index])
				{
					yield return item;
				}
			}
		}
		/// <summary>
		/// Post-order: both children's items come before the node's own, and recursion stops at
		/// nodes never marked as existing or at the last level.
		/// </summary>
		private System.Collections.Generic.IEnumerable<TItem> GetDescendantItems(int index)
		{
			if (!nodes[index].Exists)
			{
				yield break;
			}
			if (index * 2 < MaxTreeSize)
			{
				foreach (TItem item in GetDescendantItems(index * 2))
				{
					yield return item;
				}
				foreach (TItem item2 in GetDescendantItems(index * 2 + 1))
				{
					yield return item2;
				}
			}
			foreach (TItem item3 in nodes[index])
			{
				yield return item3;
			}
		}
		private void SplitNode(int index)
		{
			int leftChild = index * 2;
			int rightChild = leftChild + 1;
			GeoBox leftBounds = GetNodeBounds(leftChild);
			GeoBox rightBounds = GetNodeBounds(rightChild);
			if (!nodes[leftChild].Exists)
			{
				nodes[leftChild].MarkExists();
			}
			if (!nodes[rightChild].Exists)
			{
				nodes[rightChild].MarkExists();
			}
			// Items overlapping both halves stay here; the others are gathered in list and removed
			// only after the loop, so the collection is not changed while it is enumerated.
			GuardedCollection<TItem> nodeItems = nodes[index];
			System.Collections.Generic.List<TItem> list = new System.Collections.Generic.List<TItem>();
			foreach (TItem item in nodeItems)
			{
				GeoBox itemBounds = item.Bounds;
				bool inLeft = leftBounds.Intersects(itemBounds);
				bool inRight = rightBounds.Intersects(itemBounds);
				if (!inLeft || !inRight)
				{
					if (inLeft)
					{
						nodes[leftChild].Add(item);
					}
					else if (inRight)
					{
						nodes[rightChild].Add(item);
					}
					if (!inLeft && !inRight)
					{
						throw new System.ArithmeticException(ResourceStrings.GetString(81120));
					}
					list.Add(item);
				}
			}
			foreach (TItem item2 in list)
			{
				bool removed = nodeItems.Remove(item2);
			}
			nodeItems.IsSplit = true;
			// Children are split recursively only when their own children (4·index and up) still
			// fit in the array.
			if (leftChild * 2 < MaxTreeSize)
			{
				if (nodes[leftChild].NeedsSplit)
				{
					SplitNode(leftChild);
				}
				if (nodes[rightChild].NeedsSplit)
				{
					SplitNode(rightChild);
				}
			}
		}
		/// <summary>
		/// At depth d the region is cut into 2^ceil(d/2) columns and 2^floor(d/2) rows, so
		/// longitude is halved first. For index 3 (X 1, Y 0, depth 1), west is West + Width/2 and
		/// east is West + Width.
		/// </summary>
		private GeoBox GetNodeBounds(int index)
		{
			TileCoord coord = GetNodeCoord(index);
			long lonOffset = coord.X * longitudeSpan;
			long latOffset = coord.Y * latitudeSpan;
			int lonDivisor = 1 << (coord.Depth + 1) / 2;
			int latDivisor = 1 << coord.Depth / 2;
			long west = currentRegion.West + lonOffset / lonDivisor;
			long east = currentRegion.West + (lonOffset + longitudeSpan) / lonDivisor;
			// Longitudes beyond ±MapWidthHalf are shifted by one MapWidth so that boxes crossing
			// the seam stay in the encoded range.
			if (east > CoordinateEncoding.MapWidthHalf)
			{
				east -= CoordinateEncoding.MapWidth;
			}
			else if (east < -CoordinateEncoding.MapWidthHalf)
			{
				east += CoordinateEncoding.MapWidth;
			}
			if (west > CoordinateEncoding.MapWidthHalf)
			{
				west -= CoordinateEncoding.MapWidth;
			}
			else if (west < -CoordinateEncoding.MapWidthHalf)
			{
				west += CoordinateEncoding.MapWidth;
			}
			int south = (int)(currentRegion.South + latOffset / latDivisor);
			int north = (int)(currentRegion.South + (latOffset + latitudeSpan) / latDivisor);
			return GeoBox.FromBounds(north, south, (int)east, (int)west);
		}
		/// <summary>
		/// Depth is floor(log2(index)) and offset is the position within that level;
		/// compactBitsTable splits the offset into its even and odd bits. Example: index 5 gives
		/// depth 2 and offset 1, so X is 0 and Y is 1.
		/// </summary>
		private TileCoord GetNodeCoord(int index)
		{
			int depth = -1;
			int levelSize = 1;
			for (; levelSize <= index; levelSize <<= 1)
			{
				depth++;
			}
			int offset = index - (levelSize >> 1);
			int evenBits;
			int oddBits;
			if (offset < 256)
			{
				evenBits = compactBitsTable[offset];
				oddBits = compactBitsTable[offset >> 1];
			}
			else
			{
				evenBits = compactBitsTable[offset & 255];
				evenBits |= compactBitsTable[(offset >> 8) & 255] << 4;
				oddBits = compactBitsTable[(offset >> 1) & 255];
				oddBits |= compactBitsTable[(offset >> 9) & 255] << 4;
			}
			bool isEvenDepth = (depth & 1) == 0;
			return new TileCoord
			{
				X = (isEvenDepth ? oddBits : evenBits), Y = (isEvenDepth ? evenBits : oddBits), Depth = depth
			};
		}
		/// <summary>
		/// A box covering both of the region's east and west edges can only be placed at the root.
		/// Otherwise both corners become leaf indices, and shifting both right until they match
		/// gives their deepest common ancestor; for example, 2050 and 2051 meet at 1025.
		/// </summary>
		private int FindNodeIndex(GeoBox bounds)
		{
			bool spansEast = SpansLongitude(bounds, currentRegion.East);
			bool spansWest = SpansLongitude(bounds, currentRegion.West);
			if (spansEast && spansWest)
			{
				return 1;
			}
			TileCoord lowerCoord = ToGridCoord(bounds.SouthWest);
			TileCoord upperCoord = ToGridCoord(bounds.NorthEast);
			// A box crossing one edge is stretched to that side of the grid, because ToGridCoord
			// only clamps the outside corner.
			if (spansEast)
			{
				upperCoord.X = MaxGpsGridWidth;
			}
			else if (spansWest)
			{
				lowerCoord.X = 0;
			}
			int lowerIndex = GetLeafIndex(lowerCoord);
			int upperIndex = GetLeafIndex(upperCoord);
			while (lowerIndex != upperIndex)
			{
				lowerIndex >>= 1;
				upperIndex >>= 1;
			}
			return lowerIndex;
		}
		/// <summary>
		/// Interleaves bits into a depth-11 leaf: X takes even bit positions, Y takes odd ones, and
		/// 2048 is added. For X 1 and Y 1: 2 + 1 + 2048 = 2051.
		/// </summary>
		private int GetLeafIndex(TileCoord coord)
		{
			int level = Depth - 1;
			int result;
			if ((level & 1) == 0)
			{
				result = (spreadBitsTable[coord.X] << 1) + spreadBitsTable[coord.Y] + (1 << level);
			}
			else
			{
				result = (spreadBitsTable[coord.Y] << 1) + spreadBitsTable[coord.X] + (1 << level);
			}
			return result;
		}
		/// <summary>
		/// When East &lt; West the box wraps across the seam and covers longitudes at or above West
		/// or at or below East; otherwise it covers West through East inclusive.
		/// </summary>
		private bool SpansLongitude(GeoBox box, int longitude)
		{
			if (box.East < box.West)
			{
				if (box.East < longitude)
				{
					return box.West <= longitude;
				}
				return true;
			}
			return box.East >= longitude && box.West <= longitude;
		}
		/// <summary>
		/// The offset is shifted by one MapWidth when the point lies more than half a map from the
		/// region's center, so points just across the seam land next to the region.
		/// </summary>
		private TileCoord ToGridCoord(GeoPoint point)
		{
			long lonOffset = (long)point.EncodedLongitude - currentRegion.West;
			if (currentRegion.West < currentRegion.East)
			{
				if (centerLongitude < 0)
				{
					if (point.EncodedLongitude > centerLongitude + CoordinateEncoding.MapWidthHalf)
					{
						lonOffset -= CoordinateEncoding.MapWidth;
					}
				}
				else if (point.EncodedLongitude < centerLongitude - CoordinateEncoding.MapWidthHalf)
				{
					lonOffset += CoordinateEncoding.MapWidth;
				}
			}
			else if (centerLongitude < 0)
			{
				if (point.EncodedLongitude < centerLongitude + CoordinateEncoding.MapWidthHalf)
				{
					lonOffset += CoordinateEncoding.MapWidth;
				}
			}
			else if (point.EncodedLongitude < centerLongitude - CoordinateEncoding.MapWidthHalf)
			{
				lonOffset += CoordinateEncoding.MapWidth;
			}
			long latOffset = (long)point.EncodedLatitude - currentRegion.South;
			// Scales to 64 columns and 32 rows, then clamps; with a span of 6400, an offset of
			// 3250 gives x = 3250·64/6400 = 32.
			int x = (int)(lonOffset * GridWidth / longitudeSpan);
			int y = (int)(latOffset * GridHeight / latitudeSpan);
			return new TileCoord
			{
				X = MathExtensions2.Clamp(x, 0, MaxGpsGridWidth), Y = MathExtensions2.Clamp(y, 0, MaxGpsGridHeight)
			};
		}
		/// <summary>
		/// spreadBitsTable moves bit j to bit 2j (5 becomes 17); compactBitsTable reverses this,
		/// gathering bits 0, 2, 4 and 6 (17 becomes 5).
		/// </summary>
		private void BuildLookupTables()
		{
			spreadBitsTable = new ushort[256];
			compactBitsTable = new byte[256];
			for (int i = 0; i < 256; i++)
			{
				int spread = 0;
				for (int j = 0; j < Depth; j++)
				{
					if ((i & (1 << j)) > 0)
					{
						spread |= 1 << j + j;
					}
				}
				spreadBitsTable[i] = (ushort)spread;
			}
			for (int k = 0; k < 256; k++)
			{
				int compact = 0;
				for (int l = 0; l < 8; l++)
				{
					if ((k & (1 << l + l)) > 0)
					{
						compact |= 1 << l;
					}
				}
				compactBitsTable[k] = (byte)compact;
			}
		}
		/// <summary>
		/// 11 split levels give 6 longitude halvings (64 columns) and 5 latitude halvings (32
		/// rows).
		/// </summary>
		private int GridWidth => 1 << Depth / 2;
		private int GridHeight => 1 << (Depth - 1) / 2;
		private int MaxGpsGridWidth => GridWidth - 1;
		private int MaxGpsGridHeight => GridHeight - 1;
		/// <summary>
		/// Mutable holder for column, row and tree depth; FindNodeIndex overwrites X on the
		/// returned objects.
		/// </summary>
		private class TileCoord
		{
			private int x;
			private int y;
			private int depth;
			public int X
			{
				get
				{
					return x;
				}
				set
				{
					x = value;
				}
			}
			public int Y
			{
				get
				{
					return y;
				}
				set
				{
					y = value;
				}
			}
			public int Depth
			{
				get
				{
					return depth;
				}
				set
				{
					depth = value;
				}
			}
		}
	}
}
