/*
 * Holds one record as a set of section objects and derives views from them: a version key, a start
 * time, a duration, decoded sample values, a two-dimensional matrix and a text dump. One
 * constructor stores sections exactly as given, including an optional sample count. The other
 * computes a total size from the section sizes and builds a fresh header from that size and a
 * result code. EnumerateValues feeds raw bytes, the configuration's sample format and an optional
 * annotation mask to SampleDecoder, and ToMatrix consumes that sequence row by row. ToString walks
 * the sections in a fixed order and formats each field through numbered resource strings.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Routing
{
    internal class Recording
    {
        public RecordHeader header;
        public RecordInfo info;
        /// <summary>
        /// Nullable sample count, null whenever the public constructor is used because that
        /// constructor never assigns it; ToString treats null as a default value whose Size is
        /// zero.
        /// </summary>
        public SampleCount? count;
        public SignalData body;
        public TimingData timing;
        public ChannelConfig configuration;
        public Annotations annotations;
        public Metadata metadata;

        /// <summary>
        /// Stores every section as supplied without recomputing any size, so the header passed in
        /// must already describe the other sections.
        /// </summary>
        internal Recording(RecordHeader header, RecordInfo info, SampleCount? count, SignalData body, TimingData timing, ChannelConfig configuration, Annotations annotations, Metadata metadata)
        {
            this.header = header;
            this.info = info;
            this.count = count;
            this.body = body;
            this.timing = timing;
            this.configuration = configuration;
            this.annotations = annotations;
            this.metadata = metadata;
        }

        /// <summary>
        /// Builds the header itself instead of taking one, so callers only supply the result code
        /// and the sections; the count field is left null.
        /// </summary>
        public Recording(ResultCode result, RecordInfo info, SignalData body, TimingData timing, ChannelConfig configuration, Annotations annotations, Metadata metadata)
        {
            // Sums the fixed record header size, the info size, the header size of each of the
            // five sections and four extra bytes. Only section header sizes are added, not their
            // data lengths. For example, 16 + 100 + five headers of 20 each + 4 gives 220. The
            // operands are uint, so in an unchecked context an oversized sum wraps around.
            uint size = RecordHeader.Size
                + info.Size
                + timing.Header.Size
                + body.Header.Size
                + configuration.Header.Size
                + annotations.Header.Size
                + metadata.Header.Size
                + 4u;

            header = new RecordHeader(size, result);
            this.info = info;
            this.body = body;
            this.timing = timing;
            this.configuration = configuration;
            this.annotations = annotations;
            this.metadata = metadata;
        }

        /// <summary>
        /// Combines the header version with the sampling start time and interval, so records that
        /// differ in any of these three produce different key inputs.
        /// </summary>
        public VersionKey Key
        {
            get { return new VersionKey(header.Version, timing.Sampling.StartTime, timing.Sampling.Interval); }
        }

        public DateTimeOffset Timestamp
        {
            // Depends on an explicit conversion from the StartTime type to DateTimeOffset being
            // defined.
            get { return (DateTimeOffset)info.StartTime; }
        }

        public TimeSpan Duration
        {
            // Delegates entirely to the sampling section, so the duration comes from timing data
            // rather than from counting decoded values.
            get { return timing.Sampling.Duration(); }
        }

        /// <summary>
        /// Gathers the decoding parameters from the configuration format and hands them to
        /// SampleDecoder along with the raw byte array, so the record itself does no per-sample
        /// arithmetic.
        /// </summary>
        public IEnumerable<double> EnumerateValues()
        {
            byte[] data = metadata.Data;
            byte sampleSize = configuration.Format.SampleSize;
            short minValue = configuration.Format.MinValue;
            short maxValue = configuration.Format.MaxValue;
            float scale = configuration.Format.Scale;

            // When the annotations carry no values, null is passed instead of an empty sequence,
            // and SampleDecoder receives no mask at all.
            IEnumerable<bool> mask = annotations.HasValues ? annotations.EnumerateValues() : null;

            // Returns the decoder's sequence directly; ToMatrix relies on it yielding at least
            // width times height values.
            return SampleDecoder.Decode(data, sampleSize, minValue, maxValue, scale, mask);
        }

        public double[,] ToMatrix()
        {
            IEnumerator<double> values = EnumerateValues().GetEnumerator();
            uint width = body.Dimensions.Width;
            uint height = body.Dimensions.Height;

            // The first index is x, so matrix.GetLength(0) equals the width and
            // matrix.GetLength(1) equals the height.
            double[,] matrix = new double[width, height];
            // Rows are filled in the outer loop, so the sequence is read in row-major order. With
            // width 3 and height 2, values one to three go to (0,0), (1,0), (2,0) and values four
            // to six go to (0,1), (1,1), (2,1).
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Each cell takes the next value from the one shared enumerator, so the order
                    // of the two loops determines which value lands where.
                    values.MoveNext();
                    matrix[x, y] = values.Current;
                }
            }
            return matrix;
        }

        /// <summary>
        /// Produces a multi-line text report of every section. The label and format text for each
        /// line come from ResourceStrings by numeric id, with the section's field passed as the
        /// format argument.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(string.Format(ResourceStrings.GetString(83009), header.Name));
            builder.AppendLine(ResourceStrings.GetString(83145));
            builder.AppendLine(ResourceStrings.GetString(83194));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83233), header.Version));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83274), header.Flags));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83321), header.Name));

            builder.AppendLine(string.Format(ResourceStrings.GetString(83380), info.Size));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83520), info.Size));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83585), info.Type));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83642), info.Station));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83691), info.Channel));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83746), info.Location));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83795), info.Network));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83860), info.Instrument));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83937), info.StartTime));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83990), info.Comment));
            builder.AppendLine(string.Format(ResourceStrings.GetString(84075), info.Operator));

            // A null count becomes the default SampleCount, whose Size is zero, so the count line
            // is skipped both when no count was given and when the count is zero.
            SampleCount sampleCount = count.GetValueOrDefault();
            if (sampleCount.Size > 0u)
            {
                builder.AppendLine(string.Format(ResourceStrings.GetString(84136), sampleCount.Size));
            }

            builder.AppendLine(string.Format(ResourceStrings.GetString(84276), body.Header.Size));
            builder.AppendLine(string.Format(ResourceStrings.GetString(84416), body.Header.Size));
            // The same resource id is used for the Type line in every section, so all sections
            // share one type label format.
            builder.AppendLine(string.Format(ResourceStrings.GetString(83585), body.Header.Type));
            builder.AppendLine(string.Format(ResourceStrings.GetString(84481), body.Header.Created));
            builder.AppendLine(string.Format(ResourceStrings.GetString(84552), body.Header.Modified));
            builder.AppendLine(string.Format(ResourceStrings.GetString(84625), body.Header.Source));
            builder.AppendLine(string.Format(ResourceStrings.GetString(84718), body.Header.Description));
            builder.AppendLine(string.Format(ResourceStrings.GetString(84807), body.Header.Units));
            builder.AppendLine(string.Format(ResourceStrings.GetString(84900), body.Dimensions.Left));
            builder.AppendLine(string.Format(ResourceStrings.GetString(84953), body.Dimensions.Top));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85046), body.Dimensions.Right));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85147), body.Dimensions.Bottom));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85224), body.Dimensions.ScaleX));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85309), body.Dimensions.ScaleY));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85386), body.Dimensions.Rotation));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85471), body.Dimensions.Width));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85512), body.Dimensions.Height));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85553), body.Dimensions.OffsetX));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85666), body.Dimensions.OffsetY));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85751), body.Dimensions.UnitsX));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85836), body.Dimensions.UnitsY));
            builder.AppendLine(string.Format(ResourceStrings.GetString(85923), body.Dimensions.MinimumValue));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86000), body.Dimensions.MaximumValue));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86083), body.Dimensions.MeanValue));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86168), body.Dimensions.StepX));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86209), body.Dimensions.StepY));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86250), body.Dimensions.Origin));

            // Timing lines follow the body section and print the sampling start time and interval
            // that also feed Key.
            builder.AppendLine(string.Format(ResourceStrings.GetString(86297), timing.Header.Size));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86437), timing.Header.Size));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83585), timing.Header.Type));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86502), timing.Header.Mode));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86533), timing.Header.Reference));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86628), timing.Sampling.StartTime));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86691), timing.Sampling.Interval));
            builder.AppendLine(ResourceStrings.GetString(86750));

            // Configuration lines print the same Scale, MinValue, MaxValue and SampleSize values
            // that EnumerateValues passes to the decoder.
            builder.AppendLine(string.Format(ResourceStrings.GetString(86787), configuration.Header.Size));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86927), configuration.Header.Size));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83585), configuration.Header.Type));
            builder.AppendLine(string.Format(ResourceStrings.GetString(86992), configuration.Header.Index));
            builder.AppendLine(string.Format(ResourceStrings.GetString(87047), configuration.Header.Label));
            builder.AppendLine(string.Format(ResourceStrings.GetString(87148), configuration.Format.Scale));
            builder.AppendLine(string.Format(ResourceStrings.GetString(87213), configuration.Format.MinValue));
            builder.AppendLine(string.Format(ResourceStrings.GetString(87284), configuration.Format.MaxValue));
            builder.AppendLine(string.Format(ResourceStrings.GetString(87357), configuration.Format.SampleSize));
            builder.AppendLine(string.Format(ResourceStrings.GetString(87410), configuration.Format.Unit));

            builder.AppendLine(string.Format(ResourceStrings.GetString(87489), annotations.Header.Size));
            builder.AppendLine(string.Format(ResourceStrings.GetString(87629), annotations.Header.Size));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83585), annotations.Header.Type));
            builder.AppendLine(string.Format(ResourceStrings.GetString(87694), annotations.Header.Description));
            // This format takes two arguments, the annotation header size and the annotation data
            // length, so its resource string must have two placeholders.
            builder.AppendLine(string.Format(ResourceStrings.GetString(87745), annotations.Header.Size, annotations.Data.Length));

            builder.AppendLine(string.Format(ResourceStrings.GetString(87792), metadata.Header.Size));
            builder.AppendLine(string.Format(ResourceStrings.GetString(87932), metadata.Header.Size));
            builder.AppendLine(string.Format(ResourceStrings.GetString(83585), metadata.Header.Type));
            // Also takes two arguments, the metadata header size and the metadata data length,
            // which is the byte array EnumerateValues decodes.
            builder.AppendLine(string.Format(ResourceStrings.GetString(87997), metadata.Header.Size, metadata.Data.Length));

            // A trailing blank line ends the report, so reports that are appended one after
            // another stay visually separated.
            builder.AppendLine();
            return builder.ToString();
        }
    }
}
