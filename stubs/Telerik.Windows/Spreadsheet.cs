// Stand-in for the control suite's spreadsheet model and its format providers
// (namespaces Telerik.Windows.Documents.Spreadsheet.Model, .FormatProviders.OpenXml.Xlsx and
// .FormatProviders.TextBased.Csv): a workbook of sheets holding text and number cells by zero-based
// row and column. XLSX writing is handed on to ClosedXML; CSV is written here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class Workbook
    {
        public Workbook()
        {
            Worksheets = new WorksheetCollection(this);
        }

        public WorksheetCollection Worksheets { get; }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly Workbook workbook;
        private readonly List<Worksheet> sheets = new List<Worksheet>();

        internal WorksheetCollection(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public int Count => sheets.Count;

        public Worksheet this[int index] => sheets[index];

        /// <summary>Adds a sheet named SheetN, N being the first number no sheet has.</summary>
        public Worksheet Add()
        {
            int number = 1;
            while (sheets.Any(s => s.Name == "Sheet" + number))
            {
                number++;
            }
            Worksheet sheet = new Worksheet(workbook) { Name = "Sheet" + number };
            sheets.Add(sheet);
            return sheet;
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return sheets.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Worksheet
    {
        internal Worksheet(Workbook workbook)
        {
            Workbook = workbook;
            Cells = new Cells(this);
        }

        public Workbook Workbook { get; }

        public string Name { get; set; }

        public Cells Cells { get; }

        internal SortedDictionary<(int Row, int Column), object> Values { get; } = new SortedDictionary<(int Row, int Column), object>();
    }

    public class Cells
    {
        private readonly Worksheet sheet;

        internal Cells(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public CellSelection this[int rowIndex, int columnIndex]
        {
            get
            {
                if (rowIndex < 0 || columnIndex < 0)
                {
                    throw new ArgumentOutOfRangeException(rowIndex < 0 ? nameof(rowIndex) : nameof(columnIndex));
                }
                return new CellSelection(sheet, rowIndex, columnIndex);
            }
        }
    }

    /// <summary>One cell of a sheet; the value set is a string or a number.</summary>
    public class CellSelection
    {
        private readonly Worksheet sheet;
        private readonly int row;
        private readonly int column;

        internal CellSelection(Worksheet sheet, int row, int column)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
        }

        /// <summary>
        /// This always stores the string as text. The real CellSelection.SetValue(string) parses
        /// it, so "12" becomes a number and "=A1" a formula; SetValueAsText is the call that avoids
        /// this.
        /// </summary>
        public void SetValue(string value)
        {
            sheet.Values[(row, column)] = value;
        }

        public void SetValue(double value)
        {
            sheet.Values[(row, column)] = value;
        }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx
{
    /// <summary>Writes a workbook as an XLSX file through ClosedXML.</summary>
    public class XlsxFormatProvider
    {
        public void Export(Workbook workbook, Stream output)
        {
            using (XLWorkbook book = new XLWorkbook())
            {
                foreach (Worksheet sheet in workbook.Worksheets)
                {
                    IXLWorksheet target = book.Worksheets.Add(sheet.Name);
                    foreach (KeyValuePair<(int Row, int Column), object> cell in sheet.Values)
                    {
                        IXLCell xlCell = target.Cell(cell.Key.Row + 1, cell.Key.Column + 1);
                        if (cell.Value is double number)
                        {
                            xlCell.SetValue(number);
                        }
                        else
                        {
                            xlCell.SetValue((string)cell.Value);
                        }
                    }
                }
                book.SaveAs(output);
            }
        }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv
{
    public class CsvSettings
    {
        public Encoding Encoding { get; set; } = new UTF8Encoding(true);
    }

    /// <summary>Writes the first sheet as delimited text: every row from the first to the last used,
    /// every column from the first to the last used, numbers in the current culture.</summary>
    public class CsvFormatProvider
    {
        private const char Delimiter = ',';

        private const char Quote = '"';

        public CsvSettings Settings { get; } = new CsvSettings();

        public void Export(Workbook workbook, Stream output)
        {
            Worksheet sheet = workbook.Worksheets.FirstOrDefault();
            StreamWriter writer = new StreamWriter(output, Settings.Encoding);
            if (sheet != null && sheet.Values.Count > 0)
            {
                int lastRow = sheet.Values.Keys.Max(k => k.Row);
                int lastColumn = sheet.Values.Keys.Max(k => k.Column);
                for (int row = 0; row <= lastRow; row++)
                {
                    string[] fields = new string[lastColumn + 1];
                    for (int column = 0; column <= lastColumn; column++)
                    {
                        sheet.Values.TryGetValue((row, column), out object value);
                        fields[column] = Escape(value is double number ? number.ToString(CultureInfo.CurrentCulture) : (string)value ?? string.Empty);
                    }
                    writer.Write(string.Join(Delimiter.ToString(), fields));
                    writer.Write("\r\n");
                }
            }
            writer.Flush();
        }

        private string Escape(string text)
        {
            if (text.IndexOfAny(new[] { Delimiter, Quote, '\r', '\n' }) < 0)
            {
                return text;
            }
            string quote = Quote.ToString();
            return quote + text.Replace(quote, quote + quote) + quote;
        }
    }
}
