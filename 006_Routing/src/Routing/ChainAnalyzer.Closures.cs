// Gaps of the ChainAnalyzer pieces, written from their callers: the cached delegates and the
// closure classes that the pieces call (their bodies stood in no file), the predicates the record
// count checks use, and the field names a cancellation file must not hold.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Routing
{
	internal partial class ChainAnalyzer
	{
		/// <summary>
		/// Keeps every finding but the record count ones, so that a later count check does not
		/// repeat them.
		/// </summary>
		private static bool HasOtherCheckNumber(ValidationFinding finding)
		{
			return finding.CheckNumber != ResourceStrings.GetString(353533);
		}

		// The six record kinds the header counts, in the order the count check reads them: meta,
		// geo and collection features (by the update type GetUpdateType gives), then isolated
		// nodes, connected nodes and edges (by the update type BuildTypedResult gives).
		private static bool IsUpdateKind1(ReportEntry entry)
		{
			return entry.UpdateRecordType == ChartPeriod.Weekly;
		}

		private static bool IsUpdateKind2(ReportEntry entry)
		{
			return entry.UpdateRecordType == ChartPeriod.Hourly;
		}

		private static bool IsUpdateKind3(ReportEntry entry)
		{
			return entry.UpdateRecordType == ChartPeriod.Daily;
		}

		private static bool IsUpdateKind4(ReportEntry entry)
		{
			return entry.UpdateRecordType == ChartPeriod.Yearly;
		}

		private static bool IsUpdateKind5(ReportEntry entry)
		{
			return entry.UpdateRecordType == ChartPeriod.Quarterly;
		}

		private static bool IsUpdateKind6(ReportEntry entry)
		{
			return entry.UpdateRecordType == ChartPeriod.Monthly;
		}

		/// <summary>
		/// Field names of the records a cancellation file must not carry: the feature and vector
		/// record identifiers.
		/// </summary>
		private static class FieldNames
		{
			public static readonly string[] RecordIdentifiers = new string[]
			{
				ResourceStrings.GetString(98570),
				ResourceStrings.GetString(98579)
			};
		}

		/// <summary>
		/// Matches pending entries by record key, for RemoveAll.
		/// </summary>
		private sealed class KeyMatcher
		{
			public ColumnKey Key;

			public bool MatchesKey(PendingRecord pending)
			{
				return pending.Name == Key;
			}
		}

		/// <summary>
		/// Hands each package of a run to DispatchRecord with the run's guard.
		/// </summary>
		private sealed class ProcessingClosure
		{
			public ChainAnalyzer Owner;

			public Guard Source;

			public ReportEntry FindRecord(Package package)
			{
				return Owner.DispatchRecord(Source, package);
			}
		}

		/// <summary>
		/// The selectors the pieces pass to LINQ, built once.
		/// </summary>
		private sealed class CachedDelegates
		{
			public static readonly CachedDelegates Instance = new CachedDelegates();

			public static Func<GeoPoint3, double> PrimaryValueSelector;

			public static Func<GeoPoint3, double> PrimaryMeasureSelector;

			public static Func<GeoPoint3, double> SecondaryValueSelector;

			public static Func<GeoPoint3, double> SecondaryMeasureSelector;

			public double SelectPrimaryValue(GeoPoint3 point)
			{
				return point.Longitude;
			}

			public double SelectPrimaryMeasure(GeoPoint3 point)
			{
				return point.Latitude;
			}

			public double SelectSecondaryValue(GeoPoint3 point)
			{
				return point.Latitude;
			}

			public double SelectSecondaryMeasure(GeoPoint3 point)
			{
				return point.Longitude;
			}

			public int CountItems(ValueRecord record)
			{
				return record.Sections.Count;
			}

			public int CountEntries(ValueRecord record)
			{
				return record.Sections.Count;
			}

			public IEnumerable<Feature> SelectFeatures(ElementGroup group)
			{
				return group.Features;
			}

			public ShapeRecord SelectContent(RecordReport report)
			{
				return report.Content;
			}

			public ColumnKey SelectKeyOfEntry(ShapeRecord shape)
			{
				return shape.Key;
			}

			/// <summary>
			/// The text UpsertRow gives for an appended row.
			/// </summary>
			public string FormatPrefixed(DicomTag tag)
			{
				return ResourceStrings.GetString(352058) + tag.ToString();
			}

			public string FormatLocalized(DicomTag tag)
			{
				return tag.ToDisplayString(CultureInfo.CurrentUICulture);
			}

			public string ToText(DicomTag tag)
			{
				return tag.ToString();
			}

			public bool IsNotNullOrEmpty(string text)
			{
				return !string.IsNullOrEmpty(text);
			}

			public bool HasValue(ReportEntry entry)
			{
				return entry != null;
			}
		}
	}
}
