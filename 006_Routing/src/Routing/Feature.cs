/*
 * Reads a feature record held in the base class's Package and Identification data and turns it
 * into typed values, related-feature groups, spatial record reports, geometry and text. Related
 * features come from named entries whose sections each hold a category id, a priority and a label;
 * each id is resolved to keys through Repository and wrapped as new Feature objects. Spatial
 * records come from sections holding a key, mode, status and flag, built into RecordReport objects
 * that the geometry methods walk in order. The geometry and record methods first check Primitive
 * and throw when it is not the kind they handle. ValidationErrors and the text methods gather
 * results from the same entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Routing
{
	/// <summary>
	/// Nothing is cached: each getter and method reads Package, Identification or Repository again
	/// on every call.
	/// </summary>
	internal class Feature : EntryProviderBase
	{
		/// <summary>
		/// Override read by the base class; returns every entry matching the named resource string
		/// rather than just the first.
		/// </summary>
		protected override List<ValueRecord> Groups
		{
			get
			{
				return Package.Entries.FindAll(ResourceStrings.GetString(151962));
			}
		}

		protected override List<ValueRecord> FallbackGroups
		{
			get
			{
				return Package.Entries.FindAll(ResourceStrings.GetString(151971));
			}
		}

		/// <summary>
		/// The unsigned item is cast to int and then to the enum, so a value with no matching
		/// member still converts without error and gives an undefined enum value.
		/// </summary>
		public SortOrder3 Group
		{
			get
			{
				return (SortOrder3)(int)Identification.GetItem(3).AsUnsigned();
			}
		}

		public SampleStatus Primitive
		{
			get
			{
				return (SampleStatus)(int)Identification.GetItem(2).AsUnsigned();
			}
		}

		/// <summary>
		/// A new DiagnosticCode is built from identification item 4 on every access.
		/// </summary>
		public DiagnosticCode ObjectClass
		{
			get
			{
				return new DiagnosticCode(Identification.GetItem(4).AsUnsigned());
			}
		}

		/// <summary>
		/// Uses Find, so only one matching entry feeds the name even if several exist.
		/// </summary>
		public Category2 LongName
		{
			get
			{
				return new Category2(Package.Entries.Find(ResourceStrings.GetString(151980)));
			}
		}

		/// <summary>
		/// Messages are appended in the fixed order of the checks below, so callers see
		/// missing-name errors first. For most entries ValidateEntries and ListUnused receive the
		/// same name list; for the two group entries and the related-feature entry, ListUnused is
		/// given one extra name beyond those ValidateEntries checks.
		/// </summary>
		public IEnumerable<string> ValidationErrors
		{
			get
			{
				List<string> errors = new List<string>();
				errors.AddRange(Package.MissingNames(new string[]
				{
					ResourceStrings.GetString(98570)
				}));
				errors.AddRange(Package.ExcludeNames(new string[]
				{
					ResourceStrings.GetString(98570),
					ResourceStrings.GetString(151980),
					ResourceStrings.GetString(151962),
					ResourceStrings.GetString(151971),
					ResourceStrings.GetString(151989),
					ResourceStrings.GetString(151998)
				}));
				errors.AddRange(Package.ValidateEntries(ResourceStrings.GetString(98570), new string[]
				{
					ResourceStrings.GetString(149948),
					ResourceStrings.GetString(149957),
					ResourceStrings.GetString(152007),
					ResourceStrings.GetString(152016),
					ResourceStrings.GetString(152025),
					ResourceStrings.GetString(152034),
					ResourceStrings.GetString(152043)
				}));
				errors.AddRange(Package.ListUnused(ResourceStrings.GetString(98570), new string[]
				{
					ResourceStrings.GetString(149948),
					ResourceStrings.GetString(149957),
					ResourceStrings.GetString(152007),
					ResourceStrings.GetString(152016),
					ResourceStrings.GetString(152025),
					ResourceStrings.GetString(152034),
					ResourceStrings.GetString(152043)
				}));
				// FindUnset is given only three of the seven names validated above for the same
				// entry.
				errors.AddRange(Package.FindUnset(ResourceStrings.GetString(98570), new string[]
				{
					ResourceStrings.GetString(149948),
					ResourceStrings.GetString(152016),
					ResourceStrings.GetString(152043)
				}));
				errors.AddRange(Package.ValidateEntries(ResourceStrings.GetString(151980), new string[]
				{
					ResourceStrings.GetString(152052),
					ResourceStrings.GetString(152061),
					ResourceStrings.GetString(152070)
				}));
				errors.AddRange(Package.ListUnused(ResourceStrings.GetString(151980), new string[]
				{
					ResourceStrings.GetString(152052),
					ResourceStrings.GetString(152061),
					ResourceStrings.GetString(152070)
				}));
				errors.AddRange(Package.ValidateEntries(ResourceStrings.GetString(151962), new string[]
				{
					ResourceStrings.GetString(152079)
				}));
				errors.AddRange(Package.ListUnused(ResourceStrings.GetString(151962), new string[]
				{
					ResourceStrings.GetString(152079),
					ResourceStrings.GetString(152088)
				}));
				errors.AddRange(Package.ValidateEntries(ResourceStrings.GetString(151971), new string[]
				{
					ResourceStrings.GetString(152079)
				}));
				errors.AddRange(Package.ListUnused(ResourceStrings.GetString(151971), new string[]
				{
					ResourceStrings.GetString(152079),
					ResourceStrings.GetString(152088)
				}));
				errors.AddRange(Package.ValidateEntries(ResourceStrings.GetString(151989), new string[]
				{
					ResourceStrings.GetString(152097),
					ResourceStrings.GetString(152106)
				}));
				errors.AddRange(Package.ListUnused(ResourceStrings.GetString(151989), new string[]
				{
					ResourceStrings.GetString(152097),
					ResourceStrings.GetString(152106),
					ResourceStrings.GetString(150011)
				}));
				errors.AddRange(Package.FindUnset(ResourceStrings.GetString(151989), new string[]
				{
					ResourceStrings.GetString(152106)
				}));
				errors.AddRange(Package.ValidateEntries(ResourceStrings.GetString(151998), new string[]
				{
					ResourceStrings.GetString(152115),
					ResourceStrings.GetString(152124),
					ResourceStrings.GetString(152133),
					ResourceStrings.GetString(152142)
				}));
				errors.AddRange(Package.ListUnused(ResourceStrings.GetString(151998), new string[]
				{
					ResourceStrings.GetString(152115),
					ResourceStrings.GetString(152124),
					ResourceStrings.GetString(152133),
					ResourceStrings.GetString(152142)
				}));
				return errors;
			}
		}

		/// <summary>
		/// Walks every section of every matching entry in order. Section layout: item 0 is the
		/// category id bytes, item 1 the priority, item 2 the label. A section whose category
		/// resolves to no repository keys produces no group.
		/// </summary>
		public IEnumerable<ElementGroup> CollectFeatures()
		{
			List<ElementGroup> list = new List<ElementGroup>();
			using (List<ValueRecord>.Enumerator enumerator = Package.Entries.FindAll(ResourceStrings.GetString(151989)).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					foreach (TaggedValueList current in enumerator.Current.Sections)
					{
						TaggedValueList section = current;
						Category2 category = new Category2(section[0].AsBytes());
						// Materialized once so Any and Select work over the same keys without
						// querying Repository twice.
						List<ColumnKey> keys = Repository.GetNodesByCategory(category).ToList<ColumnKey>();
						if (keys.Any<ColumnKey>())
						{
							// Select is deferred: Feature objects are created from the stored key
							// list when this sequence is enumerated, and again on each later
							// enumeration.
							IEnumerable<Feature> features = keys.Select(new Func<ColumnKey, Feature>(CreateFeature));
							list.Add(new ElementGroup((Priority2)(int)section[1].AsUnsigned(), section[2].AsString(), features));
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Unlike CollectFeatures, yields an id for every section even when Repository has no keys
		/// for it. As an iterator it reads Package only when enumerated.
		/// </summary>
		public IEnumerable<Category2> EnumerateFeatureIds()
		{
			foreach (ValueRecord record in Package.Entries.FindAll(ResourceStrings.GetString(151989)))
			{
				foreach (TaggedValueList section in record.Sections)
				{
					yield return new Category2(section[0].AsBytes());
				}
			}
		}

		public List<Feature> GetPrimaryFeatures()
		{
			return GetFeaturesByPriority(Priority2.High);
		}

		public List<Feature> GetSecondaryFeatures()
		{
			return GetFeaturesByPriority(Priority2.Normal);
		}

		/// <summary>
		/// Rebuilds all groups through CollectFeatures on each call and keeps features from groups
		/// whose priority equals the argument; groups with any other priority are ignored.
		/// </summary>
		private List<Feature> GetFeaturesByPriority(Priority2 priority)
		{
			List<Feature> list = new List<Feature>();
			using (IEnumerator<ElementGroup> enumerator = CollectFeatures().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ElementGroup current = enumerator.Current;
					if (current.Priority == priority)
					{
						list.AddRange(current.Features);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Reads only the first matching spatial entry and stops at the first report with Warning
		/// status, dropping everything after it. Statuses A, B, Warning, C give [A, B].
		/// </summary>
		public List<RecordReport> GetChildRecords()
		{
			if (Primitive != SampleStatus.High)
			{
				throw new Exception(ResourceStrings.GetString(152151) + ToString());
			}
			List<RecordReport> list = new List<RecordReport>();
			ValueRecord valueRecord = Package.Entries.Find(ResourceStrings.GetString(151998));
			if (valueRecord == null)
			{
				return list;
			}
			using (List<TaggedValueList>.Enumerator enumerator = valueRecord.Sections.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TaggedValueList current = enumerator.Current;
					RecordReport report = CreateRecordReport(current);
					if (report.Status == ResultStatus2.Warning)
					{
						break;
					}
					list.Add(report);
				}
			}
			return list;
		}

		/// <summary>
		/// Same entry as GetChildRecords, but keeps every Warning report in order with no early
		/// exit. Statuses A, Warning, B, Warning give the two Warning reports.
		/// </summary>
		public List<RecordReport> GetGroupRecords()
		{
			if (Primitive != SampleStatus.High)
			{
				throw new Exception(ResourceStrings.GetString(152151) + ToString());
			}
			List<RecordReport> list = new List<RecordReport>();
			ValueRecord valueRecord = Package.Entries.Find(ResourceStrings.GetString(151998));
			if (valueRecord == null)
			{
				return list;
			}
			using (List<TaggedValueList>.Enumerator enumerator = valueRecord.Sections.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TaggedValueList current = enumerator.Current;
					RecordReport report = CreateRecordReport(current);
					if (report.Status == ResultStatus2.Warning)
					{
						list.Add(report);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Uses FindAll, so reports from every matching entry are returned in sequence; unlike the
		/// two methods above there is no Primitive check.
		/// </summary>
		public List<RecordReport> GetAllRecords()
		{
			List<RecordReport> list = new List<RecordReport>();
			List<ValueRecord> records = Package.Entries.FindAll(ResourceStrings.GetString(151998));
			if (records == null)
			{
				return list;
			}
			foreach (ValueRecord current in records)
			{
				using (List<TaggedValueList>.Enumerator enumerator2 = current.Sections.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						TaggedValueList section = enumerator2.Current;
						list.Add(CreateRecordReport(section));
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Section layout: item 0 is the key bytes of the referenced shape, items 1 to 3 are mode,
		/// status and flag, each cast through int to its enum.
		/// </summary>
		private RecordReport CreateRecordReport(TaggedValueList section)
		{
			return new RecordReport((ChannelMode)(int)section[1].AsUnsigned(), (ResultStatus2)(int)section[2].AsUnsigned(), (SampleFlag)(int)section[3].AsUnsigned(), new ShapeRecord(Repository, new ColumnKey(section[0].AsBytes())));
		}

		/// <summary>
		/// Requires Low and exactly one report across all spatial entries; zero or two reports both
		/// throw.
		/// </summary>
		public GeoPoint3 GetSingleRecordValue()
		{
			if (Primitive != SampleStatus.Low)
			{
				throw new Exception(ResourceStrings.GetString(152228) + ToString());
			}
			List<RecordReport> list = GetAllRecords();
			if (list.Count != 1)
			{
				throw new Exception(ResourceStrings.GetString(152307) + ToString());
			}
			return list[0].Content.ToPoint();
		}

		/// <summary>
		/// Same preconditions as GetSingleRecordValue, but returns the arc points of the single
		/// report.
		/// </summary>
		public List<SoundingPoint2> GetSingleRecordValues()
		{
			if (Primitive != SampleStatus.Low)
			{
				throw new Exception(ResourceStrings.GetString(152228) + ToString());
			}
			List<RecordReport> list = GetAllRecords();
			if (list.Count != 1)
			{
				throw new Exception(ResourceStrings.GetString(152307) + ToString());
			}
			return list[0].Content.GetArcPoints();
		}

		/// <summary>
		/// Requires Medium. Reports of type 110 or 120 add one point; type 130 adds its outline,
		/// reversed first when the mode is Mode2; reports of any other type add nothing.
		/// </summary>
		public PointPath CollectCoordinates()
		{
			if (Primitive != SampleStatus.Medium)
			{
				throw new Exception(ResourceStrings.GetString(152463) + ToString());
			}
			List<RecordReport> list = GetAllRecords();
			PointPath path = new PointPath();
			using (List<RecordReport>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					RecordReport current = enumerator.Current;
					RecordReport report = current;
					if (report.Content.Key.RecordType == 110u || report.Content.Key.RecordType == 120u)
					{
						path.Add(report.Content.ToPoint());
					}
					if (report.Content.Key.RecordType == 130u)
					{
						if (report.Mode == ChannelMode.Mode2)
						{
							List<GeoPoint3> points = report.Content.GetOutlinePoints();
							points.Reverse();
							path.AppendDistinct(points);
						}
						else
						{
							path.AppendDistinct(report.Content.GetOutlinePoints());
						}
					}
				}
			}
			return path;
		}

		/// <summary>
		/// Same per-report logic as the loop in CollectCoordinates, applied to a PointRoute. The
		/// early return stops the reversed outline from being followed by the unreversed one.
		/// </summary>
		private void AppendRecordPoints(RecordReport report, PointRoute route)
		{
			if (report.Content.Key.RecordType == 110u || report.Content.Key.RecordType == 120u)
			{
				route.Add(report.Content.ToPoint());
			}
			if (report.Content.Key.RecordType == 130u)
			{
				if (report.Mode == ChannelMode.Mode2)
				{
					List<GeoPoint3> list = report.Content.GetOutlinePoints();
					list.Reverse();
					route.AppendDistinct(list);
					return;
				}
				route.AppendDistinct(report.Content.GetOutlinePoints());
			}
		}

		/// <summary>
		/// For type 110 or 120 the span starts and ends at the report's own key. Otherwise the span
		/// runs from the first to the last segment, swapped for Mode2; an empty segment list makes
		/// First and Last throw InvalidOperationException.
		/// </summary>
		private Feature.Span2 GetSpan(RecordReport report)
		{
			if (report.Content.Key.RecordType == 110u || report.Content.Key.RecordType == 120u)
			{
				return new Feature.Span2
				{
					Start = report.Content.Key,
					End = report.Content.Key
				};
			}
			List<RecordReport> list = report.Content.GetSegments();
			if (report.Mode == ChannelMode.Mode2)
			{
				return new Feature.Span2
				{
					Start = list.Last<RecordReport>().Content.Key,
					End = list.First<RecordReport>().Content.Key
				};
			}
			return new Feature.Span2
			{
				Start = list.First<RecordReport>().Content.Key,
				End = list.Last<RecordReport>().Content.Key
			};
		}

		/// <summary>
		/// Requires High. Non-Warning reports are added to the outer route; Warning reports go into
		/// inner rings. A ring opens on a Warning report when none is open and remembers that
		/// report's span start; it closes once a report's span end equals that start. Example:
		/// Warning spans k1 to k2, k2 to k3, k3 to k1 fill one ring, and the next Warning report
		/// opens a new ring. A ring that never closes keeps receiving every later Warning report.
		/// </summary>
		public PointRoute BuildGeometry()
		{
			if (Primitive != SampleStatus.High)
			{
				throw new Exception(ResourceStrings.GetString(152151) + ToString());
			}
			List<RecordReport> list = GetAllRecords();
			PointRoute route = new PointRoute();
			PointRoute innerRoute = null;
			ColumnKey startKey = null;
			using (List<RecordReport>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					RecordReport current = enumerator.Current;
					if (current.Status != ResultStatus2.Warning)
					{
						AppendRecordPoints(current, route);
					}
					else
					{
						Feature.Span2 span = GetSpan(current);
						if (innerRoute == null)
						{
							innerRoute = new PointRoute();
							route.Rings.Add(innerRoute);
							startKey = span.Start;
						}
						AppendRecordPoints(current, innerRoute);
						// Compared with ==, so closure depends on how ColumnKey defines equality
						// for that operator.
						if (span.End == startKey)
						{
							innerRoute = null;
							startKey = null;
						}
					}
				}
			}
			return route;
		}

		/// <summary>
		/// Shortest form, with no name suffix.
		/// </summary>
		public override string ToString()
		{
			return FormatWithStyle(Feature.Verbosity.None);
		}

		/// <summary>
		/// Three outcomes: a null Key returns a fixed string; an existing feature returns key,
		/// class acronym and primitive, plus a name suffix for Brief or Full; otherwise the key
		/// followed by a fixed suffix.
		/// </summary>
		public string FormatWithStyle(Feature.Verbosity verbosity)
		{
			if (Key == null)
			{
				return ResourceStrings.GetString(152540);
			}
			if (Exists)
			{
				string format = ResourceStrings.GetString(152549);
				object[] formatArgs = new object[]
				{
					Key,
					ObjectClass.Acronym,
					Primitive
				};
				string text = string.Format(format, formatArgs);
				string nameSuffix = "";
				switch (verbosity)
				{
				case Feature.Verbosity.Brief:
					// Brief and Full differ only in using the short or long form of LongName.
					nameSuffix = ResourceStrings.GetString(152580) + LongName.ToShortString() + ResourceStrings.GetString(32851);
					break;
				case Feature.Verbosity.Full:
					nameSuffix = ResourceStrings.GetString(152580) + LongName.ToLongString() + ResourceStrings.GetString(32851);
					break;
				case Feature.Verbosity.None:
					break;
				}
				return text + nameSuffix;
			}
			return Key.ToString() + ResourceStrings.GetString(152597);
		}

		/// <summary>
		/// Uses an empty label map, so every entry is dumped without a label.
		/// </summary>
		public StringBuilder ToText(bool detailed)
		{
			return ToText(detailed, new Dictionary<uint, string>());
		}

		/// <summary>
		/// Detailed output adds header and field lines first and switches both line prefixes. Then
		/// come the entries, then every related-feature group, then every spatial record report, in
		/// that order.
		/// </summary>
		public StringBuilder ToText(bool detailed, IReadOnlyDictionary<uint, string> labels)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (detailed)
			{
				stringBuilder.AppendLine(Package.Header.Describe());
				stringBuilder.AppendLine(Package.Header.DescribeVerbose());
				stringBuilder.AppendLine(Package.Fields.ToReport());
			}
			string value = detailed ? ResourceStrings.GetString(152635) : ResourceStrings.GetString(152622);
			string value2 = detailed ? ResourceStrings.GetString(152717) : ResourceStrings.GetString(152704);
			stringBuilder.AppendLine(value + StatusCodes2.GetLabel(Key.RecordType) + ResourceStrings.GetString(21530) + Key.Id.ToString(ResourceStrings.GetString(152790)) + ResourceStrings.GetString(152797) + GetPrimitiveText() + ResourceStrings.GetString(152838) + (int)Group + ResourceStrings.GetString(152853) + RecordVersion + ResourceStrings.GetString(21530) + UpdateInstruction);
			DiagnosticCode objectClass = ObjectClass;
			stringBuilder.AppendLine(ResourceStrings.GetString(152872) + objectClass.Code + ResourceStrings.GetString(21530) + objectClass.Acronym + ResourceStrings.GetString(21530) + objectClass.Name);
			// Looks up the agency code by an item of the name entry; both Find and GetItem results
			// are used directly.
			Agency agency = Agency.FromCode(Package.Entries.Find(ResourceStrings.GetString(151980)).GetItem(ResourceStrings.GetString(152052)).AsUnsigned());
			stringBuilder.AppendLine(value2 + FormatFeatureId(this) + ResourceStrings.GetString(21530) + agency.AgencyCode + ResourceStrings.GetString(21530) + agency.AgencyName + ResourceStrings.GetString(21530) + GetAgencyName(agency));
			foreach (DicomTag current in GetEntries())
			{
				StringBuilder entryText;
				// A label is passed only for entries that are not secondary codes and whose code
				// exists in the map; all others get null.
				if (current.IsSecondaryCode || !labels.ContainsKey(current.Code))
				{
					entryText = current.ToDumpText(detailed, null);
				}
				else
				{
					entryText = current.ToDumpText(detailed, labels[current.Code]);
				}
				stringBuilder.Append(entryText);
			}
			using (IEnumerator<ElementGroup> enumerator2 = CollectFeatures().GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					ElementGroup elementGroup = enumerator2.Current;
					stringBuilder.Append(elementGroup.BuildReport(detailed));
				}
			}
			using (List<RecordReport>.Enumerator enumerator3 = GetAllRecords().GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					RecordReport record = enumerator3.Current;
					stringBuilder.Append(record.BuildReport(detailed));
				}
			}
			return stringBuilder;
		}

		/// <summary>
		/// Low is split further on an item of the required entry equal to 129. Any Primitive value
		/// other than the four handled cases throws.
		/// </summary>
		private string GetPrimitiveText()
		{
			switch (Primitive)
			{
			case SampleStatus.Low:
				if (Package.Entries.Find(ResourceStrings.GetString(98570)).GetItem(ResourceStrings.GetString(152025)).AsUnsigned() == 129u)
				{
					return ResourceStrings.GetString(152891);
				}
				return ResourceStrings.GetString(22818);
			case SampleStatus.Medium:
				return ResourceStrings.GetString(152908);
			case SampleStatus.High:
				return ResourceStrings.GetString(152917);
			case SampleStatus.Unknown:
				return ResourceStrings.GetString(152926);
			}
			throw new Exception(ResourceStrings.GetString(152935));
		}

		/// <summary>
		/// Joins agency code, identification number and subdivision with the same separator, each
		/// number formatted by its own resource format string.
		/// </summary>
		public static string FormatFeatureId(Feature feature)
		{
			Category2 longName = feature.LongName;
			return longName.ProducingAgency.Code + ResourceStrings.GetString(21530) + longName.FeatureIdentificationNumber.ToString(ResourceStrings.GetString(152790)) + ResourceStrings.GetString(21530) + longName.FeatureIdentificationSubdivision.ToString(ResourceStrings.GetString(152976));
		}

		/// <summary>
		/// Agency code 1810 gets a fixed resource string; all other codes use the agency's country
		/// name.
		/// </summary>
		private static string GetAgencyName(Agency agency)
		{
			uint code = agency.Code;
			if (code == 1810u)
			{
				return ResourceStrings.GetString(147329);
			}
			return agency.CountryName;
		}

		internal Feature(ChainAnalyzer analyzer, ColumnKey key) : base(analyzer, key)
		{
		}

		/// <summary>
		/// Target of the Select in CollectFeatures; new features share this feature's Repository as
		/// their analyzer.
		/// </summary>
		private Feature CreateFeature(ColumnKey key)
		{
			return new Feature(Repository, key);
		}

		/// <summary>
		/// Selects how much of LongName FormatWithStyle appends; None appends nothing.
		/// </summary>
		public enum Verbosity
		{
			None,
			Brief,
			Full
		}

		/// <summary>
		/// Holds the first and last keys of one record, used by BuildGeometry to detect when an
		/// inner ring returns to its starting key.
		/// </summary>
		private class Span2
		{
			private ColumnKey start;

			private ColumnKey end;

			public ColumnKey Start
			{
				get
				{
					return this.start;
				}
				set
				{
					this.start = value;
				}
			}

			public ColumnKey End
			{
				get
				{
					return this.end;
				}
				set
				{
					this.end = value;
				}
			}
		}
	}
}
