/*
 * Loads one record file and keeps its records, the reference time of the first record, and a
 * forecast offset in whole hours taken from the file name. A file with no records throws when
 * First is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
namespace Routing
{
	internal class ForecastFile
	{
		public ForecastFile(string path)
		{
			RecordFile2 recordFile = RecordFile2.Load(path, false);
			this.analyseTime = recordFile.Records.First<VolumeImage>().ReferenceTime;
			string fileName = Path.GetFileName(path);
			int startIndex = fileName.IndexOf(ResourceStrings.GetString(78324));
			int endIndex = fileName.IndexOf(ResourceStrings.GetString(3494));
			// The offset is the integer between two markers in the file name. If the first marker
			// is at index 4 and the second at index 8, characters 5 to 7 are parsed as hours.
			string s = fileName.Substring(startIndex + 1, endIndex - startIndex - 1);
			this.offset = TimeSpan.FromHours((double)int.Parse(s, CultureInfo.InvariantCulture));
			this.records = recordFile.Records;
		}

		public DateTime AnalyseTime
		{
			get
			{
				return this.analyseTime;
			}
		}

		public TimeSpan Offset
		{
			get
			{
				return this.offset;
			}
		}

		public List<VolumeImage> Records
		{
			get
			{
				return this.records;
			}
		}

		private readonly DateTime analyseTime;

		private readonly TimeSpan offset;

		private readonly List<VolumeImage> records;
	}
}
