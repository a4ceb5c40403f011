/*
 * Holds the metadata of one cell and converts it to and from an XML description file. That
 * metadata covers the cell's name, edition and update numbers, dates, checksum, bounding
 * coordinates and the files it references. Loading runs LoadFromDirectory or LoadFromSource, then
 * LoadCell, then ParseCell, which reads the XML into a new instance. LoadCell wraps any failure in
 * an exchange-set creation exception that carries the file path. SaveToDirectory writes the
 * current property values back out as XML, and FilePaths lists the cell file followed by every
 * referenced file in the cell's directory. Element names and the date format come from
 * ResourceStrings lookups, largely the same keys on the read and write sides.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;
using Ionic.Zip;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// CellName, CountryCode and Directory are fixed by the constructor because their setters are
    /// private; every other value is assigned afterwards, usually by ParseCell.
    /// </summary>
    class CellInfo
    {
        private string cellName;

        public string CellName
        {
            get { return cellName; }
            private set { cellName = value; }
        }

        private string cellFileExtension;

        public string CellFileExtension
        {
            get { return cellFileExtension; }
            set { cellFileExtension = value; }
        }

        private string countryCode;

        public string CountryCode
        {
            get { return countryCode; }
            set { countryCode = value; }
        }

        private string directory;

        public string Directory
        {
            get { return directory; }
            private set { directory = value; }
        }

        private int editionNumber;

        public int EditionNumber
        {
            get { return editionNumber; }
            set { editionNumber = value; }
        }

        private int updateNumber;

        public int UpdateNumber
        {
            get { return updateNumber; }
            set { updateNumber = value; }
        }

        /// <summary>
        /// Null when the source XML has no update-application-date element; SaveToDirectory then
        /// leaves that element out.
        /// </summary>
        private DateTime? updateApplicationDate;

        public DateTime? UADT
        {
            get { return updateApplicationDate; }
            set { updateApplicationDate = value; }
        }

        private DateTime issueDate;

        public DateTime IssueDate
        {
            get { return issueDate; }
            set { issueDate = value; }
        }

        private string implementation;

        public string IMPL
        {
            get { return implementation; }
            set { implementation = value; }
        }

        private string checksum;

        public string Checksum
        {
            get { return checksum; }
            set { checksum = value; }
        }

        private string lfil;
        
        public string LFIL
        {
            get { return lfil; }
            set { lfil = value; }
        }

        private double southLatitude;

        public double SLAT
        {
            get { return southLatitude; }
            set { southLatitude = value; }
        }

        private double westLongitude;

        public double WLON
        {
            get { return westLongitude; }
            set { westLongitude = value; }
        }

        private double northLatitude;

        public double NLAT
        {
            get { return northLatitude; }
            set { northLatitude = value; }
        }

        private double eastLongitude;

        public double ELON
        {
            get { return eastLongitude; }
            set { eastLongitude = value; }
        }

        /// <summary>
        /// Has three states: null when the withdrawal element is absent, otherwise true only when
        /// its integer text equals 1.
        /// </summary>
        private bool? isWithdrawal;

        public bool? IsWithdrawal
        {
            get { return isWithdrawal; }
            set { isWithdrawal = value; }
        }

        /// <summary>
        /// Update 0 is the base edition; later numbers are updates to it.
        /// </summary>
        public bool IsBase
        {
            // When the version element is missing on load, UpdateNumber stays 0, so such a cell
            // also counts as base.
            get { return UpdateNumber == 0; }
        }

        public MajorMinorVersion Version
        {
            // A new value is built on every read from the current numbers, so later changes to
            // EditionNumber or UpdateNumber show up in it.
            get { return new MajorMinorVersion(EditionNumber, UpdateNumber); }
        }

        /// <summary>
        /// This public, mutable list starts empty; ParseCell appends one entry per child of the
        /// files element, and FilePaths and SaveToDirectory read it in list order.
        /// </summary>
        public System.Collections.Generic.List<CellInfo.CellFileReference> FileReferences = new System.Collections.Generic.List<CellInfo.CellFileReference>();
        public class CellFileReference
        {
            private string fileName;

            public string FileName
            {
                get { return fileName; }
                set { fileName = value; }
            }

            private string checksum;

            public string Checksum
            {
                get { return checksum; }
                set { checksum = value; }
            }

            private string implementation;

            public string IMPL
            {
                get { return implementation; }
                set { implementation = value; }
            }
        }

        /// <summary>
        /// Both substrings start at index 0, so name needs at least 8 characters or Substring
        /// throws ArgumentOutOfRangeException; for example, a name ABCDEFGH gives CellName ABCDEFGH
        /// and CountryCode AB, and any characters after the eighth are dropped.
        /// </summary>
        public CellInfo(string directory, string name)
        {
            Directory = directory;
            CellName = name.Substring(0, 8);
            CountryCode = name.Substring(0, 2);                        
        }

        /// <summary>
        /// This is a deferred iterator, so paths are recomputed on each enumeration and reflect the
        /// current CellFileExtension and FileReferences. The cell file comes first, then each
        /// reference resolved against the same Directory.
        /// </summary>
        public IEnumerable<string> FilePaths
        {
            get
            {
                string cellFilePath = Path.Combine(Directory, CellName + CellFileExtension);
                yield return cellFilePath;
                foreach (CellFileReference reference in FileReferences)
                {
                    string referencePath = Path.Combine(Directory, reference.FileName);
                    yield return referencePath;
                }
            }
        }

        public bool HasUpdateApplicationDate
        {
            get { return UADT.HasValue; }
        }


        /// <summary>
        /// Any exception from parsing is rethrown as an exchange-set creation exception whose
        /// message ends with the path and whose inner exception is the original. That covers a
        /// missing file, malformed XML, an absent required element surfacing as a
        /// NullReferenceException, and bad numbers or dates.
        /// </summary>
        public static CellInfo LoadCell(string filePath)
        {
            try
            {
                return ParseCell(filePath);
            }
            catch (Exception ex)
            {
                throw new Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException(ResourceStrings.GetString(15461) + filePath, ex);
            }
        }

        private static CellInfo ParseCell(string filePath)
        {
            string directoryName = Path.GetDirectoryName(filePath);
            string fileName = Path.GetFileName(filePath);
            XmlDocument document = new XmlDocument();
            // With no resolver, the load does not fetch external DTDs or entities referenced by
            // the file.
            document.XmlResolver = null;
            using (File.OpenRead(filePath))
            {
                document.Load(filePath);
            }
            XmlNode dataNode = document.DocumentElement.SelectSingleNode(ResourceStrings.GetString(377067));
            // The file name must have at least 12 characters. The first 8 become the cell name;
            // for ABCDEFGH.XYZ the cell is ABCDEFGH.
            CellInfo cell = new CellInfo(directoryName, fileName.Substring(0, 8));
            // Index 8 is skipped and the three characters at indexes 9 to 11 follow the resource
            // prefix, so ABCDEFGH.XYZ yields an extension ending in XYZ.
            cell.CellFileExtension = ResourceStrings.GetString(61712) + fileName.Substring(9, 3);
            XmlNode versionNode = document.DocumentElement.SelectSingleNode(ResourceStrings.GetString(377086));
            // If the version element is absent, edition and update stay 0, IssueDate stays
            // DateTime.MinValue, and both nullable fields stay null.
            if (versionNode != null)
            {
                XmlNode editionNode = versionNode.SelectSingleNode(ResourceStrings.GetString(351224));
                if (editionNode != null)
                {
                    cell.EditionNumber = int.Parse(editionNode.InnerXml);
                }
                XmlNode updateNode = versionNode.SelectSingleNode(ResourceStrings.GetString(351233));
                if (updateNode != null)
                {
                    cell.UpdateNumber = int.Parse(updateNode.InnerXml);
                }
                string updateDateText = versionNode.SelectSingleNode(ResourceStrings.GetString(150137)) != null ? versionNode.SelectSingleNode(ResourceStrings.GetString(150137)).InnerXml : null;
                // The issue date is required: unlike the update date, a missing element makes the
                // InnerXml access throw, which LoadCell then wraps.
                string issueDateText = versionNode.SelectSingleNode(ResourceStrings.GetString(150110)).InnerXml;
                if (updateDateText == null)
                {
                    cell.UADT = null;
                }
                else
                {
                    // Both dates must match the same exact format string under the invariant
                    // culture, otherwise ParseExact throws FormatException.
                    cell.UADT = DateTime.ParseExact(updateDateText, ResourceStrings.GetString(372047), CultureInfo.InvariantCulture);
                }
                cell.IssueDate = DateTime.ParseExact(issueDateText, ResourceStrings.GetString(372047), CultureInfo.InvariantCulture);
                string withdrawalText = versionNode.SelectSingleNode(ResourceStrings.GetString(377121)) != null ? versionNode.SelectSingleNode(ResourceStrings.GetString(377121)).InnerXml : null;
                if (withdrawalText == null)
                {
                    cell.IsWithdrawal = null;
                }
                else
                {
                    // Only the integer 1 means withdrawn; any other integer gives false, and
                    // non-numeric text throws.
                    cell.IsWithdrawal = int.Parse(withdrawalText) == 1;
                }
            }
            // LFIL is optional, while checksum, implementation and the four bounds below are
            // required; a missing data element already fails on this line.
            cell.LFIL = dataNode.SelectSingleNode(ResourceStrings.GetString(149975)) != null ? dataNode.SelectSingleNode(ResourceStrings.GetString(149975)).InnerXml : null;
            cell.Checksum = dataNode.SelectSingleNode(ResourceStrings.GetString(377142)).InnerXml;
            cell.IMPL = dataNode.SelectSingleNode(ResourceStrings.GetString(149993)).InnerXml;
            // The invariant culture keeps the decimal separator independent of the machine's
            // locale.
            cell.SLAT = double.Parse(dataNode.SelectSingleNode(ResourceStrings.GetString(150029)).InnerXml, CultureInfo.InvariantCulture);
            cell.WLON = double.Parse(dataNode.SelectSingleNode(ResourceStrings.GetString(150038)).InnerXml, CultureInfo.InvariantCulture);
            cell.NLAT = double.Parse(dataNode.SelectSingleNode(ResourceStrings.GetString(150020)).InnerXml, CultureInfo.InvariantCulture);
            cell.ELON = double.Parse(dataNode.SelectSingleNode(ResourceStrings.GetString(150047)).InnerXml, CultureInfo.InvariantCulture);
            XmlNode filesNode = dataNode.SelectSingleNode(ResourceStrings.GetString(377149));
            if (filesNode != null)
            {
                // Every child node is taken whatever its name, and each must contain the file
                // name, implementation and checksum elements or the load fails.
                foreach (XmlNode node in filesNode)
                {
                    cell.FileReferences.Add(new CellInfo.CellFileReference()
                    {
                        FileName = node.SelectSingleNode(ResourceStrings.GetString(377168)).InnerXml,
                        IMPL = node.SelectSingleNode(ResourceStrings.GetString(377185)).InnerXml,
                        Checksum = node.SelectSingleNode(ResourceStrings.GetString(377194)).InnerXml
                    });
                }
            }
            return cell;
        }

        /// <summary>
        /// Returns null for a missing date, otherwise the value in the same exact format ParseCell
        /// accepts, so saved dates parse back.
        /// </summary>
        public static string FormatDate(DateTime? date)
        {
            if (!date.HasValue)
            {
                return null;
            }
            DateTime value = date.Value;
            return value.ToString(ResourceStrings.GetString(372047), CultureInfo.InvariantCulture);
        }

        public void SaveToDirectory(string targetDirectory)
        {
            // The name joins CellName, a resource separator, the extension without its first
            // character, and a resource suffix. Substring(1) throws if CellFileExtension is empty
            // or null.
            string fileName = CellName + ResourceStrings.GetString(79220) + CellFileExtension.Substring(1) + ResourceStrings.GetString(369988);
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                NewLineOnAttributes = true,
                Indent = true,
                IndentChars = ResourceStrings.GetString(7748)
            };
            // XmlWriter.Create with a path creates the file or overwrites an existing one, and
            // disposing the writer flushes and closes it.
            using (XmlWriter writer = XmlWriter.Create(Path.Combine(targetDirectory, fileName), settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(ResourceStrings.GetString(377201));
                // LFIL is written only when set, mirroring its optional read in ParseCell.
                if (LFIL != null)
                {
                    writer.WriteElementString(ResourceStrings.GetString(149975), LFIL);
                }
                // All four coordinates use one resource format string under the invariant culture,
                // and the precision that format keeps decides how exactly they survive a save and
                // reload.
                writer.WriteElementString(ResourceStrings.GetString(150029), SLAT.ToString(ResourceStrings.GetString(377218), CultureInfo.InvariantCulture));
                writer.WriteElementString(ResourceStrings.GetString(150038), WLON.ToString(ResourceStrings.GetString(377218), CultureInfo.InvariantCulture));
                writer.WriteElementString(ResourceStrings.GetString(150020), NLAT.ToString(ResourceStrings.GetString(377218), CultureInfo.InvariantCulture));
                writer.WriteElementString(ResourceStrings.GetString(150047), ELON.ToString(ResourceStrings.GetString(377218), CultureInfo.InvariantCulture));
                writer.WriteElementString(ResourceStrings.GetString(377142), Checksum);
                writer.WriteElementString(ResourceStrings.GetString(149993), IMPL);
                writer.WriteStartElement(ResourceStrings.GetString(377149));
                // Each reference becomes a child element holding file name, checksum and
                // implementation. ParseCell looks these up by name, so their order here does not
                // matter on reload.
                foreach (CellInfo.CellFileReference reference in FileReferences)
                {
                    writer.WriteStartElement(ResourceStrings.GetString(377225));
                    writer.WriteElementString(ResourceStrings.GetString(377168), reference.FileName);
                    writer.WriteElementString(ResourceStrings.GetString(377194), reference.Checksum);
                    writer.WriteElementString(ResourceStrings.GetString(377185), reference.IMPL);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteStartElement(ResourceStrings.GetString(73547));
                writer.WriteElementString(ResourceStrings.GetString(351224), EditionNumber.ToString());
                writer.WriteElementString(ResourceStrings.GetString(351233), UpdateNumber.ToString());
                // A null withdrawal flag is written as the false value, so after a save and reload
                // the cell reads back false rather than null.
                writer.WriteElementString(ResourceStrings.GetString(377121), IsWithdrawal.GetValueOrDefault(false) ? ResourceStrings.GetString(22139) : ResourceStrings.GetString(70079));
                if (UADT.HasValue)
                {
                    writer.WriteElementString(ResourceStrings.GetString(150137), FormatDate(UADT));
                }
                // IssueDate converts implicitly to DateTime?, so FormatDate never returns null
                // here and the issue date is always written.
                writer.WriteElementString(ResourceStrings.GetString(150110), FormatDate(IssueDate));
                // These two calls close, in order, the version element and the root element opened
                // earlier.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Only the package's root path is used; the cell description is looked up there.
        /// </summary>
        public static CellInfo LoadFromSource(InstalledPackage package)
        {
            return LoadFromDirectory(package.RootPath);
        }

        public static CellInfo LoadFromDirectory(string path)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            if (!directoryInfo.Exists)
            {
                // A missing directory and a directory with no matching file each raise the
                // exchange-set creation exception, with the full directory path appended.
                throw new Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException(ResourceStrings.GetString(377232) + directoryInfo.FullName);
            }
            // The first file matching the resource search pattern is taken; if several match,
            // which comes first depends on the file system's enumeration order.
            FileInfo cellFile = directoryInfo.EnumerateFiles(ResourceStrings.GetString(372960)).FirstOrDefault();
            if (cellFile == null)
            {
                throw new Zalvedor.Ucsx.ExchangeSet.ExchangeSetCreationException(ResourceStrings.GetString(377277) + directoryInfo.FullName);
            }
            return LoadCell(cellFile.FullName);
        }
    }
}
