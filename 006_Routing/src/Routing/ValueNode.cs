/*
 * Maps a column id to a decoder that reads one datum from a bit stream and returns it as UTF-8
 * bytes. Ids not listed fall back to reading null-terminated cleartext. The range, symbol-text and
 * choice decoders can switch to that same cleartext read through an escape value. Range and
 * decimal decoders first read a presence bit and return an empty array when it is 0. Symbol-text
 * and delimited decoders share one static code tree per type across all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Routing {
  /// <summary>
  /// Base class for a decoder for a single datum in a unit.
  /// </summary>
  internal abstract class ValueNode
  {
    abstract internal byte[] Decode(BitReader reader);

    #region Factory
    /// <summary>
    /// Abstract factory method to return a decoder depending on column id.
    /// </summary>
    /// <param name="columnId">id of column that datum belongs to.</param>
    /// <returns></returns>
    internal static ValueNode Create(int columnId)
    {
      // Several ids share one decoder type; ids 57 and 72, for example, both read values 1 to 7.
      switch (columnId)
      {
        case 9:
          return new DelimitedNode();

        case 10:
          return new RangeNode(1, 6);

        case 15:
          // Strings pair with weights by position, so the empty string, first here, carries weight
          // 263381.
          return new ChoiceNode(new string[] { "", ResourceStrings.GetString(368644), ResourceStrings.GetString(368650), ResourceStrings.GetString(222187), ResourceStrings.GetString(112219), ResourceStrings.GetString(222184), ResourceStrings.GetString(22139), ResourceStrings.GetString(113291), ResourceStrings.GetString(368647), ResourceStrings.GetString(368653) }, new int[] { 263381, 7007, 2190, 1517, 1301, 425, 191, 17, 6, 1 });

        case 34:
        case 35:
          return new DelimitedNode();

        case 37:
          return new DelimitedNode();

        case 42:
          return new RangeNode(1, 10);

        case 57:
        case 72:
          return new RangeNode(1, 7);

        case 60:
          return new RangeNode(1, 17);

        case 66:
          return new DelimitedNode();

        case 68:
          return new DelimitedNode();

        case 75:
          return new DelimitedNode();

        case 83:
          return new RangeNode(1, 2);

        case 87:
        case 88:
          return new SymbolTextNode();

        case 93:
          return new ChoiceNode(new string[] { ResourceStrings.GetString(22139), ResourceStrings.GetString(368644), ResourceStrings.GetString(112219), "" }, new int[] { 208607, 76983, 1360, 620 });


        case 94:
        case 149:
        case 125:
        case 113:
          return new DelimitedNode();

        case 147:
          return new SymbolTextNode();

        case 107:
          return new RangeNode(1, 30);

        case 133:
          // By the width rule in RangeNode, 100000002 states need 27 bits.
          return new RangeNode(0, 100000000);

        case 136:
        case 137:
        case 142:
        case 174:
        case 178:
        case 181:
        case 186:
        case 117:
          return new SymbolTextNode();

        case 171:
          return new RangeNode(1, 33);

        case 187:
          return new ChoiceNode(new string[] { ResourceStrings.GetString(22139), ResourceStrings.GetString(368644), ResourceStrings.GetString(112219), ResourceStrings.GetString(222184), ResourceStrings.GetString(368647), ResourceStrings.GetString(368650), ResourceStrings.GetString(368653), "" }, new int[] { 160, 6475, 347517, 33013, 59692, 50, 56, 3057 });
        case 401:
          return new SymbolTextNode();

        case 402:
          return new ChoiceNode(new string[] {
            "", 
            ResourceStrings.GetString(22139), 
            ResourceStrings.GetString(368644), 
            ResourceStrings.GetString(112219), 
            ResourceStrings.GetString(222184), 
            ResourceStrings.GetString(368647), 
            ResourceStrings.GetString(368650), 
            ResourceStrings.GetString(368653), 
            ResourceStrings.GetString(222187), 
            ResourceStrings.GetString(368656), 
            ResourceStrings.GetString(113291), 
            ResourceStrings.GetString(368659) },
            new int[] { 500, 1000, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50 });

        default: // unrecognized, out of scope
          return new RawRemainderNode();
      }
    }
    #endregion Factory
  }

  /// <summary>
  /// Default decoder reads the datum value as cleartext.
  /// </summary>
  internal class RawRemainderNode : ValueNode
  {
    internal override byte[] Decode(BitReader reader)
    {
      return reader.ReadNullTerminated();
    }
  }

  /// <summary>
  /// Coordinate decoder reads a latitude or longitude value in decimal form.
  /// </summary>
  internal class DecimalNode : ValueNode
  {
    /// <summary>
    /// The whole part covers 0 to 360 in 9 bits, since 362 states need ceil(log2 362) = 9. The
    /// fraction is a single value 0 to 9 read in 4 bits, and each RangeNode also reads its own
    /// presence bit.
    /// </summary>
    private RangeNode wholePart = new RangeNode(0, 360);
    private RangeNode fractionPart = new RangeNode(0, 9);

    internal override byte[] Decode(BitReader reader)
    {
      // This is the outer presence bit. After it, the whole part reads a second presence bit of
      // its own, and one more bit decides whether a '.' and a fraction follow.
      if (!reader.ReadBit())
      {
        return new byte[0];
      }
      List<byte> bytes = new List<byte>();
      bytes.AddRange(wholePart.Decode(reader));
      if (reader.ReadBit())
      {
        bytes.Add((byte)'.');
        bytes.AddRange(fractionPart.Decode(reader));
      }
      return bytes.ToArray();
    }
  }

  /// <summary>
  /// Numeric decoder reads a value between a minimum and a maximum.
  /// The state just past the maximum marks a value that follows as cleartext.
  /// </summary>
  internal class RangeNode : ValueNode
  {
    private long minimum;
    private long limit;
    private long rawMarker;
    private int bitCount;

    internal RangeNode(long min, long max)
    {
      minimum = min;
      limit = max + 1;
      rawMarker = limit;
      // Counts one state more than the range so the raw marker fits. RangeNode(1, 6) has limit 7
      // and 7 states, so ceil(log2 7) = 3 bits, reading 1 to 8 with 7 as the marker.
      bitCount = (int) Math.Ceiling(Math.Log(limit - minimum + 1, 2));
    }

    internal override byte[] Decode(BitReader reader)
    {
      if (!reader.ReadBit())
      {
        return new byte[0];
      }
      // The bits read are an offset from minimum; a value above the marker, such as 8 for
      // RangeNode(1, 6), is still returned as a number.
      long value = reader.ReadIntBits(bitCount) + minimum;

      if (value == rawMarker)
      {
        // In the marker state the datum follows as null-terminated cleartext instead of a number.
        return new RawRemainderNode().Decode(reader);
      }
      return Encoding.UTF8.GetBytes(value.ToString());
    }
  }

  internal class SymbolTextNode : ValueNode
  {
    /// <summary>
    /// Symbol 0 ends the text and symbol 1 switches to cleartext; the digits 0 and 1 carry the
    /// largest weights.
    /// </summary>
    private static char[] symbols = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.', '-', ' ', (char)0, (char)1 };
    private static int[] weights = { 100, 100, 8, 7, 7, 7, 7, 7, 7, 7, 7, 3, 1, 20, 1 };
    private static HuffmanTree<char> decoder = new HuffmanTree<char>(symbols, weights);

    internal override byte[] Decode(BitReader reader)
    {
      StringBuilder sb = new StringBuilder();
      char c;
      // The loop exits on symbol 1 through its condition, or on symbol 0 through the break.
      while ((c = decoder.Decode(reader)) != 1)
      {
        if (c == 0)
        {
          break;
        }
        sb.Append(c);
      }
      // Only symbol 0 keeps the decoded text; on symbol 1 the characters read so far are dropped
      // and the rest is read as cleartext.
      if (c != 1)
      {
        return Encoding.UTF8.GetBytes(sb.ToString());
      }
      return new RawRemainderNode().Decode(reader);
    }
  }

  internal class DelimitedNode : ValueNode
  {
    /// <summary>
    /// Digits, ',' and '/' are coded directly; symbol 0 ends the value and symbol 1 escapes to one
    /// literal 8-bit character.
    /// </summary>
    private static HuffmanTree<char> decoder = new HuffmanTree<char>(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ',', '/', (char)0, (char)1 }, new int[] { 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 3, 1, 3, 1 });

    internal override byte[] Decode(BitReader reader)
    {
      var sb = new StringBuilder();
      char c;
      while (true)
      {
        c = decoder.Decode(reader);
        // escape symbol: the next 8 bits hold the character
        if (c == 1)
        {
          c = (char)reader.ReadBits(8);
        }

        // A literal of 0 after the escape also ends the value, just as symbol 0 does.
        if (c == 0)
        {
          break;
        }
        sb.Append(c);
      }
      // Literal characters above 127 become two UTF-8 bytes each, so the byte count can exceed the
      // character count.
      return System.Text.Encoding.UTF8.GetBytes(sb.ToString());
    }
  }

  /// <summary>
  /// Choice decoder. Reads one of a fixed set of weighted symbols, or a cleartext value.
  /// </summary>
  internal class ChoiceNode : ValueNode
  {
    private const string MissingMarker = "[cs-missing]";
    private HuffmanTree<string> decoder;

    internal ChoiceNode(IEnumerable<string> values, IEnumerable<int> frequencies)
    {
      // add the marker for a cleartext value
      List<string> symbols = values.ToList();
      List<int> codes = frequencies.ToList();
      symbols.Add(ResourceStrings.GetString(368664));
      codes.Add(1);
      // The escape string is added after all given values with weight 1.
      decoder = new HuffmanTree<string>(symbols, codes);
    }

    internal override byte[] Decode(BitReader reader)
    {
      var sym = decoder.Decode(reader);
      // String == compares by value, so any decoded string equal to the escape text takes the
      // cleartext path.
      if (sym == ResourceStrings.GetString(368664))
      {
        return new RawRemainderNode().Decode(reader);
      }
      else
      {
        // An empty-string entry decodes to a zero-length array.
        return Encoding.UTF8.GetBytes(sym);
      }      
    }
  }
}
