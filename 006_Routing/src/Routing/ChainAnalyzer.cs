using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Routing
{
	internal partial class ChainAnalyzer
	{
		/// <summary>
		/// Opens the specified stream and reads it into a new <see cref="ChainAnalyzer"/>.
		/// </summary>
		/// <param name="stream">Stream.</param>
		public static ChainAnalyzer Open(Stream stream)
		{
			// The reader is disposed when Open returns. The constructor has to read everything it
			// needs before that happens.
			using (var ostream = new RecordReader(stream))
			{
				return new ChainAnalyzer(ostream,
					Config.Default);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ChainAnalyzer"/> class.
		/// </summary>
		/// <param name="recordReader">The record reader.</param>
		/// <param name="config">The configuration.</param>
		public ChainAnalyzer(
			RecordReader recordReader,
			Config config = Config.Default)
		{
			// The collections and the geometry factory are set up before any record is processed,
			// since ProcessRecord relies on them.
			PointFactory = new GeometryFactory();
			areasByKey = new Dictionary<int, IReadOnlyList<PointRoute>>();
			InitializeCollections();
			var reader = new Guard(config);
			header = new DescriptiveRecord(recordReader);

			// Every exchange set other than 4.2.1 becomes one finding, with the names joined by
			// commas, for example "4.2,5.0". "4.2" is reported here as well, even though it has
			// its own check below.
			var unCheckedExchangeSets = recordReader.PercentSignTags.Except(new string[] { "4.2.1" });
			// Any() would stop at the first item. Count() walks the whole sequence, and because it
			// is deferred it is walked again by ToArray.
			if (unCheckedExchangeSets.Count() > 0)
				Issues.Add(new ValidationFinding("VERSION NOT CHECKED", string.Join(",", unCheckedExchangeSets.ToArray())));

			// A 4.2.1 exchange set needs a maintenance companion of exchange set 2 or higher. A
			// value of 0 or 1 counts as missing.
			if (recordReader.PercentSignTags.Contains("4.2.1"))
			{ if (header.NationalAttributeLexicalLevel <= 1)
					Issues.Add(new ValidationFinding("MISSING COMPANION", "Exchange set 4.2.1 with Maintenance File Exchange set 2 or newer. (Found: " + header.NationalAttributeLexicalLevel)); }

			// Same rule for 4.2, except the legacy maintenance field is checked instead.
			if (recordReader.PercentSignTags.Contains("4.2") && header.AttributeLexicalLevel <= 1)
				Issues.Add(new ValidationFinding("MISSING COMPANION", "Exchange set 4.2 with Maintenance File Exchange set 2 or newer. (Found: " + header.AttributeLexicalLevel));

			// Only the first validation message of the header is reported, under CTOF2DEC. A null
			// or empty message reports nothing.
			var sExCTOF1Pt2 = header.ValidationMessages.FirstOrDefault();
			if (!string.IsNullOrEmpty(sExCTOF1Pt2))
			{ reader.Report("CTOF2DEC", sExCTOF1Pt2); }
			// Reads until ReadNextRecord returns null, so an empty stream adds no records but
			// still runs the summary steps below. BytesRead on the header is the sum over all
			// records read.
			for (Package ktObj = recordReader.ReadNextRecord();
				ktObj != null;
				ktObj = recordReader.ReadNextRecord())
			{
				var y = ProcessRecord(reader, ktObj, false);
				// Added after ProcessRecord, so a record that throws does not add its bytes.
				header.BytesRead += ktObj.BytesRead;
			}
			// These steps run only after every record has been read, because they work on the
			// collections filled by ProcessRecord.
			CountRecordKinds();
			ValidateHeader();
			baseline = ComputeBounds();
			coverageAreas = CollectObjectRecords();

			// Reader checks are added after the version and companion findings. CheckResults is
			// the same list as Issues, so both kinds appear together in that order.
			foreach (var cc in recordReader.CheckResults)
			{
				CheckResults.Add(new ValidationFinding(cc.CheckNumber, cc.Message));
			}
			
		}


		/// <summary>
		/// Gets the list of pointer objects
		/// </summary>
		public IReadOnlyList<PointRoute> Base_M_COVRCATCOV1_Areas => coverageAreas;

		/// <summary>
		/// Gets the list of pointer objects as they were read from CSD
		/// </summary>
		public IReadOnlyDictionary<int, IReadOnlyList<PointRoute>> PointAreasByKey => areasByKey;

		/// <summary>
		/// Gets the maintenance number of this product.
		/// </summary>
		/// <remarks>When this file is the result of applying multiple maintenance updates, this value is
		/// the maintenance number of the last file applied.</remarks>
		public uint MaintenanceNumber => (uint)CurrentRecord.UpdateNumber;


		/// <summary>
		/// Kept in chronological order, oldest first, so Last() is the most recent maintenance.
		/// </summary>
		private readonly List<RecordFieldReader> sources = new List<RecordFieldReader>();

		/// <summary>
		/// Gets the maintenance history (in chronological order from oldest to newest)
		/// </summary>
		public IEnumerable<RecordFieldReader> MaintenanceHistory => sources;

		/// <summary>
		/// Gets the file level object.
		/// </summary>
		public DescriptiveRecord FileRecord => header;

		/// <summary>
		/// Gets the product code.
		/// </summary>
		public string ProductCode => CurrentRecord.ProductSpecificationDescription;

		/// <summary>
		/// Gets the product specification.
		/// </summary>
		public DataFile ProductSpecification => CurrentRecord.DescriptiveRecord;

		/// <summary>
		/// Gets the DO.
		/// </summary>
		public ColumnKey DataObject
		{
			get
			{
				// Throws or returns whatever GetRecordRow gives if the "DO" row is absent. Callers
				// should expect the header to have it.
				return ToRecordId(FileRecord.SecondaryPackage.Entries.Find("DO"));
			}
		}

		/// <summary>
		/// Gets the DSID.
		/// </summary>
		public ColumnKey Dsid
		{
			get
			{
				return ToRecordId(FileRecord.Record.Entries.Find("DSID"));
			}
		}

		/// <summary>
		/// Gets the name of the product.
		/// </summary>
		public string ProductName => CurrentRecord.DataSetName;

		/// <summary>
		/// Gets the product edition.
		/// </summary>
		public int ProductEdition => CurrentRecord.EditionNumber;

		/// <summary>
		/// Gets the product update number.
		/// </summary>
		public Orientation ProductUpdateNumber => CurrentRecord.ExchangePurpose;

		/// <summary>
		/// Gets the type of the product.
		/// </summary>
		public RenderOptions ProductType => CurrentRecord.IntendedUsage;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ChainAnalyzer"/> is cancelled.
		/// </summary>
		/// <value><c>true</c> if is cancelled; otherwise, <c>false</c>.</value>
		public bool IsCancelled
		{
			get { return isCancelled; }
			private set { isCancelled = value; }
		}

		/// <summary>
		/// Gets the create date time.
		/// </summary>
		public DateTime? CreateDateTime => CurrentRecord.IssueDate;

		/// <summary>
		/// Gets the S57 edition.
		/// </summary>
		public double S57Edition => CurrentRecord.StandardEdition;

		/// <summary>
		/// Gets the record.
		/// </summary>
		public RecordBase CurrentRecord
		{
			get
			{
				// Falls back to the file header until at least one maintenance source exists.
				// After that, the product properties come from the newest entry in sources.
				return sources.Count == 0
					? (RecordBase)header
					: sources.Last();
			}
		}

		/// <summary>
		/// Gets the producing agency.
		/// </summary>
		public Agency ProducingAgency => CurrentRecord.ProducingAgency;

		/// <summary>
		/// Gets the CSD version.
		/// </summary>
		public string CsdVersion => FileRecord.Comment;
		private List<ValidationFinding> Issues = new List<ValidationFinding>();


		/// <summary>
		/// Gets the number of Update file applied to this Base file.
		/// </summary>
		public int UpdateFileCount => 0;

		/// <summary>
		/// Gets the number of New records applied to this Base file.
		/// </summary>
		public int NewRecordCount => pageCount;

		/// <summary>
		/// Gets the number of Comment to existing records applied to this Base file.
		/// </summary>
		public int CommentToExistingCount => LineRecords.Count;

		/// <summary>
		/// Gets the number of Comment to delete records applied to this Base file.
		/// </summary>
		public int CommentToDeleteCount => AreaRecords.Count;

		/// <summary>
		/// Gets the number of Replacements records applied to this Base file.
		/// </summary>
		public int ReplacementCount => 0;

		/// <summary>
		/// Gets the number of Replacement comment to existing records applied to this Base file.
		/// </summary>
		public int ReplacementCommentToExistingCount => featureTotal;

		/// <summary>
		/// Gets the number of Replacement comment to delete records applied to this Base file.
		/// </summary>
		public int ReplacementCommentToDeleteCount => PointRecords.Count;

		/// <summary>
		/// Gets the number of Deleted records applied to this Base file.
		/// </summary>
		public int DeletedRecordCount => updateTotal;

		/// <summary>
		/// Gets the update date in local time.
		/// </summary>
		public DateTime? UpdateDate => FileRecord.UpdateApplicationDate;

		/// <summary>
		/// Gets the update number.
		/// </summary>
		public int UpdateNumber
		{
			get
			{
				return CurrentRecord.UpdateNumber;
			}
		}

		/// <summary>
		/// Gets the update to.
		/// </summary>
		public int UpdateTo
		{
			get
			{
				// Always the header's update number, unlike UpdateNumber, which follows
				// CurrentRecord.
				return FileRecord.UpdateNumber;
			}
		}

		/// <summary>
		/// Gets the Check Result.
		/// </summary>
		public IList<ValidationFinding> CheckResults => Issues;

		/// <summary>
		/// UPIs reverse look up table.
		/// </summary>
		/// <remarks>
		/// - The key is the UPI
		/// - The value is a tuple of: <see cref="ColumnKey" />, object class,
		///   and the update number.
		/// </remarks>
		public Dictionary<Category2, Tuple<ColumnKey, DiagnosticCode, int>> UpiLookup
		{
			get
			{
				// Built lazily on first access and cached. Records added to objectRecords
				// afterwards are not reflected.
				if (objectIndex == null)
				{
					objectIndex =
						new Dictionary<Category2, Tuple<ColumnKey, DiagnosticCode, int>>(
							);

					// Records whose long name equals null are left out. Dictionary.Add throws if
					// two records share a long name.
					foreach (var o in objectRecords)
						if (Category2.NotEqual(o.Value.LongName, null))
							objectIndex.Add(o.Value.LongName,
								new Tuple<ColumnKey, DiagnosticCode, int>(
									o.Key, o.Value.ObjectClass, o.Value.UpdateNumber));
				}

				return objectIndex;
			}
		}

		private List<ColumnKey> ValidRecords;

		private Dictionary<ColumnKey, System.Collections.Generic.List<ColumnKey>> Relations = new Dictionary<ColumnKey, System.Collections.Generic.List<ColumnKey>>();

		private Dictionary<ColumnKey, ObjectRecord> objectRecords = new Dictionary<ColumnKey, ObjectRecord>();

		private Dictionary<ColumnKey, PointTypeHolder> typeRecords =
			new Dictionary<ColumnKey, PointTypeHolder>();

		private Dictionary<Category2, System.Collections.Generic.List<ColumnKey>> namesByClass;

		private List<ColumnKey> InfoRecords;

		private Dictionary<uint, System.Collections.Generic.List<ColumnKey>> nodesByCode;

		private List<ColumnKey> ErrorRecords;

		private Dictionary<ColumnKey, Package>
			recordByObject;

		private List<ColumnKey> LineRecords;

		private List<ColumnKey> AreaRecords;

		private List<ColumnKey> ProcessedRecords;

		private List<ColumnKey> PointRecords;

		private int recordCount;

		private int pageCount;

		private int featureTotal;

		private int updateTotal;

		private List<PendingRecord> PendingEntries;

		private bool isValid;

		private bool isComplete;

		private bool abortRequested;

		private int currentOffset;

		private Dictionary<Category2, Tuple<ColumnKey, DiagnosticCode, int>>
			objectIndex;

		private bool hasUpdates;

		private List<ColumnKey> WarningRecords;

		private Dictionary<int, IReadOnlyList<PointRoute>> areasByKey;

		private readonly DescriptiveRecord header;

		private readonly IReadOnlyList<PointRoute> coverageAreas;

		private ChainAnalyzer.Bounds baseline;

		private bool isCancelled;

		private GeometryFactory pointFactory;
	}
}
