/*
 * Converts the newest forecast run found under a source directory into a single XML grid file in
 * an output directory, plus a text log of the conversion. The constructor picks the latest run
 * folder by the date parsed from its name and collects its matching files. It names the output and
 * log files from the run name and file count. Unless that output already exists, it loads each
 * file as a ForecastFile, hands them to GridExporter, and wraps the grid in a document. Other
 * matching files in the output directory are then deleted. OutputFile and ForecastTime are set
 * whether or not a conversion ran.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Routing
{
	internal class ForecastConverter
	{
		public ForecastConverter(string sourceDirectory, string outputDirectory)
		{
			Directory.CreateDirectory(outputDirectory);
			string path = Path.Combine(sourceDirectory, ResourceStrings.GetString(2558));
			if (!Directory.Exists(path))
			{
				throw new InvalidDataException(ResourceStrings.GetString(78686));
			}
			IEnumerable<string> enumerable = Directory.EnumerateDirectories(path);
			if (!enumerable.Any<string>())
			{
				throw new InvalidDataException(ResourceStrings.GetString(78686));
			}
			// Every run folder name must parse with the resource date format or ParseExact throws
			// a FormatException. Names are ordered by that time in UTC, and the last one, the
			// newest run, is chosen.
			string runName = (from c in (from c in enumerable
			select Path.GetFileName(c) into c
			orderby DateTime.ParseExact(c, ResourceStrings.GetString(2800), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime()
			select c).ToList<string>()
			select c).Last<string>();
			// Files are searched in all subfolders of the chosen run, not only at its top level.
			string[] files = Directory.GetFiles(Path.Combine(path, runName), ResourceStrings.GetString(3497), SearchOption.AllDirectories);
			int fileCount = files.Count<string>();
			if (fileCount == 0)
			{
				throw new InvalidDataException(ResourceStrings.GetString(78686));
			}
			string logFile = Path.Combine(outputDirectory, string.Format(ResourceStrings.GetString(78747), runName, fileCount));
			this.OutputFile = Path.Combine(outputDirectory, string.Format(ResourceStrings.GetString(78798), runName, fileCount));
			this.ForecastTime = DateTime.ParseExact(runName, ResourceStrings.GetString(2800), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
			// When the output file already exists, no conversion happens and no log file is
			// written; only the two properties keep their values.
			if (!File.Exists(this.OutputFile))
			{
				StringBuilder stringBuilder = new StringBuilder();
				DateTime utcNow = DateTime.UtcNow;
				try
				{
					stringBuilder.AppendLine(ResourceStrings.GetString(74693) + utcNow.ToString(CultureInfo.InvariantCulture));
					ForecastConverter.WriteGridFile(files, this.OutputFile, stringBuilder);
					stringBuilder.AppendLine(ResourceStrings.GetString(78839));
					// Runs only after the new grid file is saved, so a failed export leaves
					// earlier outputs in place.
					ForecastConverter.DeleteOtherFiles(this.OutputFile);
					stringBuilder.AppendLine(ResourceStrings.GetString(78892));
				}
				catch (Exception ex)
				{
					stringBuilder.AppendLine(ResourceStrings.GetString(74710));
					stringBuilder.AppendLine(ex.ToString());
					// The exception is rethrown after its text is logged; the finally block still
					// records the elapsed time and writes the log.
					throw;
				}
				finally
				{
					TimeSpan timeSpan = DateTime.UtcNow - utcNow;
					stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(78937), timeSpan));
					// The log file is written on both success and failure, so a failed run still
					// leaves its stack trace on disk.
					File.WriteAllText(logFile, stringBuilder.ToString());
				}
			}
		}

		public string OutputFile
		{
			get
			{
				return this.outputFile;
			}
			private set
			{
				this.outputFile = value;
			}
		}

		public DateTime ForecastTime
		{
			get
			{
				return this.forecastTime;
			}
			private set
			{
				this.forecastTime = value;
			}
		}

		private static void WriteGridFile(IEnumerable<string> files, string outputFile, StringBuilder log)
		{
			log.AppendLine(ResourceStrings.GetString(78327) + outputFile);
			// Select is lazy, so files are loaded and logged only when ToArray runs. They are then
			// ordered by their offset from the analysis time, so the exporter receives them in
			// forecast time order.
			ForecastFile[] forecastFiles = files.Select(delegate(string file)
			{
				log.AppendLine(ResourceStrings.GetString(100707) + file);
				return new ForecastFile(file);
			}).OrderBy((ForecastFile forecastFile) => forecastFile.Offset).ToArray<ForecastFile>();
			log.AppendLine(ResourceStrings.GetString(78346));
			GridExporter exporter = new GridExporter(forecastFiles, false);
			DateTime utcNow = DateTime.UtcNow;
			XElement document = ForecastConverter.CreateDocument(exporter.GridDataElement, utcNow);
			log.AppendLine(ResourceStrings.GetString(78365));
			// XElement.Save creates the file or overwrites an existing one at that path.
			document.Save(outputFile);
		}

		private static void DeleteOtherFiles(string fileName)
		{
			// The case-insensitive comparison keeps the file just written even if the enumerated
			// path differs only in letter case.
			IEnumerable<string> otherFiles = from file in Directory.EnumerateFiles(Path.GetDirectoryName(fileName), ResourceStrings.GetString(78412))
			where !string.Equals(fileName, file, StringComparison.InvariantCultureIgnoreCase)
			select file;
			foreach (string file in otherFiles)
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Builds the root element with two namespace prefix declarations and a creation stamp
		/// formatted with a resource pattern in invariant culture. It also holds a fixed text
		/// element and the grid data nested inside a wrapper element.
		/// </summary>
		private static XElement CreateDocument(XElement gridData, DateTime created)
		{
			XNamespace firstNamespace = ResourceStrings.GetString(78441);
			XNamespace secondNamespace = ResourceStrings.GetString(78506);
			return new XElement(ResourceStrings.GetString(78589), new object[]
			{
				new XAttribute(XNamespace.Xmlns + ResourceStrings.GetString(78610), firstNamespace),
				new XAttribute(XNamespace.Xmlns + ResourceStrings.GetString(78617), secondNamespace),
				new XElement(ResourceStrings.GetString(78624), created.ToString(ResourceStrings.GetString(36272), CultureInfo.InvariantCulture)),
				new XElement(ResourceStrings.GetString(78643), ResourceStrings.GetString(78664)),
				new XElement(ResourceStrings.GetString(78671), gridData)
			});
		}

		private string outputFile;

		private DateTime forecastTime;
	}
}
