/*
 * Holds one encoded gridded record as five parts: a frame, a header (Info), a shape, an optional
 * bit mask and a packed payload. It turns the record into samples, a two-dimensional grid or a
 * text dump. Create builds a new record from an existing one's frame, header and packing settings,
 * and re-encodes new values through RasterCodec. RecalculateSize must run after any part changes
 * so that Frame.TotalLength stays the sum of the part sizes. EnumerateSamples is the one decoding
 * path, and ToGrid and Describe both read samples through it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Routing
{
    /// <summary>
    /// The parts are plain fields set directly. The parameterless constructor leaves them all at
    /// their defaults, so a caller must fill Frame, Info, Shape and Data before calling
    /// RecalculateSize or any reader.
    /// </summary>
    internal class VolumeImage
    {
        internal Extent Frame;
        public TimeSeriesHeader Info;
        public Chunk Shape;
        /// <summary>
        /// May be null. RecalculateSize then counts it as zero bytes, and EnumerateSamples passes
        /// no measurement flags to the decoder.
        /// </summary>
        internal BitMask Mask;
        internal Payload Data;
        /// <summary>
        /// Stores the parts exactly as given and does not recompute the length. Frame.TotalLength
        /// stays whatever the caller's frame already carries.
        /// </summary>
        internal VolumeImage(
          Extent frame,
          TimeSeriesHeader info,
          Chunk shape,
          BitMask mask,
          Payload data)
        {
          this.Frame = frame;
          this.Info = info;
          this.Shape = shape;
          this.Mask = mask;
          this.Data = data;
        }

        /// <summary>
        /// Starts from a fresh Extent and then recomputes the total length, so the frame's length
        /// matches the parts passed in.
        /// </summary>
        public VolumeImage(
          TimeSeriesHeader info,
          Chunk shape,
          BitMask mask,
          Payload data)
          : this(new Extent(0U, 1), info, shape, mask, data)
        {
          this.RecalculateSize();
        }

        public VolumeImage()
        {
        }

        /// <summary>
        /// The new image takes Frame and Info from source by assignment and uses the given shape.
        /// Only the payload and mask are rebuilt, from values.
        /// </summary>
        public static VolumeImage Create(
          VolumeImage source,
          Chunk shape,
          double[,] values)
        {
          VolumeImage image = new VolumeImage()
          {
            Frame = source.Frame,
            Info = source.Info,
            Shape = shape
          };
          // Binary scale, reference value, bits per value and packing come from the source
          // payload, and the decimal scale from the source header. New values are therefore packed
          // with the source's settings, and EncodeBlock returns the mask through its out
          // parameter.
          Header header = source.Data.Header;
          image.Data = RasterCodec.EncodeBlock(values, out image.Mask, source.Info.DecimalScale, header.BinaryScale, header.ReferenceValue, header.BitsPerValue, header.Packing);
          // Bit 128 is always set, and bit 64 is set only when EncodeBlock produced a mask. For
          // example, with a mask the flags are 128 | 64 = 192, and without one they are 128.
          image.Info.SectionFlags = (byte) (128 | (image.Mask != null ? 64 : 0));
          // Has to follow the encoding, because the payload and mask sizes have just changed.
          image.RecalculateSize();
          return image;
        }

        internal void RecalculateSize()
        {
          // The total is the frame size, header, shape, mask (0 when absent) and payload, plus 4
          // fixed bytes. For example, frame 8, header 28, shape 32, no mask and payload 100 give 8
          // + 28 + 32 + 0 + 100 + 4 = 172.
          this.Frame.TotalLength = Extent.Size + this.Info.Size + this.Shape.Size + (this.Mask == null ? 0U : this.Mask.Size) + this.Data.Size + 4U;
        }

        public FlagCode Code
        {
          get
          {
            // Casts the raw Parameter value to FlagCode with no range check, so a value with no
            // named member still comes through as a number.
            return (FlagCode) this.Info.Parameter;
          }
        }

        public DateTime ReferenceTime
        {
          get
          {
            return this.Info.ReferenceTime;
          }
        }

        public TimeSpan Interval
        {
          get
          {
            // Computed by the header on every read and not cached.
            return this.Info.ComputeInterval();
          }
        }

        public IEnumerable<double> EnumerateSamples()
        {
          byte[] bytes = this.Data.Bytes;
          // The payload's unpacking settings are widened to int here and then narrowed to short
          // for the decoder call below.
          int bitsPerValue = (int) this.Data.Header.BitsPerValue;
          int binaryScale = (int) this.Data.Header.BinaryScale;
          int decimalScale = (int) this.Info.DecimalScale;
          float referenceValue = this.Data.Header.ReferenceValue;
          BitMask mask = this.Mask;
          // With a mask, its per-sample flags go to the decoder alongside the packed bytes;
          // without one, the decoder gets null.
          IEnumerable<bool> measurementFlags = mask != null ? mask.EnumerateSamples() : (IEnumerable<bool>) null;
          return SampleDecoder.Decode(bytes, bitsPerValue, (short) binaryScale, (short) decimalScale, referenceValue, measurementFlags);
        }

        public double[,] ToGrid()
        {
          // The result is indexed [column, row], with the column first. Samples fill it row by
          // row, with the column changing fastest. For 3 columns and 2 rows, samples s0..s5 land
          // at [0,0], [1,0], [2,0], [0,1], [1,1], [2,1].
          IEnumerator<double> enumerator = this.EnumerateSamples().GetEnumerator();
          int columns = (int) this.Shape.LatLonGrid.ColumnCount;
          int rows = (int) this.Shape.LatLonGrid.RowCount;
          double[,] numArray = new double[columns, rows];
          for (int index = 0; index < rows; ++index)
          {
            for (int column = 0; column < columns; ++column)
            {
              // The MoveNext result is not checked. The loop assumes the decoder yields at least
              // ColumnCount × RowCount samples.
              enumerator.MoveNext();
              numArray[column, index] = enumerator.Current;
            }
          }
          return numArray;
        }

        public override string ToString()
        {
          // Gives the truncated dump, which lists at most the first 100 samples.
          return this.Describe(true);
        }

        /// <summary>
        /// Writes lines in a fixed order: frame fields, header fields, shape definition, then a
        /// grid block, then payload header fields, then the samples. The labels are format strings
        /// fetched from ResourceStrings.
        /// </summary>
        public string Describe(bool truncate)
        {
          StringBuilder builder = new StringBuilder();
          builder.AppendLine(string.Format(ResourceStrings.GetString(90356), (object) this.Frame.TotalLength));
          builder.AppendLine(ResourceStrings.GetString(90490));
          builder.AppendLine(string.Format(ResourceStrings.GetString(90549), (object) this.Frame.TotalLength));
          builder.AppendLine(string.Format(ResourceStrings.GetString(90608), (object) this.Frame.Edition));
          builder.AppendLine(string.Format(ResourceStrings.GetString(83380), (object) this.Info.Size));
          builder.AppendLine(string.Format(ResourceStrings.GetString(90667), (object) this.Info.Size));
          builder.AppendLine(string.Format(ResourceStrings.GetString(90732), (object) this.Info.TableVersion));
          builder.AppendLine(string.Format(ResourceStrings.GetString(90791), (object) this.Info.Center));
          builder.AppendLine(string.Format(ResourceStrings.GetString(90836), (object) this.Info.ProcessId));
          builder.AppendLine(string.Format(ResourceStrings.GetString(90925), (object) this.Info.GridId));
          builder.AppendLine(string.Format(ResourceStrings.GetString(90988), (object) this.Info.SectionFlags));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91047), (object) this.Info.Parameter));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91120), (object) this.Info.LevelType));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91197), (object) this.Info.FirstLevel));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91244), (object) this.Info.SecondLevel));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91303), (object) this.Info.get_Year()));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91346), (object) this.Info.get_Month()));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91385), (object) this.Info.get_Day()));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91426), (object) this.Info.get_Hour()));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91471), (object) this.Info.get_Minute()));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91534), (object) this.Info.TimeUnit));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91571), (object) this.Info.Period1));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91608), (object) this.Info.Period2));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91677), (object) this.Info.TimeRangeIndicator));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91760), (object) this.Info.AverageCount));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91873), (object) this.Info.MissingCount));
          builder.AppendLine(string.Format(ResourceStrings.GetString(91962), (object) this.Info.get_Century()));
          builder.AppendLine(string.Format(ResourceStrings.GetString(92013), (object) this.Info.DecimalScale));
          ChunkHeader definition = this.Shape.Definition;
          builder.AppendLine(string.Format(ResourceStrings.GetString(84136), (object) definition.Length));
          builder.AppendLine(string.Format(ResourceStrings.GetString(92086), (object) definition.Length));
          builder.AppendLine(string.Format(ResourceStrings.GetString(92151), (object) definition.VerticalCount));
          builder.AppendLine(string.Format(ResourceStrings.GetString(92248), (object) definition.VerticalLocation));
          builder.AppendLine(string.Format(ResourceStrings.GetString(92303), (object) definition.RepresentationType));
          // Only representation types 0 (read from LatLonGrid) and 5 (read from PolarGrid) get a
          // grid block. Any other type skips straight to the payload fields.
          if (this.Shape.Definition.RepresentationType == 0)
          {
            ChunkData grid = this.Shape.LatLonGrid;
            builder.AppendLine(string.Format(ResourceStrings.GetString(92380), (object) grid.ColumnCount));
            builder.AppendLine(string.Format(ResourceStrings.GetString(92421), (object) grid.RowCount));
            builder.AppendLine(string.Format(ResourceStrings.GetString(92462), (object) grid.FirstLatitude.Value));
            builder.AppendLine(string.Format(ResourceStrings.GetString(92547), (object) grid.FirstLongitude.Value));
            builder.AppendLine(string.Format(ResourceStrings.GetString(92634), (object) grid.ResolutionFlags));
            builder.AppendLine(string.Format(ResourceStrings.GetString(92721), (object) grid.LastLatitude.Value));
            builder.AppendLine(string.Format(ResourceStrings.GetString(92804), (object) grid.LastLongitude.Value));
            builder.AppendLine(string.Format(ResourceStrings.GetString(92889), (object) grid.LongitudeIncrement.Value));
            builder.AppendLine(string.Format(ResourceStrings.GetString(92964), (object) grid.LatitudeIncrement.Value));
            builder.AppendLine(string.Format(ResourceStrings.GetString(93039), (object) grid.ScanningMode));
            builder.AppendLine(ResourceStrings.GetString(93096));
          }
          else if (this.Shape.Definition.RepresentationType == 5)
          {
            ExtendedChunkData grid = this.Shape.PolarGrid;
            builder.AppendLine(string.Format(ResourceStrings.GetString(93173), (object) grid.XCount));
            builder.AppendLine(string.Format(ResourceStrings.GetString(93214), (object) grid.YCount));
            // Reuses the LatLonGrid branch's resource strings for first latitude, first longitude,
            // resolution flags and scanning mode, so these lines share their labels.
            builder.AppendLine(string.Format(ResourceStrings.GetString(92462), (object) grid.FirstLatitude.Value));
            builder.AppendLine(string.Format(ResourceStrings.GetString(92547), (object) grid.FirstLongitude.Value));
            builder.AppendLine(string.Format(ResourceStrings.GetString(92634), (object) grid.ResolutionFlags));
            builder.AppendLine(string.Format(ResourceStrings.GetString(93255), (object) grid.OrientationLongitude.Value));
            builder.AppendLine(string.Format(ResourceStrings.GetString(93332), (object) grid.XSpacing));
            builder.AppendLine(string.Format(ResourceStrings.GetString(93389), (object) grid.YSpacing));
            builder.AppendLine(string.Format(ResourceStrings.GetString(93446), (object) grid.ProjectionCenter));
            builder.AppendLine(string.Format(ResourceStrings.GetString(93039), (object) grid.ScanningMode));
            builder.AppendLine(ResourceStrings.GetString(93519));
          }
          Header header = this.Data.Header;
          builder.AppendLine(string.Format(ResourceStrings.GetString(93594), (object) header.SectionLength));
          builder.AppendLine(string.Format(ResourceStrings.GetString(93732), (object) header.SectionLength));
          builder.AppendLine(string.Format(ResourceStrings.GetString(93797), (object) header.DataFlag));
          builder.AppendLine(string.Format(ResourceStrings.GetString(93846), (object) header.BinaryScale));
          // The reference value is appended by concatenation and formatted with the invariant
          // culture, so its decimal separator is a period under any current culture. The
          // neighbouring string.Format calls use the current culture.
          builder.AppendLine(ResourceStrings.GetString(93917) + header.ReferenceValue.ToString((IFormatProvider) CultureInfo.InvariantCulture));
          builder.AppendLine(string.Format(ResourceStrings.GetString(93978), (object) header.BitsPerValue));
          builder.AppendLine(string.Format(ResourceStrings.GetString(94035), (object) header.SectionLength));
          // column counts the samples on the current output line, and count counts all samples
          // written so far.
          int column = 0;
          int count = 0;
          using (IEnumerator<double> enumerator = this.EnumerateSamples().GetEnumerator())
          {
            while (enumerator.MoveNext())
            {
              // Each sample is narrowed to float and formatted with a resource format string and
              // the invariant culture. A resource separator string follows each sample.
              float value = (float) enumerator.Current;
              builder.AppendFormat(value.ToString(ResourceStrings.GetString(50053), (IFormatProvider) CultureInfo.InvariantCulture) + ResourceStrings.GetString(5823), Array.Empty<object>());
              ++count;
              // When truncating, the stop test runs before column advances. Eight samples per line
              // give 12 full lines (96 samples), then 4 more, and the marker line closes that
              // fifth-sample line.
              if (truncate && count == 100)
              {
                builder.AppendLine(ResourceStrings.GetString(52871));
                break;
              }
              ++column;
              // Starts a new line after every eighth sample on the line.
              if (column == 8)
              {
                builder.AppendLine();
                column = 0;
              }
            }
          }
          // Ends the last partial line of samples. When the sample count is an exact multiple of 8
          // and nothing was truncated, this adds an empty line instead.
          builder.AppendLine();
          return builder.ToString();
        }
    }
}
