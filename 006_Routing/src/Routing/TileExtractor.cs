/*
 * Splits a VolumeImage into one image per tile of a Routing.TileGrid. ExtractTiles builds a
 * TileGrid index of source row and column ranges per tile, copies each tile's values out of the
 * full grid, and then builds a chunk and image for every cell. ExtractTilesByZoom instead steps
 * fixed degree spans over longitude -180..180 and latitude -81..81. For each step it crops the
 * chunk header and pulls payload bytes and mask bits straight from the packed image data.
 * GetMaskOffsets must run first there, because the masked payload path looks up each tile's start
 * offset in its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
	internal static class TileExtractor
	{
		/// <summary>
		/// A tile plus a row and column inside it, as produced by ToTileAddress.
		/// </summary>
		public struct TileAddress
		{
			public readonly TileCell Tile2;

			public readonly int Row;

			public readonly int Column;

			public TileAddress(TileCell tile, int row, int column)
			{
				Tile2 = tile;
				Row = row;
				Column = column;
			}
		}

		public class TileGrid
		{
			/// <summary>
			/// One tile's source index ranges, the coordinates at the ends of those ranges, and a
			/// Values buffer sized [RowRange.Count, ColumnRange.Count] that ExtractTiles fills.
			/// </summary>
			public class GridCell
			{
				public TileCell Tile
				{
					get;
					private set;
				}

				public IndexRange RowRange
				{
					get;
					private set;
				}

				public IndexRange ColumnRange
				{
					get;
					private set;
				}

				public MilliSpan LatFirst
				{
					get;
					private set;
				}

				public MilliSpan LatLast
				{
					get;
					private set;
				}

				public MilliSpan LonFirst
				{
					get;
					private set;
				}

				public MilliSpan LonLast
				{
					get;
					private set;
				}

				public double[,] Values
				{
					get;
					private set;
				}

				public GridCell(TileCell tile, IndexRange rowRange, IndexRange columnRange, MilliSpan latFirst, MilliSpan latLast, MilliSpan lonFirst, MilliSpan lonLast)
				{
					Tile = tile;
					RowRange = rowRange;
					ColumnRange = columnRange;
					LatFirst = latFirst;
					LatLast = latLast;
					LonFirst = lonFirst;
					LonLast = lonLast;
					Values = new double[rowRange.Count, columnRange.Count];
				}

				public override string ToString()
				{
					return $"[ {RowRange.Count}, {ColumnRange.Count}, {LatFirst}, {LatLast}, {LonFirst}, {LonLast} ]";
				}
			}

			public struct IndexRange
			{
				public int Start;

				public int End;

				public IndexRange(int start, int end)
				{
					Start = start;
					End = end;
				}

				public int Count
				{
					get
					{
						// Inclusive count, except that equal ends give 0. For example, (5, 9)
						// gives 5 and (5, 5) gives 0, so a one-index range counts as empty, as
						// does a default (0, 0) range.
						if (End != Start)
						{
							return End - Start + 1;
						}
						return 0;
					}
				}

				public override string ToString()
				{
					return string.Format(ResourceStrings.GetString(470695), Start, End);
				}
			}

			/// <summary>
			/// Keyed by tile Id; Dictionary.Add throws if two tiles share an Id.
			/// </summary>
			private Dictionary<string, GridCell> cells = new Dictionary<string, GridCell>();

			public IEnumerable<GridCell> Cells => cells.Values;

			public TileGrid(VolumeImage image, Routing.TileGrid grid)
			{
				int tileSize = (int)grid.TileSize;
				ChunkData layout = image.Shape.LatLonGrid;
				IndexRange[] latRanges = new IndexRange[grid.NumberOfTilesLatitudinally];
				// Walks down from the last row index past every row whose latitude lies above
				// MaxLatitude scaled by 1000, so the first tile row starts at the highest row not
				// above that bound.
				int latIndex = (int)layout.RowCount - 1;
				while (layout.LatitudeAt(latIndex).FixedPoint > grid.MaxLatitude * 1000)
				{
					latIndex--;
				}
				for (int row = 0; latIndex >= 0 && row < grid.NumberOfTilesLatitudinally; row++)
				{
					// Lower edge of this tile row. With MaxLatitude 60 and tileSize 5, row 1 gives
					// 60000 - 5000 - 5000 = 50000.
					int bottom = grid.MaxLatitude * 1000 - row * tileSize * 1000 - tileSize * 1000;
					int end = latIndex;
					int start = latIndex;
					// Moves start down while the latitude is still above the edge, so the first
					// index at or below the edge is included. The decrement after the loop then
					// makes the next row begin one index below it.
					while (layout.LatitudeAt(start).FixedPoint > bottom)
					{
						latIndex--;
						start--;
					}
					latIndex--;
					latRanges[row] = new IndexRange(start, end);
				}
				IndexRange[] lonRanges = new IndexRange[grid.NumberOfTilesLongitudinally];
				int lonIndex = 0;
				// Skips forward to the first column at or east of MinLongitude scaled by 1000.
				while (layout.LongitudeAt(lonIndex).FixedPoint < grid.MinLongitude * 1000)
				{
					lonIndex++;
				}
				for (int column = 0; lonIndex < layout.ColumnCount && column < grid.NumberOfTilesLongitudinally; column++)
				{
					// Right edge of this tile column. With MinLongitude -10 and tileSize 5, column
					// 0 gives -10000 + 0 + 5000 = -5000.
					int right = grid.MinLongitude * 1000 + column * tileSize * 1000 + tileSize * 1000;
					int end = lonIndex;
					int start = lonIndex;
					// Extends end while the next column is still west of the edge, never past the
					// last column index.
					while (lonIndex < (int)layout.ColumnCount - 1 && layout.LongitudeAt(end + 1).FixedPoint < right)
					{
						lonIndex++;
						end++;
					}
					lonIndex++;
					lonRanges[column] = new IndexRange(start, end);
				}
				// Ranges that the loops above never reached stay at their default (0, 0) and so
				// produce empty cells.
				for (int row = 0; row < grid.NumberOfTilesLatitudinally; row++)
				{
					for (int column = 0; column < grid.NumberOfTilesLongitudinally; column++)
					{
						IndexRange lonRange = lonRanges[column];
						IndexRange latRange = latRanges[row];
						// The longitude range becomes the cell's RowRange and the latitude range
						// its ColumnRange. ExtractTiles keeps that same order when it sets the
						// layout counts.
						GridCell cell = new GridCell(grid.GetTile(row, column), lonRange, latRange, layout.LatitudeAt(latRange.Start), layout.LatitudeAt(latRange.End), layout.LongitudeAt(lonRange.Start), layout.LongitudeAt(lonRange.End));
						cells.Add(cell.Tile.Id, cell);
					}
				}
			}

			public GridCell GetCell(TileCell tile)
			{
				return GetCell(tile.Id);
			}

			public GridCell GetCell(string key)
			{
				GridCell value;
				// Returns null when no cell has the key.
				cells.TryGetValue(key, out value);
				return value;
			}
		}

		/// <summary>
		/// Maps sample indices to a tile and a position inside it. Integer division truncates, and
		/// a zero increment throws DivideByZeroException.
		/// </summary>
		public static TileAddress ToTileAddress(ref ChunkData layout, Routing.TileGrid grid, int lonIndex, int latIndex)
		{
			int tileSize = (int)grid.TileSize;
			// Samples per tile along longitude. For example, tileSize 5 with an increment of 250
			// gives 5000 / 250 = 20.
			int lonPerTile = tileSize * 1000 / layout.LongitudeIncrement.FixedPoint;
			int latPerTile = tileSize * 1000 / layout.LatitudeIncrement.FixedPoint;
			int row = lonIndex % lonPerTile;
			// Counts from the opposite end of the tile. With latIndex 3 and latPerTile 20, this
			// gives 20 - 3 - 1 = 16.
			int column = latPerTile - latIndex % latPerTile - 1;
			int tileColumn = lonIndex / lonPerTile;
			int tileRow = latIndex / latPerTile;
			// Flips the tile row so that grid rows count from the other end. With 4 rows, tileRow
			// 0 gives gridRow 3.
			int gridRow = grid.NumberOfTilesLatitudinally - tileRow - 1;
			return new TileAddress(grid.GetTile(gridRow, tileColumn), row, column);
		}

		public static TileGroupCollection ExtractTiles(this VolumeImage image, Routing.TileGrid grid)
		{
			double[,] all = image.ToGrid();
			TileGroupCollection groups = new TileGroupCollection();
			TileGrid tileGrid = new TileGrid(image, grid);
			// All values are copied before any image is built, so every cell's buffer is complete
			// before the second loop.
			foreach (TileGrid.GridCell cell in tileGrid.Cells)
			{
				for (int i = 0; i < cell.RowRange.Count; i++)
				{
					int row = i + cell.RowRange.Start;
					for (int j = 0; j < cell.ColumnRange.Count; j++)
					{
						int column = j + cell.ColumnRange.Start;
						cell.Values[i, j] = all[row, column];
					}
				}
			}
			foreach (TileGrid.GridCell cell in tileGrid.Cells)
			{
				ChunkData layout = image.Shape.LatLonGrid;
				// Overwrites the source layout's bounds and counts with this cell's values; the
				// counts are truncated to ushort.
				layout.FirstLatitude = cell.LatFirst;
				layout.LastLatitude = cell.LatLast;
				layout.FirstLongitude = cell.LonFirst;
				layout.LastLongitude = cell.LonLast;
				layout.ColumnCount = (ushort)cell.RowRange.Count;
				layout.RowCount = (ushort)cell.ColumnRange.Count;
				Chunk chunk = new Chunk(image.Shape.Header, layout);
				groups.Groups.Add(new TileGroup(cell.Tile, VolumeImage.Create(image, chunk, cell.Values)));
			}
			return groups;
		}

		public static TileGroupCollection ExtractTilesByZoom(this VolumeImage image, Routing.TileGrid grid)
		{
			Angle4 tileSpan = Angle4.FromDegrees(grid.TileSize);
			int zoom = (int)grid.TileSize;
			double lonStart = -180.0;
			double lonEnd = 180.0;
			double latStart = -81.0;
			double latEnd = 81.0;
			short noDataValue = image.Info.DecimalScale;
			// Samples per tile side. For example, TileSize 3 with a 0.25 degree increment gives
			// 12.
			int tileWidth = (int)(zoom / image.Shape.LatLonGrid.LongitudeIncrement.ToQuantity().Degrees);
			int tileHeight = (int)(zoom / image.Shape.LatLonGrid.LatitudeIncrement.ToQuantity().Degrees);
			int rowLength = (int)image.Shape.GetWidth();
			int valueSize = image.Data.Header.BitsPerValue;
			Dictionary<int, int> maskOffsets = GetMaskOffsets(image, tileSpan, MathExtensions2.ToAngle(lonStart, Severity2.None), MathExtensions2.ToAngle(lonEnd, Severity2.None), MathExtensions2.ToAngle(latStart, Severity2.None), MathExtensions2.ToAngle(latEnd, Severity2.None), tileWidth, tileHeight);
			int rowCount = 0;
			// Position, in samples, of the current tile's top-left corner within the row-major
			// source data.
			int offset = 0;
			TileGroupCollection groups = new TileGroupCollection();
			for (double latitude = latStart; latitude < latEnd; latitude += grid.TileSize)
			{
				for (double longitude = lonStart; longitude < lonEnd; longitude += grid.TileSize)
				{
					Chunk chunk = CropChunk(image.Shape, MathExtensions2.ToAngle(latitude, Severity2.None), MathExtensions2.ToAngle(longitude, Severity2.None), tileSpan);
					Payload payload = ExtractPayload(image.Data, image.Mask, chunk, noDataValue, valueSize, tileWidth, tileHeight, rowLength, offset, maskOffsets);
					VolumeImage tileImage = new VolumeImage
					{
						Frame = image.Frame,
						Info = image.Info,
						Shape = chunk,
						Data = payload
					};
					if (image.Mask != null)
					{
						BitMask mask = ExtractMask(image.Mask, image.Shape, tileWidth, tileHeight, rowLength, offset);
						tileImage.Mask = mask;
					}
					tileImage.RecalculateSize();
					// Takes the first tile whose Extent IsBefore the box built from this step. If
					// none matches, list[0] throws ArgumentOutOfRangeException.
					List<TileCell> list = grid.GetTiles().Where(tile => tile.Extent.IsBefore(new GeoBox(latitude - zoom, latitude, longitude + zoom, longitude, Severity2.None))).ToList();
					groups.Groups.Add(new TileGroup(list[0], tileImage));
					offset += tileWidth;
				}
				rowCount++;
				int rowsDone = rowCount * tileHeight;
				// Jumps to the start of the next tile row. With rowLength 1440 and tileHeight 12,
				// the first jump lands on 17280.
				offset = rowLength * rowsDone;
			}
			return groups;
		}

		/// <summary>
		/// Walks the same tile order as ExtractTilesByZoom and records, for each tile's start
		/// offset, how many mask bits are set before it. Each tile adds its first row's set bits,
		/// and after every tile row the remaining tileHeight - 1 full rows are counted. The keys
		/// must match the offsets that ExtractPayload looks up, or the lookup throws
		/// KeyNotFoundException.
		/// </summary>
		private static Dictionary<int, int> GetMaskOffsets(VolumeImage image, Angle4 span, Angle4 lonStart, Angle4 lonEnd, Angle4 latStart, Angle4 latEnd, int tileWidth, int tileHeight)
		{
			if (image.Mask == null)
			{
				return null;
			}
			Dictionary<int, int> result = new Dictionary<int, int>();
			int rowLength = (int)image.Shape.GetWidth();
			int offset = 0;
			int maskOffset = 0;
			for (Angle4 latitude = latStart; Angle4.LessThan(latitude, latEnd); latitude = Angle4.Add(latitude, span))
			{
				for (Angle4 longitude = lonStart; Angle4.LessThan(longitude, lonEnd); longitude = Angle4.Add(longitude, span))
				{
					result.Add(offset, maskOffset);
					int setBits = BitSequences.EnumerateBits(image.Mask.Bytes, offset).Take(tileWidth).Count(bit => bit);
					offset += tileWidth;
					maskOffset += setBits;
				}
				int remaining = rowLength * (tileHeight - 1);
				int remainingBits = BitSequences.EnumerateBits(image.Mask.Bytes, offset).Take(remaining).Count(bit => bit);
				offset += remaining;
				maskOffset += remainingBits;
			}
			return result;
		}

		private static Chunk CropChunk(this Chunk chunk, Angle4 latitude, Angle4 longitude, Angle4 span)
		{
			// Only representation type 0 is handled; any other value throws.
			if (chunk.Header.RepresentationType != 0)
			{
				throw new NotSupportedException("1KMAreasTC is not supported for your task.");
			}
			ChunkData layout = chunk.LatLonGrid;
			ChunkHeader header = chunk.Header;
			layout.FirstLatitude = MilliSpan.FromSeconds(latitude);
			layout.FirstLongitude = MilliSpan.FromSeconds(longitude);
			// The last sample sits one increment short of the span's far edge, so the range is
			// inclusive.
			layout.LastLatitude = MilliSpan.FromSeconds(Angle4.Subtract(Angle4.Add(latitude, span), chunk.LatLonGrid.LatitudeIncrement.ToQuantity()));
			layout.LastLongitude = MilliSpan.FromSeconds(Angle4.Subtract(Angle4.Add(longitude, span), chunk.LatLonGrid.LongitudeIncrement.ToQuantity()));
			// For example, a 3 degree span at a 0.25 degree increment gives 12 columns; any
			// fraction is truncated.
			double lonCount = span.Degrees / layout.LongitudeIncrement.ToQuantity().Degrees;
			layout.ColumnCount = (ushort)lonCount;
			double latCount = span.Degrees / layout.LatitudeIncrement.ToQuantity().Degrees;
			layout.RowCount = (ushort)latCount;
			return new Chunk(header, layout);
		}

		private static BitMask ExtractMask(BitMask mask, Chunk shape, int width, int height, int rowLength, int offset)
		{
			if (mask == null)
			{
				return null;
			}
			int bitsPerValue = 1;
			// Reads one bit per value from a window of width × height, stepping rowLength bits per
			// row, starting at offset.
			int unusedBits = CalculateUnusedBits(bitsPerValue * width * height);
			byte[] bytes = BitSequences.EnumerateInterleavedBytes(mask.Bytes, bitsPerValue, offset, width, height, rowLength).ToArray();
			SectionHeader header = mask.Header;
			// Section length covers the header plus the new bytes, and UnusedBits records the
			// padding in the last byte.
			header.Length = SectionHeader.Size + (uint)bytes.Length;
			header.UnusedBits = (byte)unusedBits;
			return new BitMask(header, bytes, width, height, shape.GetResolution());
		}

		private static Payload ExtractPayload(Payload payload, BitMask mask, Chunk chunk, short noDataValue, int valueSize, int width, int height, int rowLength, int offset, Dictionary<int, int> maskOffsets)
		{
			int unusedBits = CalculateUnusedBits(valueSize * width * height);
			IEnumerable<byte> source = null;
			if (mask == null)
			{
				// Without a mask, values are read at the same window positions as the mask bits.
				source = BitSequences.EnumerateInterleavedBytes(payload.Bytes, valueSize, offset, width, height, rowLength);
			}
			else
			{
				// With a mask, the count of set bits before this tile's offset is passed along
				// with the mask bytes as the payload starting point.
				int maskOffset = maskOffsets[offset];
				source = BitSequences.EnumerateByteTranspose(payload.Bytes, valueSize, offset, maskOffset, width, height, rowLength, mask.Bytes);
			}
			byte[] bytes = source.ToArray();
			Header header = payload.Header;
			header.Length = Header.Size + (uint)bytes.Length;
			header.UnusedBits = (byte)unusedBits;
			return new Payload(header, bytes);
		}

		private static int CalculateUnusedBits(int bitCount)
		{
			// Padding needed to fill the last byte. For example, 10 bits gives 8 - 2 = 6, and 144
			// bits gives 8, which the next check turns into 0.
			int unused = 8 - bitCount % 8;
			if (unused == 8)
			{
				unused = 0;
			}
			return unused;
		}
	}
}
