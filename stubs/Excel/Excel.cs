// Stand-in for Microsoft.Office.Interop.Excel: Excel itself can't run here. It has only the members
// that Import_sales and WindowsApplication3 call, and reads the workbook for real through
// ExcelDataReader (.xls and .xlsx), giving each cell's Value2 as Excel does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform { xlMacintosh = 1, xlWindows = 2, xlMSDOS = 3 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        public WorksheetFunction WorksheetFunction { get; } = new WorksheetFunction();
        public void Quit() { }
    }

    public class ApplicationClass : Application { }

    public class Workbooks
    {
        // Only the first argument, the file, is used; the workbook is read whole and never written.
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            var sheets = new List<Worksheet>();
            using (var stream = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (int c = 0; c < row.Length; c++)
                            row[c] = Value2(reader.GetValue(c));
                        rows.Add(row);
                    }
                    sheets.Add(new Worksheet(rows));
                } while (reader.NextResult());
            }
            return new Workbook(sheets);
        }

        // Value2 gives a number as double, a date as its OLE Automation serial number, text as string
        // and an empty cell as null.
        static object Value2(object value)
        {
            if (value is DateTime date) return date.ToOADate();
            if (value is TimeSpan time) return time.TotalDays;
            if (value is string text) return text.Length == 0 ? null : text;
            if (value == null || value is bool) return value;
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }

    public class Workbook
    {
        public Sheets Worksheets { get; }
        internal Workbook(List<Worksheet> sheets) { Worksheets = new Sheets(sheets); }
        public void Close(object SaveChanges, object Filename, object RouteWorkbook) { }
    }

    public class Sheets
    {
        readonly List<Worksheet> sheets;
        internal Sheets(List<Worksheet> sheets) { this.sheets = sheets; }
        public object get_Item(object Index) => sheets[Convert.ToInt32(Index) - 1];
    }

    public class Worksheet
    {
        readonly List<object[]> rows;
        internal Worksheet(List<object[]> rows) { this.rows = rows; }

        // From the first used row and column to the last used row.
        public Range UsedRange
        {
            get
            {
                int top = int.MaxValue, left = int.MaxValue, bottom = -1, right = -1;
                for (int r = 0; r < rows.Count; r++)
                    for (int c = 0; c < rows[r].Length; c++)
                        if (rows[r][c] != null)
                        {
                            top = Math.Min(top, r); left = Math.Min(left, c);
                            bottom = Math.Max(bottom, r); right = Math.Max(right, c);
                        }
                return bottom < 0 ? new Range(this, 0, 0, 1) : new Range(this, top, left, bottom - top + 1);
            }
        }

        internal object Cell(int row, int column) =>
            row < rows.Count && column < rows[row].Length ? rows[row][column] : null;
    }

    public class Range
    {
        readonly Worksheet sheet;
        readonly int top, left, rowCount;

        internal Range(Worksheet sheet, int top, int left, int rowCount)
        {
            this.sheet = sheet; this.top = top; this.left = left; this.rowCount = rowCount;
        }

        // Only Rows.Count is called on a collection: the number of rows.
        public Range Cells => this;
        public Range Rows => this;
        public int Count => rowCount;

        // Row and column count from 1 at the range's top-left corner, and may lie outside it.
        public object this[object RowIndex, object ColumnIndex] =>
            new Range(sheet, top + Convert.ToInt32(RowIndex) - 1, left + Convert.ToInt32(ColumnIndex) - 1, 1);

        public object Value2 => sheet.Cell(top, left);
    }

    public class WorksheetFunction
    {
        // As Excel's TEXT: a number is taken as a date serial and written in the date format
        // (MM month, DD day, YY year); text is returned as it is.
        public string Text(object Arg1, string Arg2)
        {
            if (!(Arg1 is double serial)) return Convert.ToString(Arg1);
            string format = Arg2.Replace("D", "d").Replace("Y", "y");
            return DateTime.FromOADate(serial).ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
