// Stand-in for Excel, a host program: only the members that ManagedCSharp.ManagedClass calls.
// Workbook files are .xlsx, read and written through ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Only the four outer edges are defined here; the Excel enumeration also has diagonal and
    /// inside border indexes.
    /// </summary>
    public enum XlBordersIndex
    {
        xlEdgeLeft = 7,
        xlEdgeTop = 8,
        xlEdgeBottom = 9,
        xlEdgeRight = 10
    }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public Window ActiveWindow => new Window();

        /// <summary>
        /// Showing Excel writes the names of its open workbooks to standard output.
        /// </summary>
        public bool Visible
        {
            set
            {
                if (value)
                {
                    Workbooks.OpenBooks.ForEach(book => Console.WriteLine(book.Name));
                }
            }
        }

        /// <summary>
        /// Open books are closed without saving, whereas Excel asks about unsaved changes when
        /// alerts are shown.
        /// </summary>
        public void Quit()
        {
            Workbooks.OpenBooks.ToList().ForEach(book => book.Close(false));
        }
    }

    public class Window
    {
        public bool DisplayGridlines
        {
            set { Worksheet.Active.Sheet.ShowGridLines = value; }
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> OpenBooks = new List<Workbook>();
        private int added;

        /// <summary>
        /// UpdateLinks is ignored and the file is read by ClosedXML, so only .xlsx-style workbooks
        /// open, unlike Excel, which also opens formats such as .xls and .csv.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null)
        {
            return Keep(new Workbook(this, new XLWorkbook(Filename), Path.GetFileName(Filename), Filename));
        }

        public Workbook Add()
        {
            var book = new XLWorkbook();
            book.AddWorksheet("Sheet1");
            return Keep(new Workbook(this, book, "Book" + ++added, null));
        }

        private Workbook Keep(Workbook book)
        {
            OpenBooks.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        private readonly Workbooks owner;
        private readonly XLWorkbook book;
        private readonly string path;

        internal Workbook(Workbooks owner, XLWorkbook book, string name, string path)
        {
            this.owner = owner;
            this.book = book;
            this.path = path;
            Name = name;
            Worksheets = new Sheets(book);
        }

        public string Name { get; }

        public Sheets Worksheets { get; }

        /// <summary>
        /// Saving a workbook that has no file writes it to its name plus .xlsx in the working folder.
        /// </summary>
        public void Close(object SaveChanges = null)
        {
            // Any value other than true closes without saving, whereas Excel, given no
            // SaveChanges, asks the user when there are changes.
            if (SaveChanges is true)
            {
                book.SaveAs(path ?? Name + ".xlsx");
            }
            owner.OpenBooks.Remove(this);
            book.Dispose();
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly XLWorkbook book;

        internal Sheets(XLWorkbook book)
        {
            this.book = book;
        }

        public Worksheet this[object Index] => new Worksheet(Index is string name ? book.Worksheet(name) : book.Worksheet((int)Index));

        public IEnumerator GetEnumerator()
        {
            return book.Worksheets.Select(sheet => new Worksheet(sheet)).GetEnumerator();
        }
    }

    public class Worksheet
    {
        internal static Worksheet Active;
        internal readonly IXLWorksheet Sheet;

        internal Worksheet(IXLWorksheet sheet)
        {
            Sheet = sheet;
        }

        public string Name => Sheet.Name;

        public Range Cells => new Range(Sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber));

        public Range UsedRange => new Range(Sheet.RangeUsed() ?? Sheet.Range(1, 1, 1, 1));

        public void Activate()
        {
            Active = this;
        }

        /// <summary>
        /// Prints the used rows, tab-separated, to standard output.
        /// </summary>
        public void PrintOut()
        {
            foreach (IXLRangeRow row in Sheet.RangeUsed()?.Rows() ?? Enumerable.Empty<IXLRangeRow>())
            {
                Console.WriteLine(string.Join("\t", row.Cells().Select(cell => cell.GetFormattedString())));
            }
        }
    }

    public class Range
    {
        private static readonly Dictionary<int, XLAlignmentHorizontalValues> Alignments = new Dictionary<int, XLAlignmentHorizontalValues>
        {
            [1] = XLAlignmentHorizontalValues.General, [-4131] = XLAlignmentHorizontalValues.Left,
            [-4108] = XLAlignmentHorizontalValues.Center, [-4152] = XLAlignmentHorizontalValues.Right,
            [5] = XLAlignmentHorizontalValues.Fill, [-4130] = XLAlignmentHorizontalValues.Justify,
            [7] = XLAlignmentHorizontalValues.CenterContinuous, [-4117] = XLAlignmentHorizontalValues.Distributed
        };

        internal readonly IXLRange Cells;

        internal Range(IXLRange cells)
        {
            Cells = cells;
        }

        public Range this[int RowIndex, int ColumnIndex] => new Range(Cells.Cell(RowIndex, ColumnIndex).AsRange());

        public object Value2
        {
            get { return Cells.FirstCell().IsEmpty() ? null : Cells.FirstCell().Value; }
            set
            {
                if (value is string text)
                {
                    Cells.FirstCell().SetValue(text);
                }
                else
                {
                    Cells.FirstCell().SetValue(Convert.ToDouble(value));
                }
            }
        }

        /// <summary>
        /// The whole sheet's style when the range is all of the sheet, so that it is set once.
        /// </summary>
        private IXLStyle Style => Cells.RowCount() == XLHelper.MaxRowNumber && Cells.ColumnCount() == XLHelper.MaxColumnNumber
            ? Cells.Worksheet.Style : Cells.Style;

        public object NumberFormat
        {
            set { Style.NumberFormat.Format = (string)value; }
        }

        public object HorizontalAlignment
        {
            set { Style.Alignment.Horizontal = Alignments[Convert.ToInt32(value)]; }
        }

        public object ColumnWidth
        {
            set { Cells.Worksheet.Column(Cells.RangeAddress.FirstAddress.ColumnNumber).Width = Convert.ToDouble(value); }
        }

        public Interior Interior => new Interior(Cells);

        public Borders Borders => new Borders(Cells);

        public int Row => Cells.RangeAddress.FirstAddress.RowNumber;

        public Range Rows => this;

        public int Count => Cells.RowCount();
    }

    public class Interior
    {
        private readonly IXLRange cells;

        internal Interior(IXLRange cells)
        {
            this.cells = cells;
        }

        /// <summary>
        /// Palette index n of Excel's 56 colours is the file's indexed colour n + 7.
        /// </summary>
        public object ColorIndex
        {
            set { cells.Style.Fill.BackgroundColor = XLColor.FromIndex(Convert.ToInt32(value) + 7); }
        }
    }

    public class Borders
    {
        private readonly IXLRange cells;

        internal Borders(IXLRange cells)
        {
            this.cells = cells;
        }

        public Border this[XlBordersIndex Index] => new Border(cells, Index);
    }

    public class Border
    {
        private static readonly Dictionary<int, XLBorderStyleValues> LineStyles = new Dictionary<int, XLBorderStyleValues>
        {
            [1] = XLBorderStyleValues.Thin, [-4115] = XLBorderStyleValues.Dashed, [4] = XLBorderStyleValues.DashDot,
            [5] = XLBorderStyleValues.DashDotDot, [-4118] = XLBorderStyleValues.Dotted, [-4119] = XLBorderStyleValues.Double,
            [13] = XLBorderStyleValues.SlantDashDot, [-4142] = XLBorderStyleValues.None
        };

        private readonly IXLRange cells;
        private readonly XlBordersIndex edge;

        internal Border(IXLRange cells, XlBordersIndex edge)
        {
            this.cells = cells;
            this.edge = edge;
        }

        public object LineStyle
        {
            set
            {
                XLBorderStyleValues style = LineStyles[Convert.ToInt32(value)];
                IXLBorder border = cells.Style.Border;
                switch (edge)
                {
                    case XlBordersIndex.xlEdgeLeft: border.LeftBorder = style; break;
                    case XlBordersIndex.xlEdgeTop: border.TopBorder = style; break;
                    case XlBordersIndex.xlEdgeRight: border.RightBorder = style; break;
                    default: border.BottomBorder = style; break;
                }
            }
        }
    }
}
