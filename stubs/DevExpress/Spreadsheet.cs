// Stand-in for DevExpress.Spreadsheet: not DevExpress. It wraps ClosedXML, with 0-based row and
// column indexes as the callers use them.
using System.Collections;
using ClosedXML.Excel;

namespace DevExpress.Spreadsheet
{
    public enum DocumentFormat { Xlsx }

    public class Workbook : IDisposable
    {
        private XLWorkbook _workbook = NewWorkbook();

        private static XLWorkbook NewWorkbook()
        {
            var workbook = new XLWorkbook();
            workbook.AddWorksheet("Sheet1");
            return workbook;
        }

        public WorksheetCollection Worksheets => new(_workbook);

        public void LoadDocument(string path) => _workbook = new XLWorkbook(path);
        public void LoadDocument(Stream stream) => _workbook = new XLWorkbook(stream);
        public void SaveDocument(string path) => _workbook.SaveAs(path);
        /// <summary>
        /// The format argument is ignored, and the stream always receives an xlsx file written by
        /// ClosedXML. DevExpress writes the format that is passed.
        /// </summary>
        public void SaveDocument(Stream stream, DocumentFormat format) => _workbook.SaveAs(stream);
        public void Dispose() => _workbook.Dispose();
    }

    public class WorksheetCollection(XLWorkbook workbook) : IEnumerable<Worksheet>
    {
        public Worksheet this[int index] => new(workbook.Worksheet(index + 1));

        public Worksheet Add() => new(workbook.AddWorksheet());

        public void RemoveAt(int index) => workbook.Worksheet(index + 1).Delete();

        public IEnumerator<Worksheet> GetEnumerator() => workbook.Worksheets.Select(x => new Worksheet(x)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet(IXLWorksheet sheet)
    {
        internal IXLWorksheet Sheet { get; } = sheet;
        public string Name => Sheet.Name;
        public WorksheetView ActiveView => new(Sheet);
        public RowCollection Rows => new(Sheet);
        public CellCollection Cells => new(Sheet);

        public CellRange GetUsedRange()
        {
            var used = Sheet.RangeUsed();
            return new CellRange(used == null ? 0 : used.FirstRow().RowNumber() - 1, used == null ? 0 : used.LastRow().RowNumber() - 1);
        }

        /// <summary>
        /// Copies the other sheet's cells, with their styles, from A1 on.
        /// </summary>
        public void CopyFrom(Worksheet other) => other.Sheet.RangeUsed()?.CopyTo(Sheet.Cell(1, 1));
    }

    public class WorksheetView(IXLWorksheet sheet)
    {
        public bool ShowOutlineSymbols { get => sheet.ShowOutlineSymbols; set => sheet.ShowOutlineSymbols = value; }
    }

    public record CellRange(int TopRowIndex, int BottomRowIndex);

    public class RowCollection(IXLWorksheet sheet)
    {
        public int LastUsedIndex => (sheet.LastRowUsed()?.RowNumber() ?? 0) - 1;

        public void Group(int first, int last, bool collapsed) => sheet.Rows(first + 1, last + 1).Group(collapsed);
    }

    public class CellCollection(IXLWorksheet sheet)
    {
        public Cell this[int row, int column] => new(sheet.Cell(row + 1, column + 1));
    }

    public class Cell(IXLCell cell)
    {
        public CellValue Value => new(cell);
    }

    public class CellValue(IXLCell cell)
    {
        /// <summary>
        /// The cell's text; null when it holds something else.
        /// </summary>
        public string? TextValue => cell.Value.IsText ? cell.GetText() : null;
    }
}
