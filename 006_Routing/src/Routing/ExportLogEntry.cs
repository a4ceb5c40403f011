/*
 * Holds one export record and stores a list of them as XML under an ExportLog root. SaveLog keeps
 * only the newest 100 entries, and LoadLog reads back every ExportLogEntry element. Only Path
 * raises change notification.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
	[System.Runtime.InteropServices.ComVisible(false)]
	internal class ExportLogEntry
		: NotifyPropertyChangedBase
	{
		public DateTimeOffset TimeStamp { get; set; }
		public string Type { get; set; }
		public string Description { get; set; }
		public string Path { get => m_path; set => SetProperty(ref m_path, value, nameof(Path)); }
		public string ExportLogPath { get; set; } = string.Empty;
		public bool Success { get; set; }
		/// <summary>
		/// Uses the current culture: day, abbreviated month, two-digit year and a 24-hour clock.
		/// </summary>
		public string Time { get { var t = TimeStamp; return t.ToString("dd-MMM-yy HH:mm:ss"); } }

		public ExportLogEntry()
		{
		}

		private string m_path;

		private XElement AsXml() =>
			new XElement(nameof(ExportLogEntry),
						 new XAttribute(nameof(TimeStamp), TimeStamp),
						 new XAttribute(nameof(Type), Type),
						 new XAttribute(nameof(Description), Description),
						 new XAttribute(nameof(Path), Path),
						 new XAttribute(nameof(ExportLogPath), ExportLogPath),
						 new XAttribute(nameof(Success), Success)
						 );

		private static ExportLogEntry FromXml(XElement element)
		{
			return new ExportLogEntry
			{
				TimeStamp = (DateTimeOffset)element.Attribute(nameof(TimeStamp)),
				Type = (string)element.Attribute(nameof(Type)),
				Description = (string)element.Attribute(nameof(Description)),
				Path = (string)element.Attribute(nameof(Path)),
				Success = (bool)element.Attribute(nameof(Success)),
				ExportLogPath = element.Attribute(nameof(ExportLogPath)) is XAttribute x ? x.Value : string.Empty
			};
		}

		internal static void SaveLog(ObservableCollection<ExportLogEntry> entries, Stream s)
		{
			// Sorting newest first before Take(100) means a save drops every entry past the
			// hundred most recent.
			new XDocument(new XElement("ExportLog", entries.OrderByDescending(x => x.TimeStamp).Take(100).Select(x => x.AsXml()))).Save(s);
		}

		internal static ObservableCollection<ExportLogEntry> LoadLog(Stream s)
		{
			// An empty stream yields an empty list instead of an XML parse error, and reading
			// Length requires a seekable stream.
			return s.Length == 0 ? new ObservableCollection<ExportLogEntry>() : new ObservableCollection<ExportLogEntry>(XDocument.Load(s).Descendants(nameof(ExportLogEntry)).Select(FromXml));
		}
	}
}
