/*
 * Decodes and describes records read from a delimited byte format. DataFile holds a RecordList
 * whose first entry serves as a TreeRecord, and each FieldDefinition entry is described against
 * that tree. Record takes its settings from a short header of ASCII digits and marker bytes.
 * ValueRecord moves one shared cursor through a byte buffer, reading one value, one section or
 * repeated sections as the definition's Kind selects, with each field decoded by its DataType. The
 * buffer must end in byte 30, optionally followed by 0, while Warnings and CheckResults gather
 * non-fatal findings along the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using Telerik.Windows.Documents;
namespace Routing
{
	internal class DataFile : RecordBlock
	{
		public RecordList Records;

		public DataFile()
		{
		}

		public override string ToString()
		{
			// RecordList.ToString joins the text of every record, so this output is the header
			// text followed by each record in list order.
			return string.Concat(base.ToString(), this.Records);
		}

		public override string ToDisplayString(bool detailed)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append((ResourceStrings.GetString(97445) + Environment.NewLine));
			if (!detailed)
			{
				stringBuilder.Append(this.Header.Describe());
			}
			else
			{
				stringBuilder.Append(this.Header.DescribeVerbose());
			}
			// Requires Records to be non-empty with a TreeRecord first, because the tree is
			// dereferenced on the next line without a null check.
			TreeRecord tree = this.Records[0] as TreeRecord;
			stringBuilder.Append(tree.Serialize(detailed));
			stringBuilder.Append(ResourceStrings.GetString(97492) + Environment.NewLine);
			stringBuilder.Append((ResourceStrings.GetString(97492) + Environment.NewLine));
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append(ResourceStrings.GetString(97497) + Environment.NewLine);
			// Only FieldDefinition entries add output, each described with the tree taken from the
			// first record; other record types are skipped.
			foreach (Record record in this.Records)
			{
				FieldDefinition definition = record as FieldDefinition;
				if (definition == null)
				{
					continue;
				}
				stringBuilder.Append(definition.BuildDetails(tree));
			}
			return stringBuilder.ToString();
		}
	}
	internal abstract class Record : NamedItem
	{
		public readonly Quadrant Kind;

		public readonly DayCode Flavor;

		public readonly char OpenMarker;

		public readonly char CloseMarker;

		/// <summary>
		/// Defaults to two '0' characters, but the constructor always overwrites both from header
		/// bytes 2 and 3.
		/// </summary>
		public readonly char[] ZeroFill = new char[] { '\u0030', '\u0030' };

		/// <summary>
		/// Keeps three spaces unless the header is longer than six bytes, in which case bytes 6 to
		/// 8 replace them.
		/// </summary>
		public readonly char[] SpaceFill = new char[] { ' ', ' ', ' ' };

		/// <summary>
		/// Needs at least six header bytes, and nine if there are more than six; bytes 0 and 1 must
		/// be ASCII digits, so byte 0x32 ('2') parses to enum value 2.
		/// </summary>
		protected Record(string name, byte[] data) : base(name)
		{
			this.Kind = (Quadrant)int.Parse(((char)data[0]).ToString(), CultureInfo.InvariantCulture);
			this.Flavor = (DayCode)int.Parse(((char)data[1]).ToString(), CultureInfo.InvariantCulture);
			// Throws for Option5 only when both byte 2 and byte 3 differ from '0' (48).
			if (this.Flavor == DayCode.Option5 && data[2] != 48 && data[3] != 48)
			{
				throw new NotImplementedException(ResourceStrings.GetString(97559));
			}
			this.ZeroFill[0] = (char)data[2];
			this.ZeroFill[1] = (char)data[3];
			this.OpenMarker = (char)data[4];
			this.CloseMarker = (char)data[5];
			if (data.Length > 6)
			{
				this.SpaceFill[0] = (char)data[6];
				this.SpaceFill[1] = (char)data[7];
				this.SpaceFill[2] = (char)data[8];
			}
		}

		public override string ToString()
		{
			return string.Concat(new string[] { base.ToString(), ResourceStrings.GetString(97530), this.Kind.ToString(), ResourceStrings.GetString(9898), this.Flavor.ToString(), ResourceStrings.GetString(9898), this.OpenMarker.ToString(), ResourceStrings.GetString(9898), this.CloseMarker.ToString(), ResourceStrings.GetString(9898), new string(this.SpaceFill), Environment.NewLine });
		}

		public virtual string Serialize(bool detailed)
		{
			return "";
		}
	}
	internal class RecordList : List<Record>
	{
		private uint bytesRead;

		public uint BytesRead
		{
			get
			{
				return this.bytesRead;
			}
			internal set
			{
				this.bytesRead = value;
			}
		}

		public RecordList()
		{
		}

		public Record FindByName(string name)
		{
			// Returns the first record whose Name matches by ordinal equality, or null when none
			// matches.
			return this.FirstOrDefault<Record>(record => record.Name == name);
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (Record record in this)
			{
				stringBuilder.Append(record);
			}
			return stringBuilder.ToString();
		}
	}
	internal class ValueRecord : NamedItem
	{
		/// <summary>
		/// Byte 31 ends variable-length fields, and byte 30 ends the whole record.
		/// </summary>
		private const byte UnitSeparator = 31;

		private const byte RecordSeparator = 30;

		/// <summary>
		/// Used only for variable-length single-byte strings; strings with a percent sign are
		/// decoded as UTF-16 instead.
		/// </summary>
		private static readonly Encoding textEncoding = Encoding.GetEncoding(ResourceStrings.GetString(98538));

		public object Value;

		public List<string> Warnings;

		/// <summary>
		/// Cursor shared by every Read method, each of which advances it past the bytes it
		/// consumes; it is never reset, so an instance parses a single buffer.
		/// </summary>
		private int position;

		private List<CheckResult> checkResults;
    
		public readonly List<TaggedValueList> Sections = new List<TaggedValueList>();

		public ValueRecord(string name, FieldDefinition definition, byte[] data) : base(name)
		{
			switch (definition.Kind)
			{
				case Quadrant.First:
				{
					this.ReadSingleValue(definition, ref data);
					break;
				}
				case Quadrant.Fourth:
				{
					throw new NotImplementedException(ResourceStrings.GetString(98462));
				}
				case Quadrant.Third:
				{
					// Reads sections until the cursor reaches the last byte or sits exactly on a
					// closing 30,0 pair, so with length 10, position 8, data[8]=30 and data[9]=0
					// the loop stops.
					for (int i = 0; this.position < (int)data.Length - 1 && (this.position != (int)data.Length - 2 || data[this.position] != 30 || data[this.position + 1] != 0); i++)
					{
						this.ReadSection(definition, ref data);
					}
					break;
				}
				case Quadrant.Second:
				{
					this.ReadSection(definition, ref data);
					break;
				}
				default:
				{
					break;
				}
			}
			// After parsing, the buffer must end in 30 or in 30 followed by 0, or the constructor
			// throws.
			if (data[(int)data.Length - 1] != 30)
			{
				if (data[(int)data.Length - 2] != 30 || data[(int)data.Length - 1] != 0)
				{
					throw new Exception(ResourceStrings.GetString(98487));
				}
			}
		}

		/// <summary>
		/// Builds an empty record with no parsing, leaving Value null and Sections empty.
		/// </summary>
		protected internal ValueRecord(string name) : base(name)
		{
		}

		/// <summary>
		/// The list is created on first access, so it stays null until a check result is recorded
		/// or read.
		/// </summary>
		public IList<CheckResult> CheckResults
		{
			get
			{
				if (this.checkResults == null)
				{
					this.checkResults = new List<CheckResult>();
				}
				return this.checkResults;
			}
		}

		private void ReadSection(FieldDefinition definition, ref byte[] data)
		{
			// The section is added before its fields are read, so if a read throws, a partly
			// filled section is left in Sections.
			TaggedValueList section = new TaggedValueList();
			this.Sections.Add(section);
			foreach (FieldDefinition2 field in definition.entries)
			{
				if ((int)field.DataType == 0)
				{
					string text = this.ReadString(field, ref data);
					// Type 0 is text, and it counts as having a value only when it is not all
					// whitespace.
					section.Add(new TaggedValue(field.Name, text, !string.IsNullOrEmpty(text.Trim())));
				}
				else if (field.DataType == Operation.Close)
				{
					section.Add(new TaggedValue(field.Name, this.ReadBinaryNumber(field, ref data)));
				}
				else if (field.DataType == Operation.Parse)
				{
					bool hasValue = false;
					double number = this.ReadDouble(field, ref data, out hasValue);
					section.Add(new TaggedValue(field.Name, number, hasValue));
				}
				else if (field.DataType == Operation.Render)
				{
					section.Add(new TaggedValue(field.Name, this.ReadBytes(field, ref data)));
				}
				else if (field.DataType != Operation.Load)
				{
					throw new Exception(ResourceStrings.GetString(97781) + field.DataType);
				}
				else
				{
					section.Add(new TaggedValue(field.Name, this.ReadUnsigned(field, ref data)));
				}
			}
		}

		/// <summary>
		/// Parses RepeatCount ASCII digit bytes, so a count of 3 over "042" gives 42; uint.Parse
		/// throws on non-digits or overflow.
		/// </summary>
		private uint ReadUnsigned(FieldDefinition2 field, ref byte[] data)
		{
			if (field.RepeatCount == 0)
			{
				throw new Exception(ResourceStrings.GetString(97832));
			}
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < field.RepeatCount; i++)
			{
				stringBuilder.Append((char)data[this.position]);
				this.position++;
			}
			return uint.Parse(stringBuilder.ToString(), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Copies exactly RepeatCount raw bytes without interpreting them.
		/// </summary>
		private byte[] ReadBytes(FieldDefinition2 field, ref byte[] data)
		{
			if (field.RepeatCount == 0)
			{
				throw new Exception(ResourceStrings.GetString(97931));
			}
			int count = field.RepeatCount;
			byte[] bytes = new byte[count];
			for (int i = 0; i < count; i++)
			{
				bytes[i] = data[this.position];
				this.position++;
			}
			return bytes;
		}

		/// <summary>
		/// Reads RepeatCount bytes, or else bytes up to a 31 terminator that is consumed but not
		/// kept. Empty text returns 0 with hasValue false, and parsing uses the invariant culture,
		/// so '.' is the decimal point.
		/// </summary>
		private double ReadDouble(FieldDefinition2 field, ref byte[] data, out bool hasValue)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (field.RepeatCount != 0)
			{
				for (int i = 0; i < field.RepeatCount; i++)
				{
					stringBuilder.Append((char)data[this.position]);
					this.position++;
				}
			}
			else
			{
				while (data[this.position] != 31)
				{
					stringBuilder.Append((char)data[this.position]);
					this.position++;
				}
				this.position++;
			}
			if (stringBuilder.ToString() == "")
			{
				hasValue = false;
				return 0;
			}
			double number = double.Parse(stringBuilder.ToString(), CultureInfo.InvariantCulture);
			hasValue = true;
			return number;
		}

		/// <summary>
		/// Bytes are little-endian, so byte i is shifted left by 8*i: Precision 2 over 0x34,0x12
		/// gives 0x1234 = 4660. Option1 is unsigned with up to 4 bytes, and Option2 is signed with
		/// exactly 4.
		/// </summary>
		private object ReadBinaryNumber(FieldDefinition2 field, ref byte[] data)
		{
			if (field.Alignment == ZoneCode.Option1)
			{
				if (field.Precision > 4)
				{
					throw new NotImplementedException(ResourceStrings.GetString(98091));
				}
				uint unsignedValue = 0;
				for (int i = 0; i < field.Precision; i++)
				{
					uint part = data[this.position++];
					for (int j = 0; j < i; j++)
					{
						part <<= 8;
					}
					unsignedValue += part;
				}
				return unsignedValue;
			}
			if (field.Alignment != ZoneCode.Option2)
			{
				throw new NotImplementedException(ResourceStrings.GetString(98174));
			}
			if (field.Precision != 4)
			{
				throw new NotImplementedException(ResourceStrings.GetString(98022));
			}
			// Two's complement comes from int wraparound: FF FF FF FF sums to 16777215 plus
			// -16777216, which is -1.
			int signedValue = 0;
			for (int k = 0; k < field.Precision; k++)
			{
				int part = data[this.position++];
				for (int l = 0; l < k; l++)
				{
					part <<= 8;
				}
				signedValue += part;
			}
			return signedValue;
		}

		/// <summary>
		/// Reads fixed-width bytes as chars, a single-byte string ending at 31, or a UTF-16 string
		/// ending at the pair 31,0 when HasPercentSign is set.
		/// </summary>
		private string ReadString(FieldDefinition2 field, ref byte[] data)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (field.RepeatCount == 0)
			{
				// At or past the last byte it returns an empty string without moving the cursor.
				if (this.position >= (int)data.Length - 1)
				{
					return stringBuilder.ToString();
				}
				if (!field.HasPercentSign)
				{
					int start = this.position;
					while (data[this.position] != 31)
					{
						// Control bytes are kept in the text, but the field name is noted once as
						// a warning.
						if (data[this.position] < 32)
						{
							this.AddWarning(field.Name);
						}
						this.position++;
					}
					string text = ValueRecord.textEncoding.GetString(data, start, this.position - start);
					stringBuilder.Append(text);
					this.position++;
				}
				else
				{
					int start = this.position;
					int length = 0;
					// Moves in two-byte code units, stopping at a 31,0 unit and consuming it.
					while (data[this.position] != 31 || data[this.position + 1] != 0)
					{
						// If a record separator follows a 31, a CheckResult is logged and only the
						// text read so far is returned, with the cursor moved one byte.
						if (data[this.position] == 31 && data[this.position + 1] == 30)
						{
							this.CheckResults.Add(new CheckResult(ResourceStrings.GetString(98223), ResourceStrings.GetString(98244) + this.position));
							this.position++;
							return stringBuilder.Append(Encoding.Unicode.GetString(data, start, length)).ToString();
						}
						// Handles the same separator pair when it straddles the code-unit
						// boundary, with the previous byte 31 and the current byte 30.
						if (data[this.position - 1] == 31 && data[this.position] == 30)
						{
							this.CheckResults.Add(new CheckResult(ResourceStrings.GetString(98223), ResourceStrings.GetString(98349) + this.position));
							this.position++;
							return stringBuilder.Append(Encoding.Unicode.GetString(data, start, length)).ToString();
						}
						// A control character with a zero high byte is a UTF-16 control code unit,
						// so it is noted as a warning.
						if (data[this.position] < 32 && data[this.position + 1] == 0)
						{
							this.AddWarning(field.Name);
						}
						length += 2;
						this.position = this.position + 2;
					}
					stringBuilder.Append(Encoding.Unicode.GetString(data, start, length));
					this.position = this.position + 2;
				}
			}
			else
			{
				for (int i = 0; i < field.RepeatCount; i++)
				{
					stringBuilder.Append((char)data[this.position]);
					this.position++;
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Each field name is recorded once, however many bad bytes the field holds.
		/// </summary>
		private void AddWarning(string fieldName)
		{
			if (this.Warnings == null)
			{
				this.Warnings = new List<string>();
			}
			if (!this.Warnings.Contains(fieldName))
			{
				this.Warnings.Add(fieldName);
			}
		}

		/// <summary>
		/// Gathers matches from every section in order, so repeated sections can give several
		/// values for one tag.
		/// </summary>
		public List<TaggedValue> SelectByTag(string tag)
		{
			List<TaggedValue> values = new List<TaggedValue>();
			foreach (TaggedValueList section in this.Sections)
			{
				values.AddRange(section.Where<TaggedValue>(value => value.Tag == tag));
			}
			return values;
		}

		/// <summary>
		/// Looks only at the first section, so a record parsed as a single Value, which has no
		/// sections, throws here.
		/// </summary>
		public TaggedValue GetItem(string tag)
		{
			return this.Sections[0].FindByTag(tag);
		}

		public TaggedValue GetItem(int index)
		{
			return this.Sections[0][index];
		}

		/// <summary>
		/// Single-value definitions must have exactly one entry, whose decoded result is boxed into
		/// Value.
		/// </summary>
		private void ReadSingleValue(FieldDefinition definition, ref byte[] data)
		{
			if (definition.entries.Count != 1)
			{
				throw new Exception(ResourceStrings.GetString(97654));
			}
			FieldDefinition2 field = definition.entries[0];
			if ((int)field.DataType == 0)
			{
				this.Value = this.ReadString(field, ref data);
			}
			else if (field.DataType == Operation.Close)
			{
				this.Value = this.ReadBinaryNumber(field, ref data);
			}
			else if (field.DataType == Operation.Parse)
			{
				bool hasValue = false;
				this.Value = this.ReadDouble(field, ref data, out hasValue);
			}
			else if (field.DataType == Operation.Render)
			{
				this.Value = this.ReadBytes(field, ref data);
			}
			else if (field.DataType != Operation.Load)
			{
				throw new Exception(ResourceStrings.GetString(97781) + field.DataType);
			}
			else
			{
				this.Value = this.ReadUnsigned(field, ref data);
			}
		}

		/// <summary>
		/// Prints Value when it is set, and otherwise every tagged value across all sections.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(base.ToString());
			if (this.Value != null)
			{
				stringBuilder.AppendLine(this.Value.ToString());
			}
			else
			{
				foreach (TaggedValueList section in this.Sections)
				{
					foreach (TaggedValue value in section)
					{
						stringBuilder.Append(value);
					}
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Labels the name, then either the single value or each tagged value with a prefix.
		/// </summary>
		public string Dump()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(ResourceStrings.GetString(98430) + this.Name);
			if (this.Value != null)
			{
				stringBuilder.AppendLine(ResourceStrings.GetString(21530) + this.Value);
			}
			else
			{
				stringBuilder.AppendLine();
				foreach (TaggedValueList section in this.Sections)
				{
					foreach (TaggedValue value in section)
					{
						stringBuilder.Append(ResourceStrings.GetString(98453));
						stringBuilder.Append(value.ToString());
					}
				}
			}
			return stringBuilder.ToString();
		}
	}
}
