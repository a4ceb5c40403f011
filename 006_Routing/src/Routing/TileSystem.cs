/*
 * Packs tile flags into a byte and groups tile cells with the volume images that overlap them.
 * TileFlags wraps a BitArray built from a whole byte or from four booleans, exposing single bits
 * as properties and repacking them with ToByte. TileGroup pairs one TileCell with a growing list
 * of overlaps. TileGroupCollection merges another collection's groups into its own by TileId and
 * finds a group by extent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Routing
{
    internal class TileFlags
    {
        private BitArray bits;

        public TileFlags(byte value)
        {
            // BitArray takes index 0 from the byte's least significant bit, so value 0x90 sets
            // indices 4 and 7.
            this.bits = new BitArray(new byte[] { value });
        }

        public TileFlags(SouthEdgeState south, WestEdgeState west, EastEdgeState east, bool extra)
        {
            // Builds a four-bit array: index 0 south, 1 west, 2 east, 3 extra; Convert.ToBoolean
            // turns each enum's Present (1) into true and Absent (0) into false.
            bool[] values = new bool[] { Convert.ToBoolean(south), Convert.ToBoolean(west), Convert.ToBoolean(east), extra };
            this.bits = new BitArray(values);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // A header line comes first; Bit5Set is the negation of Bit5Clear, so exactly one of
            // those two lines always follows.
            builder.AppendLine(ResourceStrings.GetString(94082));
            if (Bit7Clear)
            {
                builder.AppendLine(ResourceStrings.GetString(94113));
            }
            if (Bit6Clear)
            {
                builder.AppendLine(ResourceStrings.GetString(94144));
            }
            if (Bit5Set)
            {
                builder.AppendLine(ResourceStrings.GetString(94175));
            }
            if (Bit5Clear)
            {
                builder.AppendLine(ResourceStrings.GetString(94216));
            }
            if (Bit4Clear)
            {
                builder.AppendLine(ResourceStrings.GetString(94267));
            }
            return builder.ToString();
        }

        public bool Bit7Clear
        {
            // BitArray.Get throws ArgumentOutOfRangeException for an index at or past Length, so
            // these reads need the eight bits of the byte constructor.
            get { return !this.bits.Get(7); }
        }

        public bool Bit6Clear
        {
            get { return !this.bits.Get(6); }
        }

        public bool Bit5Clear
        {
            get { return !this.bits.Get(5); }
        }

        public bool Bit5Set
        {
            get { return !Bit5Clear; }
        }

        public bool Bit4Clear
        {
            get { return !this.bits.Get(4); }
        }

        public byte ToByte()
        {
            byte[] buffer = new byte[1];
            // CopyTo packs index 0 into the low bit: south and east present, west and extra absent
            // gives 0b0101 = 5; a byte-built instance returns its input.
            this.bits.CopyTo(buffer, 0);
            return buffer[0];
        }

        public enum EastEdgeState
        {
            Absent = 0,
            Present = 1,
        }

        public enum WestEdgeState
        {
            Absent = 0,
            Present = 1,
        }

        public enum SouthEdgeState
        {
            Absent = 0,
            Present = 1,
        }
    }

    /// <summary>
    /// result of overlap between arbitrary encircled zone and tiled zone
    /// </summary>
    internal class TileGroup
    {
        private TileCell tile;
        private List<VolumeImage> overlaps = new List<VolumeImage>();

        public TileGroup(TileCell tile, VolumeImage overlap)
        {
            Tile = tile;
            this.overlaps.Add(overlap);

            var overlaps = overlap.Shape;

            // A shape whose Interiors collection is non-empty is rejected.
            if (overlaps.Interiors.Count != 0)
                throw new InvalidOperationException("Invalid overlap");

            var coords = overlaps.Bounds;

            var latSouth = coords.South.ToQuantity().Degrees;
            var latNorth = coords.North.ToQuantity().Degrees;

            var lonWest = coords.West.ToQuantity().Degrees;
            var lonEast = coords.East.ToQuantity().Degrees;

            var tileOverlap = new GeoBox(latSouth,
                                         latNorth,
                                         lonEast,
                                         lonWest,
                                         Severity2.None);
        }

        internal void AddFeatures(IEnumerable<VolumeImage> overlaps)
        {
            // Appends without checking for duplicates; MergeFrom relies on this to combine
            // overlaps.
            this.overlaps.AddRange(overlaps);
        }

        /// <summary>
        /// tile
        /// </summary>
        public TileCell Tile
        {
            get
            {
                return this.tile;
            }
            private set
            {
                this.tile = value;
            }
        }

        /// <summary>
        /// list of overlaps with tile
        /// </summary>
        public IReadOnlyList<VolumeImage> Overlaps
        {
            get
            {
                // Returns the internal list itself, so later AddFeatures calls show through a
                // reference obtained earlier.
                return this.overlaps;
            }
        }

        /// <summary>
        /// unique tile identifier string
        /// </summary>
        public string TileId
        {
            get
            {
                return Tile.Id;
            }
        }
        
        public GeoBox Extent
        {
            get
            {
                return Tile.Extent;
            }
        }
    }

    internal class TileGroupCollection
    {
        public List<TileGroup> Groups;
        
        public TileGroupCollection()
        {
            this.Groups = new List<TileGroup>();
        }
        
        public void MergeFrom(TileGroupCollection op)
        {
            if (!this.Groups.Any())
            {
                // Adopts op's list by reference, so afterwards both collections share and mutate
                // the same List.
                this.Groups = op.Groups;
            }
            else
            {
                foreach (TileGroup otherSpectrum in op.Groups)
                {
                    // First throws InvalidOperationException when no group here has that TileId,
                    // so every tile in op must already be present; if several match, only the
                    // first receives the overlaps.
                    this.Groups.Where(spectrum => spectrum.TileId == otherSpectrum.TileId).First().AddFeatures(otherSpectrum.Overlaps);
                }
            }
        }
        
        public TileGroup FindGroupByExtent(GeoBox identifier)
        {
            // Returns the first group, in list order, whose extent satisfies identifier.IsBefore;
            // First throws InvalidOperationException when none does.
            return this.Groups.Where(spectrum => identifier.IsBefore(spectrum.Extent)).First();
        }
    }
}
