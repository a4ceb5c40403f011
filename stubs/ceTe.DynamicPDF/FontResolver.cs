// Part of the stand-in for the commercial PDF library (ceTe.DynamicPDF): maps the library's standard
// font names (Helvetica and its bold and oblique faces) onto a sans-serif TrueType font installed on
// this machine, for PDFsharp, which embeds the fonts it draws with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace ceTe.DynamicPDF
{
    internal class FontResolver : IFontResolver
    {
        private static readonly object Gate = new object();

        // Candidate files per face: regular, bold, italic, bold italic.
        private static readonly string[][] Candidates =
        {
            new[] { "arial.ttf", "arialbd.ttf", "ariali.ttf", "arialbi.ttf" },
            new[] { "LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf", "LiberationSans-Italic.ttf", "LiberationSans-BoldItalic.ttf" },
            new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf", "DejaVuSans-Oblique.ttf", "DejaVuSans-BoldOblique.ttf" },
        };

        private readonly Dictionary<string, string> files = new Dictionary<string, string>();

        private FontResolver()
        {
            List<string> folders = new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                "/usr/share/fonts",
                "/usr/local/share/fonts",
                "/Library/Fonts",
                "/System/Library/Fonts",
            };
            List<string> all = folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f))
                .SelectMany(f => Directory.EnumerateFiles(f, "*.ttf", SearchOption.AllDirectories))
                .ToList();
            foreach (string[] set in Candidates)
            {
                string[] found = set.Select(name => all.FirstOrDefault(p => string.Equals(Path.GetFileName(p), name, StringComparison.OrdinalIgnoreCase))).ToArray();
                if (found[0] != null)
                {
                    string[] faces = { "regular", "bold", "italic", "bolditalic" };
                    for (int i = 0; i < faces.Length; i++)
                    {
                        files[faces[i]] = found[i] ?? found[0];
                    }
                    return;
                }
            }
            if (all.Count > 0)
            {
                foreach (string face in new[] { "regular", "bold", "italic", "bolditalic" })
                {
                    files[face] = all[0];
                }
            }
        }

        /// <summary>Installs the resolver once, unless the program has set one of its own.</summary>
        internal static void Install()
        {
            lock (Gate)
            {
                if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new FontResolver();
                }
            }
        }

        /// <summary>
        /// The family name is ignored, so any family resolves to the one set of files chosen in the
        /// constructor. Drawing throws when no TrueType file was found, whereas the library draws
        /// its standard fonts without any font file.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string face = (bold ? "bold" : "") + (italic ? "italic" : "");
            if (face.Length == 0)
            {
                face = "regular";
            }
            if (!files.ContainsKey(face))
            {
                throw new InvalidOperationException("No TrueType font found on this machine for " + familyName);
            }
            return new FontResolverInfo(face);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(files[faceName]);
        }
    }
}
