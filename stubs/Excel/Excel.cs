// Stand-in for Excel driven over COM (Microsoft.Office.Interop.Excel), as ExportInv2Excel uses
// it: a workbook with one sheet whose cells are set by 1-based row and column, saved as a real
// .xls workbook through NPOI. A text starting with an apostrophe is stored as text without it,
// as Excel does.
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlExcel5 = 39 }

    public enum XlSaveAsAccessMode { xlExclusive = 3 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Add(object template)
        {
            return new Workbook();
        }
    }

    public class Workbook
    {
        public object ActiveSheet { get; } = new Worksheet();

        public void SaveAs(object fileName, object fileFormat, object password, object writeResPassword,
            object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution,
            object addToMru, object textCodepage, object textVisualLayout, object local)
        {
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            foreach (KeyValuePair<(int, int), object> cell in ((Worksheet)ActiveSheet).Cells.Values)
            {
                if (cell.Value == null)
                    continue;
                IRow row = sheet.GetRow(cell.Key.Item1 - 1) ?? sheet.CreateRow(cell.Key.Item1 - 1);
                ICell target = row.CreateCell(cell.Key.Item2 - 1);
                if (cell.Value is string text)
                    target.SetCellValue(text.StartsWith("'") ? text.Substring(1) : text);
                else
                    target.SetCellValue(System.Convert.ToDouble(cell.Value));
            }
            using (FileStream file = File.Create((string)fileName))
                book.Write(file);
        }

        public void Close(object saveChanges, object fileName, object routeWorkbook)
        {
        }
    }

    public class Worksheet
    {
        public Range Cells { get; } = new Range();
    }

    public class Range
    {
        internal Dictionary<(int, int), object> Values { get; } = new Dictionary<(int, int), object>();

        public object this[object row, object column]
        {
            set { Values[((int)row, (int)column)] = value; }
        }
    }
}
