/*
 * Converts between hex text and byte arrays, left-pads arrays with zeros, writes binary or hex
 * dumps of bytes to the console, and lazily run-length encodes or chunks any sequence. The two
 * dump methods group bytes by index into rows, and DumpBytes sends each row through PrintLine. No
 * state is kept between calls.
 */
namespace Routing {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    static class ByteExtensions
    {
        /// <summary>
        /// Each pair of characters is parsed as one base-16 byte, so "0aFF" gives {0x0A, 0xFF}.
        /// With an odd length the last Substring call runs past the end and throws.
        /// </summary>
        internal static byte[] FromHexString(this string hex)
        {
            int length = hex.Length;
            byte[] bytes = new byte[length / 2];
            for (int index = 0; index < length; index += 2)
            {
                bytes[index / 2] = System.Convert.ToByte(hex.Substring(index, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Returns the same array, not a copy, when it is already long enough.
        /// </summary>
        internal static byte[] PadTo(this byte[] bytes, int length)
        {
            if (bytes.Length >= length)
            {
                return bytes;
            }
            byte[] padded = new byte[length];
            // Copying to the end puts the zeros in front, so {1, 2} padded to 4 gives {0, 0, 1,
            // 2}.
            bytes.CopyTo(padded, length - bytes.Length);
            return padded;
        }

        internal static string ToHexString(this byte[] bytes)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(bytes.Length * 2);
            foreach (byte value in bytes)
            {
                // Each byte is written as two uppercase digits, so {10, 255} gives "0AFF".
                builder.AppendFormat("{0:X2}", value);
            }
            return builder.ToString();
        }

        public static void PrintBitGroups(this byte[] bytes)
        {
            int groupSize = 5;
            // Numbers the bytes, then groups them by index divided by five, so each console row
            // holds at most five bytes.
            foreach (var group in bytes
                .Select(((p, i) => new { p, i }))
                .GroupBy(x => x.i / groupSize)
                .Select(x => x.Select(y => y.p).ToList())
                .ToList())
            {
                foreach (byte x in group)
                {
                    // Each byte is written as eight binary digits, so 5 prints as 00000101.
                    System.Console.Write(Convert.ToString(x, 2).PadLeft(8, '0'));
                    System.Console.Write(' ');
                }
                System.Console.WriteLine();
            }
            System.Console.WriteLine();
        }

        public static IEnumerable<Tuple<int, T>> RunLengthEncode<T>(this IEnumerable<T> source)
        {
            IEnumerator<T> enumerator = source.GetEnumerator();
            try
            {
                T current = default(T);
                int count = 0;
                while (enumerator.MoveNext())
                {
                    T item = enumerator.Current;
                    // The first item is compared with default(T); if they are equal the count
                    // rises from 0 to 1 and current already holds that value, so a leading default
                    // is counted correctly. Input a, a, b yields (2, a) and then (1, b).
                    if(EqualityComparer<T>.Default.Equals(current, item))
                        count++;
                    else
                    {
                        if (count > 0)
                            yield return Tuple.Create(count, current);
                        current = item;
                        count = 1;
                    }
                }
                if (count > 0)
                    yield return Tuple.Create(count, current);
            }
            finally
            {
                if (enumerator != null)
                    enumerator.Dispose();
            }
        }

        public static IEnumerable<IList<T>> Chunk<T>(this IEnumerable<T> source, int chunkSize)
        {
            IEnumerator<T> enumerator = source.GetEnumerator();
            try
            {
                List<T> chunk = new List<T>();
                while (enumerator.MoveNext())
                {
                    T item = enumerator.Current;
                    chunk.Add(item);
                    int j = chunk.Count;
                    // A chunkSize of zero or less never matches, so the whole source comes back as
                    // one list.
                    if (j == chunkSize)
                    {
                        yield return chunk;
                        // Each chunk is a new list, so a list the caller has already received is
                        // never changed afterwards.
                        chunk = new List<T>();
                    }
                }
                if (chunk.Count > 0)
                    yield return chunk;
            }
            finally
            {
                if (enumerator != null)
                    enumerator.Dispose();
            }
        }

        public static void DumpBytes(this byte[] bytes, bool printAll = true, int bytesPerLine = 20, [System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            // Prints the byte count and the caller's name, which the compiler fills in.
            System.Console.WriteLine("\n{0}, {1}", bytes.Length, caller);
            var lines = bytes
                .Select((p, i) => new { p, i })
                .GroupBy(x => x.i / bytesPerLine)
                .Select(x => x.Select(y => y.p).ToList())
                .ToList();
            // Fewer than ten rows are always printed in full, and an empty array prints only the
            // header.
            if(printAll || lines.Count < 10)
            {
                foreach (var line in lines)
                {
                    PrintLine(line);
                }
            }
            else
            {
                // Shows just the first two and last two rows.
                PrintLine(lines[0]);
                PrintLine(lines[1]);
                System.Console.WriteLine("...");
                PrintLine(lines[lines.Count - 2]);
                PrintLine(lines[lines.Count - 1]);
            }
        }

        private static void PrintLine(IEnumerable<byte> line)
        {
            List<byte> values = line.ToList();
            System.Console.Write("{0}  ", string.Join(" ", values.Select(x => string.Format("{0:X2}", x))));
            System.Console.Write(';');
            System.Console.WriteLine(string.Join("", values.Select(x =>
            {
                char ch = (char)x;
                // Bytes 30 and 31 appear as ¶ and other control characters as '.'. Every other
                // byte is cast straight to a char, so values above 127 show as the character with
                // that code.
                if (ch == 30 || ch == 31)
                    return '¶';
                if (char.IsControl(ch))
                    return '.';
                return ch;
            })));
        }
    }
}
