/*
 * Treats every entry of a Package that has one tag as a single flat, 1-based run of sections, and
 * removes, inserts or replaces sections by position across those entries. The constructor copies
 * the matching entries into a list that has to stay in step with the package's Entries, and
 * removal and insertion update both together. Each public method checks the position against the
 * current total section count before a private worker walks the entries, subtracting each entry's
 * count until the position falls inside one. Callers get a status value, and a line is added to
 * the report only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
	internal class FieldRangeEditor
	{
		public enum LookupStatus
		{
			None,
			Single,
			Multiple,
			IndexOutOfRange,
			Empty
		}

		public enum RemoveStatus
		{
			Success,
			IndexOutOfRange,
			CountOutOfRange
		}

		public enum InsertStatus
		{
			Success,
			IndexOutOfRange
		}

		private readonly Package dataRecord;

		/// <summary>
		/// Matching entries in the order FindAll returned them; flat positions run through them in
		/// this order.
		/// </summary>
		private readonly List<ValueRecord> participatingDataFields;

		private readonly string collectionFieldTag;

		private readonly string elementsDescription;

		private Package DataRecord
		{
			get
			{
				return dataRecord;
			}
		}

		private List<ValueRecord> ParticipatingDataFields
		{
			get
			{
				return participatingDataFields;
			}
		}

		private string CollectionFieldTag
		{
			get
			{
				return collectionFieldTag;
			}
		}

		private string ElementsDescription
		{
			get
			{
				return elementsDescription;
			}
		}

		public FieldRangeEditor(Package record, string tag)
		{
			dataRecord = record;
			participatingDataFields = record.Entries.FindAll(tag).ToList();
			collectionFieldTag = tag;
			// A tag outside the five accepted by GetElementsDescription makes construction throw.
			elementsDescription = GetElementsDescription(tag);
		}

		public bool HasParticipatingDataFields
		{
			get
			{
				return ParticipatingDataFields.Any();
			}
		}

		private int TotalElementCount()
		{
			return ParticipatingDataFields.Sum((ValueRecord field) => field.Sections.Count);
		}

		/// <summary>
		/// Maps the five accepted tags onto three descriptions for report messages; any other tag
		/// raises an Exception.
		/// </summary>
		private static string GetElementsDescription(string tag)
		{
			if (tag == ResourceStrings.GetString(155442) || tag == ResourceStrings.GetString(155451))
			{
				return ResourceStrings.GetString(362689);
			}
			if (tag == ResourceStrings.GetString(151989))
			{
				return ResourceStrings.GetString(362706);
			}
			if (tag == ResourceStrings.GetString(151998) || tag == ResourceStrings.GetString(155364))
			{
				return ResourceStrings.GetString(362737);
			}
			throw new Exception(ResourceStrings.GetString(362766) + tag + ResourceStrings.GetString(65037));
		}

		/// <summary>
		/// Example: entries with 2 and 3 sections (total 5); position 4 gives index 3, and count 2
		/// ends at 5, so it is accepted, while count 3 returns CountOutOfRange.
		/// </summary>
		public RemoveStatus RemoveElements(int position, int count, ref ReportEntry report)
		{
			int index = position - 1;
			int total = TotalElementCount();
			if (index < 0 || index >= total)
			{
				return RemoveStatus.IndexOutOfRange;
			}
			if (count < 1 || index + count > total)
			{
				return RemoveStatus.CountOutOfRange;
			}
			RemoveElementsAt(index, count);
			report.InnerMessages.Add(string.Format(ResourceStrings.GetString(362833), count, ElementsDescription, position));
			return RemoveStatus.Success;
		}

		private void RemoveElementsAt(int index, int count)
		{
			int i = 0;
			if (i >= ParticipatingDataFields.Count || count <= 0)
			{
				return;
			}
			while (true)
			{
				ValueRecord field = ParticipatingDataFields[i];
				int fieldCount = field.Sections.Count;
				// While index lies beyond this entry, removeCount is not positive and index drops
				// by the entry's count. With counts 2 and 3, index 1 and count 3: one section goes
				// from the first entry, then two from the second.
				int removeCount = Math.Min(count, fieldCount - index);
				if (removeCount > 0)
				{
					field.Sections.RemoveRange(index, removeCount);
					// An entry left without sections is dropped from both the package and the
					// list; i-- cancels the i++ so the entry that moved into slot i is still
					// visited.
					if (!field.Sections.Any())
					{
						DataRecord.Entries.Remove(field);
						ParticipatingDataFields.RemoveAt(i);
						i--;
					}
					// After the first removal, the rest starts at the front of each following
					// entry.
					index = 0;
					count -= removeCount;
				}
				else
				{
					index -= fieldCount;
				}
				i++;
				if (i < ParticipatingDataFields.Count && count > 0)
				{
					continue;
				}
				break;
			}
		}

		public InsertStatus InsertFields(int position, IEnumerable<ValueRecord> fields, ref ReportEntry report)
		{
			int index = position - 1;
			// Read before inserting, because inserting changes it; with no earlier entries, the
			// message leaves out the position text.
			bool hadFields = HasParticipatingDataFields;
			// Index may equal the total, which appends after the last section.
			if (index < 0 || index > TotalElementCount())
			{
				return InsertStatus.IndexOutOfRange;
			}
			List<ValueRecord> list = fields.ToList();
			int insertedCount = list.Sum((ValueRecord field) => field.Sections.Count);
			InsertFieldsAt(index, list);
			string positionText = (hadFields ? string.Format(ResourceStrings.GetString(362898), position) : "");
			report.InnerMessages.Add(string.Format(ResourceStrings.GetString(362935), insertedCount, ElementsDescription, positionText));
			return InsertStatus.Success;
		}

		private void InsertFieldsAt(int index, List<ValueRecord> fields)
		{
			// With no matching entries, the given records are added whole as new entries.
			// Otherwise only their sections are spliced into one existing entry.
			if (!HasParticipatingDataFields)
			{
				DataRecord.Entries.AddRange(fields);
				ParticipatingDataFields.AddRange(fields);
				return;
			}
			foreach (ValueRecord participatingDataField in ParticipatingDataFields)
			{
				int count = participatingDataField.Sections.Count;
				// Using <= puts a boundary position at the end of the earlier entry: with counts 2
				// and 3, index 2 appends to the first entry.
				if (index <= count)
				{
					participatingDataField.Sections.InsertRange(index, fields.SelectMany((ValueRecord field) => field.Sections));
					break;
				}
				index -= count;
			}
		}

		public LookupStatus ReplaceElements(int position, IEnumerable<ValueRecord> fields, ref ReportEntry report)
		{
			int index = position - 1;
			Queue<TaggedValueList> queue = new Queue<TaggedValueList>(fields.SelectMany((ValueRecord field) => field.Sections));
			int count = queue.Count;
			int total = TotalElementCount();
			if (index < 0 || index >= total)
			{
				return LookupStatus.IndexOutOfRange;
			}
			if (count == 0 || index + count > total)
			{
				return LookupStatus.Empty;
			}
			LookupStatus status = LookupStatus.None;
			// Checked before ReplaceElementsAt overwrites the sections being compared; the
			// equality only holds when the new sections match the entire existing run.
			if (CollectionFieldTag == ResourceStrings.GetString(151998) && ElementsEqual(queue, ParticipatingDataFields.SelectMany((ValueRecord field) => field.Sections).ToList()))
			{
				status = ((ParticipatingDataFields.Count == 1 && fields.Count() == 1) ? LookupStatus.Single : LookupStatus.Multiple);
			}
			ReplaceElementsAt(index, queue);
			report.InnerMessages.Add(string.Format(ResourceStrings.GetString(362964), count, ElementsDescription, position));
			return status;
		}

		private void ReplaceElementsAt(int index, Queue<TaggedValueList> values)
		{
			foreach (ValueRecord participatingDataField in ParticipatingDataFields)
			{
				int count = participatingDataField.Sections.Count;
				// The queue carries the values left over into the next entry, and index resets to
				// 0 after the first entry that is written.
				int overlap = Math.Min(values.Count, count - index);
				if (overlap <= 0)
				{
					index -= count;
					continue;
				}
				for (int i = 0; i < overlap; i++)
				{
					participatingDataField.Sections[index + i] = values.Dequeue();
				}
				if (!values.Any())
				{
					break;
				}
				index = 0;
			}
		}

		/// <summary>
		/// Order-sensitive: sections must match pairwise in count and item by item through Equals.
		/// </summary>
		private static bool ElementsEqual(Queue<TaggedValueList> first, List<TaggedValueList> second)
		{
			if (first.Count != second.Count)
			{
				return false;
			}
			List<TaggedValueList> list = first.ToList();
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].Count != second[i].Count)
				{
					return false;
				}
				for (int j = 0; j < list[i].Count; j++)
				{
					if (!list[i][j].Equals(second[i][j]))
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
