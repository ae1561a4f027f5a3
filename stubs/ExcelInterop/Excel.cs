// A stand-in for Excel's interop library (Microsoft.Office.Interop.Excel), which is Excel itself
// behind COM and can't be had off Windows. It holds only the members that MainWindow.write_excel
// calls and hands the real work on to ClosedXML, so SaveCopyAs writes a real .xlsx file.
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
        public Workbook ActiveWorkbook => Workbooks.Active;
        public Sheets Worksheets => ActiveWorkbook.Sheets;

        public void Quit()
        {
            Workbooks.Close();
        }
    }

    public class Workbooks
    {
        private readonly List<Workbook> open = new List<Workbook>();

        internal Workbook Active => open.Count > 0 ? open[open.Count - 1] : null;

        public Workbook Add(object Template)
        {
            Workbook wb = new Workbook(this);
            open.Add(wb);
            return wb;
        }

        public void Close()
        {
            foreach (Workbook wb in open.ToArray())
                wb.Close(false, null, null);
        }

        internal void Remove(Workbook wb)
        {
            open.Remove(wb);
        }
    }

    public interface _Workbook
    {
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

    public class Workbook : _Workbook
    {
        private readonly Workbooks owner;
        private readonly XLWorkbook book = new XLWorkbook();

        internal Workbook(Workbooks owner)
        {
            this.owner = owner;
            Sheets = new Sheets(book);
            ActiveSheet = Sheets.Add(null);
        }

        public Worksheet ActiveSheet { get; }
        public Sheets Sheets { get; }

        public void SaveCopyAs(string Filename)
        {
            book.SaveAs(Filename);
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            owner.Remove(this);
            book.Dispose();
        }
    }

    public class Sheets
    {
        private readonly XLWorkbook book;

        internal Sheets(XLWorkbook book)
        {
            this.book = book;
        }

        /// <summary>Sheets are numbered from 1, in tab order.</summary>
        public Worksheet this[int Index] => new Worksheet(book.Worksheet(Index));

        public Worksheet Add(Worksheet After)
        {
            int position = After == null ? 1 : After.sheet.Position + 1;
            return new Worksheet(book.Worksheets.Add("Sheet" + (book.Worksheets.Count + 1), position));
        }
    }

    public class Worksheet
    {
        internal readonly IXLWorksheet sheet;

        internal Worksheet(IXLWorksheet sheet)
        {
            this.sheet = sheet;
        }

        public string Name
        {
            set => sheet.Name = value;
        }
        public Range Cells => new Range(sheet, null);
        public Range Range => Cells;

        public void Select()
        {
            sheet.SetTabActive().SetTabSelected();
        }
    }

    /// <summary>
    /// A sheet's Cells or Range, or the part of it that one index picks: Cells[row, col] is one
    /// cell, counted from 1, and Range["A1", "AZ1"] the block between two corners.
    /// </summary>
    public class Range
    {
        private readonly IXLWorksheet sheet;
        private readonly IXLRange area;

        internal Range(IXLWorksheet sheet, IXLRange area)
        {
            this.sheet = sheet;
            this.area = area;
        }

        public dynamic this[object Cell1, object Cell2]
        {
            get => At(Cell1, Cell2);
            set => At(Cell1, Cell2).area.Value = XLCellValue.FromObject((object)value);
        }

        public Font Font => new Font(area.Style.Font);
        public Range Columns => this;

        /// <summary>Fits the width of each column of the area to the area's contents.</summary>
        public void AutoFit()
        {
            IXLRangeAddress a = area.RangeAddress;
            sheet.Columns(a.FirstAddress.ColumnNumber, a.LastAddress.ColumnNumber)
                .AdjustToContents(a.FirstAddress.RowNumber, a.LastAddress.RowNumber);
        }

        private Range At(object Cell1, object Cell2)
        {
            if (Cell1 is string)
                return new Range(sheet, sheet.Range((string)Cell1, (string)Cell2));
            return new Range(sheet, sheet.Cell((int)Cell1, (int)Cell2).AsRange());
        }
    }

    public class Font
    {
        private readonly IXLFont font;

        internal Font(IXLFont font)
        {
            this.font = font;
        }

        public bool Bold
        {
            set => font.Bold = value;
        }
        public System.Drawing.Color Color
        {
            set => font.FontColor = XLColor.FromColor(value);
        }
    }
}
