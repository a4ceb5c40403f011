/*
 * Holds the fields of an update manifest and converts them to and from a "version" XML element,
 * and can also derive a few fields from a package file name. LoadFromFile and LoadFromStream read
 * a document and pass its root to PopulateFromElement. ToXElement and SaveTo write the same
 * element names back, leaving out the DVD id and attachment size when they are unset. Sequence
 * defaults to -1, which IsSequenceSet reports as unset and which ToXElement refuses to write.
 */
using JetBrains.Annotations;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Routing
{
    internal partial class UpdateManifest2
    {
        #region Internal values

        /// <summary>
        /// Stays zero unless the manifest carries MAX_ATTACHMENT_SIZE_KB; ToXElement writes it only
        /// when positive.
        /// </summary>
        private int maxAttachmentSizeKB;
        /// <summary>
        /// -1 marks the sequence as not set; IsSequenceSet and ToXElement both treat any negative
        /// value this way.
        /// </summary>
        private int sequence = -1;
        private string weekNumber = string.Empty;
        private bool expectedToFullyUpdate = true;
        private string message = string.Empty;
        private string reason = string.Empty;
        private string avcs = string.Empty;
        private string vesselName = string.Empty;
        private string imo = string.Empty;
        private string dvdWeekNumber = string.Empty;
        #endregion

        #region Ctors

        public UpdateManifest2()
        {
        }

        #endregion

        #region Static Factory Methods

        /// <summary>
        /// Packages from download version pickup file are in zip format
        /// </summary>
        public static UpdateManifest2 ParseFileName(string file)
        {
            // Example: "obbebex_A1_B_7_Y_Q.zip" splits into six parts, giving avcs "A1", sequence
            // 7 and weekNumber "Y-Q"; parts[2] is not used.
            string assertName = Path.GetFileNameWithoutExtension(file);

            // The prefix check ignores case. Names without the prefix, or without exactly six
            // underscore-separated parts, yield a blank manifest whose sequence is -1.
            if (!assertName.StartsWith("OBBEBEX_", StringComparison.InvariantCultureIgnoreCase))
            {
                return new UpdateManifest2();
            }

            string[] parts = assertName.Split(new char[] { '_' });

            if (parts.Length != 6)
            {
                return new UpdateManifest2();
            }

            string year = parts[4];
            string quarter = parts[5];

            // Convert.ToInt32 throws FormatException when the fourth part is not numeric.
            return new UpdateManifest2
            {
                avcs = parts[1],
                sequence = Convert.ToInt32(parts[3]),
                weekNumber = year + "-" + quarter
            };
        }

        public static bool IsManifestFile(string file)
        {
            return string.Equals(Path.GetFileName(file), MANIFEST_FILE_NAME,
                StringComparison.InvariantCultureIgnoreCase);
        }

        public static UpdateManifest2 LoadFromStream(Stream stream)
        {
            // XDocument.Element returns the root only if it is named "version"; any other root
            // gives null, and PopulateFromElement then leaves every default in place.
            System.Xml.Linq.XElement version = System.Xml.Linq.XDocument.Load(stream).Element("version");
            UpdateManifest2 ver = new UpdateManifest2();
            ver.PopulateFromElement(version);
            return ver;
        }

        #endregion

        #region Methods

        internal void PopulateFromElement(System.Xml.Linq.XElement version)
        {
            if (version == null)
            {
                return;
            }

            // Sequence is the only attribute that must be present; a missing one throws
            // InvalidDataException.
            System.Xml.Linq.XAttribute sequenceAttribute = version.Attribute("sequence");

            if (sequenceAttribute == null)
            {
                throw new InvalidDataException("Version file does not contain 'sequence' attribute");
            }

            Sequence = (int)sequenceAttribute;
            // Explicit string casts give null for absent elements, replacing the empty-string
            // defaults. The bool cast throws ArgumentNullException when ExpectedToFullyUpdate is
            // missing.
            WeekNumber = (string)version.Element("C_YEARWK");
            Message = (string)version.Element("MSG");
            Reason = (string)version.Element("REASON");
            ExpectedToFullyUpdate = (bool)version.Element("ExpectedToFullyUpdate");

            AVCS = (string)version.Element("AVCS");
            VesselName = (string)version.Element("VSNAME");
            IMO = (string)version.Element("IMO");

            // The DVD id and attachment size are optional. When they are absent, the current field
            // values are kept rather than overwritten.
            var dvdIdElement = version.Element("C_DVD_ID");

            if (dvdIdElement != null)
            {
                DvdWeekNumber = (string)dvdIdElement;
            }

            var maxAttachmentSizeElement = version.Element("MAX_ATTACHMENT_SIZE_KB"); // returns null if not found

            if (maxAttachmentSizeElement != null)
            {
                MaxAttachmentSizeKB = (int)maxAttachmentSizeElement;
            }
        }

        #endregion

        #region Properties

        public bool IsSequenceSet
        {
            get
            {
                // Zero counts as set; only the -1 default or another negative value reads as
                // unset.
                return Sequence >= 0;
            }
        }

        public int Sequence { get => sequence;  set =>  sequence = value ; }

        public string WeekNumber { get => weekNumber;  set =>  weekNumber = value ; }

        public bool ExpectedToFullyUpdate { get => expectedToFullyUpdate;  set =>  expectedToFullyUpdate = value ; }

        public string Message { get => message;  set =>  message = value ; }

        public string Reason { get => reason;  set =>  reason = value ; }

        public string AVCS { get => avcs;  set =>  avcs = value ; }

        public string VesselName { get => vesselName;  set =>  vesselName = value ; }

        public string IMO { get => imo;  set =>  imo = value ; }

        public string DvdWeekNumber { get => dvdWeekNumber;  set =>  dvdWeekNumber = value ; }

        public int MaxAttachmentSizeKB { get => maxAttachmentSizeKB;  set =>  maxAttachmentSizeKB = value ; }

        #endregion

        #region Methods

        public bool HasDvdWeekNumber
        {
            get
            {
                // Whitespace-only ids count as absent, so they are neither written to XML nor
                // shown by ToString.
                return !string.IsNullOrWhiteSpace(DvdWeekNumber);
            }
        }

        internal System.Xml.Linq.XElement ToXElement()
        {
            if (sequence < 0)
            {
                throw new InvalidDataException("Sequence is not set");
            }

            // Null strings become empty elements, which PopulateFromElement reads back as empty
            // strings. schemaVersion is always written as 1 but is not read when loading.
            System.Xml.Linq.XElement element = new System.Xml.Linq.XElement("version",
                new System.Xml.Linq.XAttribute("sequence", sequence),
                new System.Xml.Linq.XAttribute("schemaVersion", 1),
                new System.Xml.Linq.XElement("C_YEARWK", weekNumber),
                new System.Xml.Linq.XElement("ExpectedToFullyUpdate", expectedToFullyUpdate),
                new System.Xml.Linq.XElement("MSG", message),
                new System.Xml.Linq.XElement("REASON", reason),
                new System.Xml.Linq.XElement("AVCS", avcs),
                new System.Xml.Linq.XElement("VSNAME", vesselName),
                new System.Xml.Linq.XElement("IMO", imo)
                );

            if (HasDvdWeekNumber)
            {
                element.Add(new System.Xml.Linq.XElement("C_DVD_ID", dvdWeekNumber));
            }

            // Only write 'MAX_ATTACHMENT_SIZE_KB' if it is a positive value - otherwise leave out and as default value 
            // will be used when that
            // value is not found on deserialized manifest
            if (maxAttachmentSizeKB > 0)
            {
                element.Add(new System.Xml.Linq.XElement("MAX_ATTACHMENT_SIZE_KB", maxAttachmentSizeKB));
            }

            return element;
        }

        public void SaveTo(Stream file)
        {
            ToXElement().Save(file);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Builds one line per field; the DVD line appears only when HasDvdWeekNumber is true.
            sb.AppendLine(string.Format("Sequence: {0}", sequence));
            sb.AppendLine("WeekNumber:" + weekNumber);
            sb.AppendLine(string.Format("ExpectedToFullyUpdate: {0} \t//(ToBeDeleted)", expectedToFullyUpdate));
            sb.AppendLine("Message: " + message);
            sb.AppendLine("Reason: " + reason);

            sb.AppendLine("AVCS: " + avcs);
            sb.AppendLine("VesselName: " + vesselName);
            sb.AppendLine("IMO: " + imo);
            if (HasDvdWeekNumber)
            {
                sb.AppendLine("DvdWeekNumber: " + dvdWeekNumber + " //(ToBeDeleted)");
            }
            sb.AppendLine(string.Format("MaxAttachmentSizeKB: {0} //(ToBeDeleted)", maxAttachmentSizeKB));

            return sb.ToString();
        }

        /// <summary>
        /// Loads the manifest from the given file - no file name validation is done, so it is up to a caller to make sure 
        /// that the file is what is says it is.
        /// </summary>
        public static UpdateManifest2 LoadFromFile(string file)
        {
            // The stream is closed whether loading returns or throws.
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                return UpdateManifest2.LoadFromStream(stream);
            }
        }

        #endregion

    }
}
