/*
 * Keeps a running value and updates it once per call to ReadNext. The update is chosen by a code
 * read through a weighted step tree: a one-bit step of plus or minus one, a signed offset added to
 * the value, an absolute replacement, no change, or a reload of the offset sizes. Offset sizes
 * come from a second weighted tree built over the current size list. A reload rebuilds that tree
 * mid-stream, so later values decode with the new sizes. Because the value persists between calls,
 * values must be read in stream order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing {
  /// <summary>
  /// Decodes a sequence of numbers as steps, offsets or absolute values.
  /// The bit sizes of the offsets can be replaced while data are read.
  /// </summary>
  internal class SequenceDecoder
  {
    /// <summary>
    /// Value returned by the last ReadNext; step, offset and unchanged codes are all applied
    /// relative to it.
    /// </summary>
    private long currentValue;
    private int valueBits;
    /// <summary>
    /// Bit sizes allowed for signed offsets, replaced as a whole by ReadRemainderSizes.
    /// </summary>
    private int[] remainderSizes;
    private int[] remainderCapacities;
    private ulong payloadBits;
    private ulong totalBits;
    private HuffmanTree<StepKind> stepTree;
    private HuffmanTree<int> remainderTree;

    private bool stepEnabled = true;
    private bool unchangedEnabled = true;
    /// <summary>
    /// Offset size chosen by the latest Compute code and reused by later Offset codes until another
    /// Compute picks a new one.
    /// </summary>
    private int remainderBits = -1;

    public SequenceDecoder(long initialValue, int absoluteBits, IEnumerable<int> sizes, SequenceKind kind = SequenceKind.Default)
    {
      currentValue = initialValue;
      valueBits = absoluteBits;
      remainderSizes = sizes.ToArray();
      BuildStepTable(kind);
      BuildRemainderTable();
    }

    public ulong PayloadBits
    {
      get { return payloadBits; }
      private set { payloadBits = value; }
    }

    public ulong TotalBits
    {
      get { return totalBits; }
      set { totalBits = value; }
    }

    /// <summary>
    /// Small leaves out Unchanged and Large leaves out Step, so those codes cannot occur in those
    /// streams. Weights pair with codes by position; in Large, for example, Offset weighs 100
    /// against 50 for Compute.
    /// </summary>
    private void BuildStepTable(SequenceKind kind)
    {
      StepKind[] codes;
      int[] rep;

      if (kind == SequenceKind.Small)
      {
        unchangedEnabled = false;
        codes = new StepKind[]
          {
            StepKind.Step,
            StepKind.Compute,
            StepKind.Offset,
            StepKind.Absolute,
            StepKind.LoadSequence,
          };
        rep = new[] { 50, 20, 1, 10, 1 };
      }
      else if (kind == SequenceKind.Large)
      {
        stepEnabled = false;
        codes = new[]
          {
            StepKind.Compute,
            StepKind.Offset,
            StepKind.Absolute,
            StepKind.Unchanged,
            StepKind.LoadSequence,
          };
        rep = new[] { 50, 100, 25, 1, 1 };
      }
      else
      {
        codes = new[]
          {
          StepKind.Unchanged,
          StepKind.Step,
          StepKind.Compute,
          StepKind.Offset,
          StepKind.Absolute,
          StepKind.LoadSequence,
          };
        rep = new[] { 10, 20, 15, 10, 5, 1 };
      }

      stepTree = new HuffmanTree<StepKind>(codes, rep);
    }

    /// <summary>
    /// Each capacity is 2 to the power of size minus one, so a size of 5 gives 16. With fewer than
    /// two sizes the tree is not rebuilt, and Compute reads the single size directly instead of
    /// decoding it.
    /// </summary>
    private void BuildRemainderTable()
    {
      // total number of values contained in each remainder size
      remainderCapacities = remainderSizes.Select(index => (int)Math.Pow(2, index - 1)).ToArray();

      // a single size needs no lookup
      if (remainderSizes.Length < 2) { return; }
      
      // Weights each size by 100 minus itself, so a size of 4 weighs 96 and a size of 20 weighs
      // 80, favouring smaller sizes.
      remainderTree = new HuffmanTree<int>(remainderSizes,
            remainderSizes.Select(w => 100 - w));
    }
    
    /// <summary>
    /// Resets the decoder for a fresh decoding operation.
    /// </summary>
    internal void ResetTables()
    {
      // Prints the code tables of the step tree and, when present, the remainder tree; the running
      // value and the chosen offset size are left untouched.
      stepTree.PrintCodes();
      if (remainderTree != null)
      {
        remainderTree.PrintCodes();
      }
    }

    /// <summary>
    /// Reads the next value of the sequence.
    /// </summary>
    /// <param name="reader">Bitstream object with a state.</param>
    /// <returns>Value.</returns>
    internal long ReadNext(BitReader reader)
    {
      var xCode = stepTree.Decode(reader);

      switch (xCode)
      {
        case StepKind.Step:
          // One bit gives the direction: 1 adds one, 0 subtracts one.
          currentValue += (reader.ReadBit() ? +1 : -1);
          break;

        case StepKind.Compute:
        case StepKind.Offset:
          if (xCode == StepKind.Compute)
          {
            // With a single size no code is read; otherwise the size itself is decoded from the
            // remainder tree.
            remainderBits = (remainderSizes.Length == 1)
              ? remainderSizes.Single() : remainderTree.Decode(reader);
          }

          // An Offset code reaches here without reading a size, so it uses the size left by the
          // previous Compute.
          var iRemainder = reader.ReadSignedInt(remainderBits);

          currentValue += iRemainder;
          break;

        case StepKind.Absolute:
          // Replaces the running value with a read valueBits wide, discarding all earlier steps
          // and offsets.
          currentValue = reader.ReadIntBits(valueBits);
          break;

        case StepKind.LoadSequence:
          ReadRemainderSizes(reader);
          // A reload yields no value itself, so the next code is read at once to produce one.
          return ReadNext(reader);

        case StepKind.Unchanged:
          break;
      }
      return currentValue;
    }

    /// <summary>
    /// Reads a new set of remainder sizes.
    /// </summary>
    /// <param name="reader"></param>
    private void ReadRemainderSizes(BitReader reader)
    {
      var sizeArray = new List<int>();

      do
      {
        // Each size is stored in 5 bits plus one, giving 1 to 32, and a 1 bit after it means
        // another size follows. For example, bits 00011, 1, 00111, 0 give sizes 4 and 8.
        var size = reader.ReadIntBits(5) + 1;
        sizeArray.Add(size);

      } while (reader.ReadBit());

      remainderSizes = sizeArray.ToArray();

      // reinit weighted selector
      BuildRemainderTable();
    }

    private enum StepKind : byte
    {
      Unchanged = 0,
      Step = 1,
      Compute = 2,
      Absolute = 3,
      LoadSequence = 4,
      Offset = 5
    }

    public enum SequenceKind
    {
      Default = 0,
      Small = 1,
      Large = 2
    }
  }
}
