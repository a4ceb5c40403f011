/*
 * Static checks that accept or reject files by name and by content. The name checks cover a
 * six-character version range, an eight-plus-three package name and an extension allow-list. The
 * content checks read the start of a stream and look either for a TIFF header or for bytes that
 * fit plain ASCII text. Both stream checks read from the current position and move it forward, so
 * a caller who needs the rest of the stream must reposition it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Routing
{
    static class FileValidator
    {
        /// <summary>
        /// The entries are upper-case, and IsAllowedExtension upper-cases its input before looking
        /// it up here.
        /// </summary>
        private static readonly IReadOnlyList<string> allowedExtensions = new List<string>()
        {
            "AFM",
            "PRT",
            "BMP",
            "PNG",
            "TIF",
            "GIF",
            "GP4",
            "JFI",
            "JPG",
            "TGA",
            "T86"
        };
        public static bool IsEmptyMarker(string extension)
        {
            // ToUpper uses the current culture, unlike the invariant upper-casing in
            // IsAllowedExtension.
            return extension.ToUpper() == "OBBEBEX";
        }
        /// <summary>
        /// Expects V, two characters that int.TryParse reads as a number, X, and two more such
        /// characters, with the first number no greater than the second. For example, "V03X07"
        /// passes, "V07X03" fails on order and "V3X07" fails on length.
        /// </summary>
        public static bool IsValidVersionRange(string range)
        {
            if (range.Length != 6)
            {
                return false;
            }
            if (range[0] != 'V')
            {
                return false;
            }
            if (range[3] != 'X')
            {
                return false;
            }
            int from;
            if (!int.TryParse(range.Substring(1, 2), out from))
            {
                return false;
            }
            int to;
            if (!int.TryParse(range.Substring(4, 2), out to))
            {
                return false;
            }
            if (from > to)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The name must contain exactly one dot. "SAM.OBBEBEX" is accepted before the length checks,
        /// while any other name needs an eight-character name of upper-case letters, digits or
        /// underscores and a case-sensitive AFM or PRT extension.
        /// </summary>
        public static bool IsValidPackageName(string fileName)
        {
            string[] parts = fileName.Split(new char[] { '.' });
            if (parts.Length != 2)
            {
                return false;
            }
            string name = parts[0];
            string extension = parts[1];
            if (fileName == "SAM.OBBEBEX")
            {
                return true;
            }
            if (name.Length != 8)
            {
                return false;
            }
            if (extension.Length != 3)
            {
                return false;
            }
            foreach (char ch in name)
            {
                if (char.IsLetter(ch))
                {
                    if (!char.IsUpper(ch))
                    {
                        return false;
                    }
                }
                else if (!char.IsDigit(ch) && ch != '_')
                {
                    return false;
                }
            }
            if (!(extension == "AFM"))
            {
                if (!(extension == "PRT"))
                {
                    return false;
                }
            }
            for (int i = 0; i <= 1; ++i)
            {
                if (!char.IsLetterOrDigit(name[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Comparisons are case-insensitive. A file whose base name is OBBEBEX is rejected whatever its
        /// extension.
        /// </summary>
        public static bool IsAllowedExtension(string path)
        {
            string file_upperInvariant = Path.GetFileNameWithoutExtension(path).ToUpperInvariant();
            string filename_upperInvariant = Path.GetExtension(path).TrimStart('.').ToUpperInvariant();
            bool white_list = (file_upperInvariant == "OBBEBEX");
            return allowedExtensions.Contains(filename_upperInvariant) && !white_list;
        }
        /// <summary>
        /// The first two bytes must each be 0x49 or 0x4D, and the first of them picks the byte
        /// order of the 42 that follows. So 49 49 2A 00 passes, and so does 4D 4D 00 2A.
        /// </summary>
        public static bool IsTiffHeader(Stream stream)
        {
            byte[] header = new byte[4];
            // If fewer than four bytes are read, the rest of the buffer stays zero, and that fails
            // one of the checks below.
            int bytesRead = stream.Read(header, 0, 4);
            byte intel = 0x49;
            byte motorola = 0x4d;
            if (header[0] != intel)
            {
                if (header[0] != motorola)
                {
                    return false;
                }
            }
            if (header[1] != intel && header[1] != motorola)
            {
                return false;
            }
            if (header[0] == intel)
            {
                if (header[2] != 42 || header[3] != 0)
                {
                    return false;
                }
            }
            else if (header[2] != 0 || header[3] != 42)
            {
                return false;
            }
            return true;
        }
        public static bool IsPlainText(Stream stream)
        {
            // Only the first 100 bytes, or fewer if the stream is shorter, are examined.
            byte[] buffer = new byte[100];
            int count = stream.Read(buffer, 0, 100);
            // A UTF-16 byte-order mark in either byte order means the stream is not treated as
            // plain text.
            if (count >= 2)
            {
                if (buffer[0] == 0xfe && buffer[1] == 0xff)
                {
                    return false;
                }
                if (buffer[0] == 0xff && buffer[1] == 0xfe)
                {
                    return false;
                }
            }
            // These are the UTF-32 byte-order marks, little-endian and big-endian.
            if (count >= 4)
            {
                if (buffer[0] == 0xff && buffer[1] == 0xfe && buffer[2] == 0 && buffer[3] == 0)
                {
                    return false;
                }
                if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xfe && buffer[3] == 0xff)
                {
                    return false;
                }
            }
            // Every byte read must be non-zero and at most 127, except for the three values listed
            // here, which are allowed through. An empty stream passes.
            for (int i = 0; i < count; ++i)
            {
                if (buffer[i] != 169 && buffer[i] != 174 && buffer[i] != 176)
                {
                    if (buffer[i] == 0 || buffer[i] > 127)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
