/*
 * Turns a package's geometry records into a report entry. ParseElement checks the sequence and
 * that the feature's long name matches the category record, and gathers messages from two
 * child-validation passes. It then calls DispatchGeometryType for two tag and control-tag pairs,
 * which reads an instruction, index and count and routes to ReadSimpleGeometry, ApplyRecordChange
 * or ReadCompositeGeometry. The read methods push the package's records through a FieldRangeEditor
 * bound to the looked-up resource package, then rebuild the entry's coordinates, features or
 * vectors by tag. Problems go to the guard or to Issues, and unexpected statuses or instructions
 * throw.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Routing
{
	internal partial class ChainAnalyzer
	{
		private void ReadSimpleGeometry(Guard guard, ref ReportEntry entry, string tag, Package package, int index, int count)
		{
			List<ValueRecord> records = package.Entries.FindAll(tag);
			// The declared count must equal the item total across all records with this tag. For
			// example, a count of 5 against records holding 2 and 2 items sums to 4, so a report
			// is raised, but processing still goes on.
			if (count != records.Sum(record => CachedDelegates.Instance.CountItems(record)))
				guard.Report(ResourceStrings.GetString(356073), ResourceStrings.GetString(357101) + ToRecordId(package));

			var editor = new FieldRangeEditor(LookupResource(guard, package), tag);
			// isEmpty is taken before InsertFields runs. It picks the out-of-range wording and
			// decides whether Relations is extended below.
			bool isEmpty = !editor.HasParticipatingDataFields;
			FieldRangeEditor.InsertStatus status = editor.InsertFields(index, records, ref entry);
			if (status != FieldRangeEditor.InsertStatus.Success)
			{
				// An out-of-range index is reported and returns without touching the entry's
				// collections. Any other failing status throws.
				if (status == FieldRangeEditor.InsertStatus.IndexOutOfRange)
				{
					string reason = isEmpty ? ResourceStrings.GetString(357873) : ResourceStrings.GetString(357541);
					guard.Report(ResourceStrings.GetString(355652),
						string.Format(ResourceStrings.GetString(358105), reason, ToRecordId(package)));
					return;
				}

				throw new Exception(string.Format(ResourceStrings.GetString(153926), ResourceStrings.GetString(358349), status));
			}

			// Only reached after a successful insert; the entry view that matches the tag is
			// rebuilt from the package.
			if (tag == ResourceStrings.GetString(155442) || tag == ResourceStrings.GetString(155451))
				entry.Coordinates = ReadCoordinates(package).ToList();

			if (tag == ResourceStrings.GetString(151989))
				entry.Features = ReadElementGroups(package).SelectMany(CachedDelegates.Instance.SelectFeatures).ToList();

			if (tag == ResourceStrings.GetString(151998))
			{
				entry.Vectors = ReadAlternateIssues(package).Select(CachedDelegates.Instance.SelectContent).ToList();
				// Vector keys are added to this record's relations only when the editor had
				// participating data fields before the insert.
				if (!isEmpty)
					Relations[ToRecordId(package)].AddRange(entry.Vectors.Select(CachedDelegates.Instance.SelectKeyOfEntry));
			}

			if (tag == ResourceStrings.GetString(155364))
				entry.Vectors = ReadIssues(package).Select(CachedDelegates.Instance.SelectContent).ToList();
		}

		private bool IsDeleteCharacter(string value)
		{
			// True only for the one-character string U+007F; null or longer strings give false.
			return value == '\u007F'.ToString();
		}

		private List<string> ValidateChildren(Guard guard, Package package, string tag)
		{
			// With no source record the result is an empty list and the resource is left
			// unchanged.
			ValueRecord source = package.Entries.Find(tag);
			if (source == null)
				return new List<string>();

			Package resource = LookupResource(guard, package);
			ValueRecord target = resource.Entries.Find(tag);
			// With no matching record in the resource, the package's record is adopted whole and
			// every row name value is reported in prefixed form.
			if (target == null)
			{
				resource.Entries.Add(source);
				return ReadRowNameValues(source).Select(CachedDelegates.Instance.FormatPrefixed).ToList();
			}

			var results = new List<string>();
			ColumnKey recordId = ToRecordId(package);
			bool removed = false;
			foreach (TaggedValueList section in source.Sections)
			{
				bool sectionRemoved;
				// Each section is resolved against the resource record, giving exactly one result
				// string per section.
				results.Add(ResolveVectorKey(guard, target, section, recordId, out sectionRemoved));
				if (sectionRemoved)
					removed = true;
			}

			// Requiring removed keeps a target that already had no sections from being dropped by
			// a call that removed nothing.
			if (removed && target.Sections.Count == 0)
				resource.Entries.Remove(target);

			return results;
		}

		private void ParseElement(Guard guard, Package package, ref ReportEntry entry, ColumnKey key)
		{
			CheckSequence(guard, package, key, true, true);
			var feature = new Feature(this, ToRecordId(LookupResource(guard, package)));
			var category = new Category2(package.Entries.Find(ResourceStrings.GetString(151980)));
			// On a mismatch a finding is recorded and parsing stops, leaving entry.InnerMessages
			// as it was on entry.
			if (feature.LongName != category)
			{
				Issues.Add(new ValidationFinding(ResourceStrings.GetString(358396),
					string.Concat(ResourceStrings.GetString(358415), feature.LongName, ResourceStrings.GetString(358440), category)));
				return;
			}

			entry.InnerMessages = new List<string>();
			string longName = category.GetLongName();
			entry.InnerMessages.Add(ResourceStrings.GetString(352710) + longName);
			// The messages begin with the long-name line, followed by the non-empty results of the
			// two validation passes.
			entry.InnerMessages.AddRange(GatherValidationErrors(guard, package).Where(CachedDelegates.Instance.IsNotNullOrEmpty));

			DispatchGeometryType(guard, ref entry, package, ResourceStrings.GetString(151989), ResourceStrings.GetString(358471),
				ResourceStrings.GetString(358480), ResourceStrings.GetString(358489), ResourceStrings.GetString(358498));
			DispatchGeometryType(guard, ref entry, package, ResourceStrings.GetString(151998), ResourceStrings.GetString(358507),
				ResourceStrings.GetString(358516), ResourceStrings.GetString(358525), ResourceStrings.GetString(358534));

			// The list still holds the line added above unless a dispatched reader replaced it
			// through the ref entry. In that case, a fallback message is chosen by whether the
			// feature has any records.
			if (entry.InnerMessages == null || !entry.InnerMessages.Any())
			{
				entry.InnerMessages = new List<string>();
				if (feature.GetAllRecords().Count < 1)
					entry.InnerMessages.Add(ResourceStrings.GetString(358543));
				else
					entry.InnerMessages.Add(ResourceStrings.GetString(358664));
			}
		}

		private List<string> GatherValidationErrors(Guard guard, Package package)
		{
			return ValidateChildren(guard, package, ResourceStrings.GetString(151962))
				.Concat(ValidateChildren(guard, package, ResourceStrings.GetString(151971)))
				.ToList();
		}

		private void DispatchGeometryType(Guard guard, ref ReportEntry entry, Package package, string tag, string controlTag,
			string instructionName, string indexName, string countName)
		{
			// Duplicate control records are reported, but only the one Find returns is used.
			if (package.Entries.CountNamed(controlTag) > 1)
				guard.Report(ResourceStrings.GetString(358729), ToRecordId(package), ResourceStrings.GetString(358748));

			ValueRecord control = package.Entries.Find(controlTag);
			if (control == null)
				return;

			uint instruction = control.GetItem(instructionName).AsUnsigned();
			// The checked casts throw OverflowException for values above int.MaxValue instead of
			// wrapping to a negative index or count.
			int index = checked((int)control.GetItem(indexName).AsUnsigned());
			int count = checked((int)control.GetItem(countName).AsUnsigned());

			if (instruction == 1u)
			{
				ReadSimpleGeometry(guard, ref entry, tag, package, index, count);
				return;
			}

			if (instruction == 2u)
			{
				ApplyRecordChange(guard, ref entry, tag, package, index, count);
				return;
			}

			if (instruction == 3u)
			{
				ReadCompositeGeometry(guard, ref entry, tag, package, index, count);
				return;
			}

			// Any instruction other than 1, 2 or 3, including 0, throws.
			throw new Exception(string.Concat(ResourceStrings.GetString(358920), instructionName, ResourceStrings.GetString(358995), instruction));
		}

		private void ReadCompositeGeometry(Guard guard, ref ReportEntry entry, string tag, Package package, int index, int count)
		{
			List<ValueRecord> records = package.Entries.FindAll(tag);
			// This is the same consistency check as the simple path, but it sums entries rather
			// than items.
			if (count != records.Sum(record => CachedDelegates.Instance.CountEntries(record)))
				guard.Report(ResourceStrings.GetString(356073), ResourceStrings.GetString(358998) + ToRecordId(package));

			var editor = new FieldRangeEditor(LookupResource(guard, package), tag);
			bool isEmpty = !editor.HasParticipatingDataFields;
			FieldRangeEditor.LookupStatus status = editor.ReplaceElements(index, records, ref entry);
			// IndexOutOfRange and Empty report and stop. Single and Multiple record a finding and
			// still rebuild the entry, while None continues silently.
			switch (status)
			{
				case FieldRangeEditor.LookupStatus.IndexOutOfRange:
					guard.Report(ResourceStrings.GetString(355652), ResourceStrings.GetString(359440) + ToRecordId(package));
					return;
				case FieldRangeEditor.LookupStatus.Empty:
					guard.Report(ResourceStrings.GetString(356073), ResourceStrings.GetString(359884) + ToRecordId(package));
					return;
				case FieldRangeEditor.LookupStatus.Single:
					Issues.Add(new ValidationFinding(ResourceStrings.GetString(360290), ResourceStrings.GetString(360309) + ToRecordId(package)));
					break;
				case FieldRangeEditor.LookupStatus.Multiple:
					Issues.Add(new ValidationFinding(ResourceStrings.GetString(360290), ResourceStrings.GetString(360541) + ToRecordId(package)));
					break;
				case FieldRangeEditor.LookupStatus.None:
					break;
				default:
					throw new Exception(string.Format(ResourceStrings.GetString(153926), ResourceStrings.GetString(360967), status));
			}

			if (tag == ResourceStrings.GetString(155442) || tag == ResourceStrings.GetString(155451))
				entry.Coordinates = ReadCoordinates(package).ToList();

			if (tag == ResourceStrings.GetString(151989))
				entry.Features = ReadElementGroups(package).SelectMany(CachedDelegates.Instance.SelectFeatures).ToList();

			// Unlike the simple path, the resulting vector keys are not added to Relations here.
			if (tag == ResourceStrings.GetString(151998))
				entry.Vectors = ReadAlternateIssues(package).Select(CachedDelegates.Instance.SelectContent).ToList();

			if (tag == ResourceStrings.GetString(155364))
				entry.Vectors = ReadIssues(package).Select(CachedDelegates.Instance.SelectContent).ToList();
		}
	}
}
