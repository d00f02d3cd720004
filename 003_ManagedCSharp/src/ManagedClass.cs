/*
 * Automates Excel through static calls that share one application, workbook and sheet, so a
 * workbook has to be opened with OpenExistingWorkbook or OpenNewWorkbook before the cell, table,
 * print and close calls can work. Single-cell writes and formats go through Cell, which adds the
 * offsets set by SetSheetOffsets or SetAppendData. Tables are buffered first: SetupTable sizes the
 * buffer, SendCellDataAlignmentBorders fills one row at a time, and SendBuffer writes all rows,
 * turning date, time and number texts into typed cell values.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;

namespace ManagedCSharp
{
    /// <summary>
    /// Drives Excel through its object model. Every member keeps the message of an exception it
    /// catches for LastException and then returns false, "" or -1.
    /// </summary>
    public class ManagedClass
    {
        /// <summary>
        /// One buffered table row: ColNo is the table column of its first text and Texts holds its
        /// cell texts left to right; cell i's formats start at Formats[i * 5].
        /// </summary>
        private class TableRow
        {
            public int ColNo;
            public string[] Texts;
            // Five values a cell: alignment, then the left, top, right and bottom line styles.
            public int[] Formats;
        }

        /// <summary>
        /// Created on first use by Excel() and reused until Release drops it; ShowExcel and
        /// SetHasGridLines read it directly, so before any open call they only fail into
        /// LastException.
        /// </summary>
        private static Application excel;
        /// <summary>
        /// Set together by Use; sheet is the target of every Cell call and workbook is the one
        /// CloseExcel closes.
        /// </summary>
        private static Workbook workbook;
        private static Worksheet sheet;
        /// <summary>
        /// Overwritten only when Try catches an exception and never cleared on success, so it may
        /// describe an earlier failure.
        /// </summary>
        private static string lastException = "";
        /// <summary>
        /// Added to every column and row that passes through Cell; SetAppendData sets rowOffset to
        /// the last used row.
        /// </summary>
        private static int colOffset;
        private static int rowOffset;
        /// <summary>
        /// Table columns whose texts SendBuffer parses as dates and times; they are compared with
        /// the column before colOffset is added, and the default 0 matches no column that starts at
        /// 1 or later.
        /// </summary>
        private static int dateCol;
        private static int timeCol;
        /// <summary>
        /// Table row n is kept at index n - 1 and a null entry is a row not sent yet; empty until
        /// SetupTable.
        /// </summary>
        private static TableRow[] table = new TableRow[0];

        /// <summary>
        /// Catches every kind of exception, so a failure partway through an action leaves whatever
        /// the action had already changed in the sheet.
        /// </summary>
        private static T Try<T>(Func<T> action, T failed)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                lastException = ex.Message;
                return failed;
            }
        }

        /// <summary>
        /// Starts Excel only once; after Release the next call starts a new application.
        /// </summary>
        private static Application Excel()
        {
            return excel ?? (excel = new Application());
        }

        /// <summary>
        /// The cell at the given column and row of the current sheet, the offsets added.
        /// </summary>
        private static Range Cell(int colNo, int rowNo)
        {
            // Cells takes the row first. Example: colNo 2 and rowNo 3 with colOffset 1 and
            // rowOffset 10 give sheet row 13, column 3.
            return sheet.Cells[rowNo + rowOffset, colNo + colOffset];
        }

        /// <summary>
        /// sheetIndex is passed on to Worksheets, so it may be a sheet name or a 1-based number;
        /// activating the sheet makes it the one SetHasGridLines reaches through the active window.
        /// Returns true only to serve as Try's result.
        /// </summary>
        private static bool Use(Workbook book, object sheetIndex)
        {
            workbook = book;
            sheet = (Worksheet)book.Worksheets[sheetIndex];
            sheet.Activate();
            return true;
        }

        /// <summary>
        /// The ref parameters are copied to locals because a lambda may not capture a ref
        /// parameter. updateCopy is passed as the UpdateLinks argument of Workbooks.Open, and the
        /// sheet is chosen by name.
        /// </summary>
        public static bool OpenExistingWorkbook(ref string fileNameAndPath, int updateCopy, ref string sheetName)
        {
            string path = fileNameAndPath, name = sheetName;
            return Try(() => Use(Excel().Workbooks.Open(path, updateCopy), name), false);
        }

        public static bool OpenNewWorkbook()
        {
            // The new book's first sheet becomes the current one.
            return Try(() => Use(Excel().Workbooks.Add(), 1), false);
        }

        /// <summary>
        /// Opens the book on its own and closes it unsaved, leaving workbook and sheet as they
        /// were; the names are joined with commas and a failure gives "".
        /// </summary>
        public static string GetWorkbookSheets(ref string fileNameAndPath)
        {
            string path = fileNameAndPath;
            return Try(() =>
            {
                Workbook book = Excel().Workbooks.Open(path);
                string names = string.Join(",", book.Worksheets.Cast<Worksheet>().Select(s => s.Name));
                book.Close(false);
                return names;
            }, "");
        }

        /// <summary>
        /// Empty until the first caught exception.
        /// </summary>
        public static string LastException()
        {
            return lastException;
        }

        /// <summary>
        /// Runs no Excel code; the offsets take effect on the next Cell call.
        /// </summary>
        public static void SetSheetOffsets(int colOfs, int rowOfs)
        {
            colOffset = colOfs;
            rowOffset = rowOfs;
        }

        /// <summary>
        /// Makes the last row with a value in columns 1 to maxColNo the row offset, so that what
        /// follows is written below it, and returns it.
        /// </summary>
        public static int SetAppendData(int maxColNo)
        {
            // Starts at the last row of the used range, its first row plus its row count minus one
            // (rows 3 to 7 give 7), then moves up past rows that are empty in columns 1 to
            // maxColNo, reading those cells without the offsets. With maxColNo 0 every row counts
            // as empty and the result is 0. On failure -1 is returned and rowOffset keeps its
            // value.
            return Try(() =>
            {
                Range used = sheet.UsedRange;
                int lastRow = used.Row + used.Rows.Count - 1;
                while (lastRow > 0 && Enumerable.Range(1, maxColNo).All(col => sheet.Cells[lastRow, col].Value2 == null))
                {
                    lastRow--;
                }
                return rowOffset = lastRow;
            }, -1);
        }

        /// <summary>
        /// Shared by the SendCurrentCellData overloads, which drop its result, so a failure shows
        /// only in LastException.
        /// </summary>
        private static bool Write(int colNo, int rowNo, object value)
        {
            return Try(() =>
            {
                Cell(colNo, rowNo).Value2 = value;
                return true;
            }, false);
        }

        public static void SendCurrentCellDataStr(int colNo, int rowNo, ref string data)
        {
            Write(colNo, rowNo, data);
        }

        public static void SendCurrentCellDataNum(int colNo, int rowNo, ref double data)
        {
            Write(colNo, rowNo, data);
        }

        /// <summary>
        /// int and uint are written as double so the cell holds a number; every uint value fits a
        /// double exactly.
        /// </summary>
        public static void SendCurrentCellDataNum(int colNo, int rowNo, ref int data)
        {
            Write(colNo, rowNo, (double)data);
        }

        public static void SendCurrentCellDataNum(int colNo, int rowNo, ref uint data)
        {
            Write(colNo, rowNo, (double)data);
        }

        /// <summary>
        /// colorNum is an index into the workbook's colour palette, set as the cell's fill.
        /// </summary>
        public static void SetCurrentCellColor(int colNo, int rowNo, int colorNum)
        {
            Try(() => Cell(colNo, rowNo).Interior.ColorIndex = colorNum, null);
        }

        /// <summary>
        /// alignment is an Excel horizontal alignment constant, such as -4108 for centre.
        /// </summary>
        public static void SetCurrentCellAlignment(int colNo, int rowNo, int alignment)
        {
            Try(() => Cell(colNo, rowNo).HorizontalAlignment = alignment, null);
        }

        /// <summary>
        /// A line style of 0 leaves that edge without a line.
        /// </summary>
        private static bool SetBorders(Range cell, int left, int top, int right, int bottom)
        {
            int[] styles = { left, top, right, bottom };
            XlBordersIndex[] edges = { XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeTop, XlBordersIndex.xlEdgeRight, XlBordersIndex.xlEdgeBottom };
            for (int i = 0; i < edges.Length; i++)
            {
                if (styles[i] != 0)
                {
                    cell.Borders[edges[i]].LineStyle = styles[i];
                }
            }
            return true;
        }

        public static void SetCurrentCellBorders(int colNo, int rowNo, int left, int top, int right, int bottom)
        {
            Try(() => SetBorders(Cell(colNo, rowNo), left, top, right, bottom), false);
        }

        /// <summary>
        /// Row 1 of the column is used because a width applies to the whole column; colOffset still
        /// shifts which column.
        /// </summary>
        public static void SetCurrentSheetColumnWidth(int colNo, int columnWidth)
        {
            Try(() => Cell(colNo, 1).ColumnWidth = columnWidth, null);
        }

        public static void SetAllCellsToGeneral()
        {
            // Applies the General format to every cell of the current sheet, replacing number
            // formats set before this call.
            Try(() => sheet.Cells.NumberFormat = "General", null);
        }

        public static void SetHasGridLines(bool state)
        {
            // Acts on Excel's active window, which shows the sheet activated by Use.
            Try(() => excel.ActiveWindow.DisplayGridlines = state, false);
        }

        public static void SetupTable(int rowCount)
        {
            // Replaces the buffer with rowCount empty rows, dropping rows not yet sent; a negative
            // count throws and the old buffer stays.
            Try(() => table = new TableRow[rowCount], null);
        }

        public static void SetDateCol(int dc)
        {
            dateCol = dc;
        }

        public static void SetTimeCol(int tc)
        {
            timeCol = tc;
        }

        /// <summary>
        /// Puts count cells of table row rowNo from column colNo on: their texts separated by tabs,
        /// and at cellData five ints a cell (alignment, left, top, right, bottom).
        /// </summary>
        public static void SendCellDataAlignmentBorders(int colNo, int rowNo, ref string data, IntPtr cellData, int count)
        {
            // Copied because a lambda may not capture a ref parameter. cellData must hold at least
            // count * 5 ints, all copied out here. Texts are cut to count, and fewer tabs give
            // fewer texts while Formats keeps count cells; count 3 copies 15 ints and the second
            // cell's alignment is Formats[5]. rowNo is 1-based: 0 or a row past SetupTable's count
            // throws and is caught, and sending a row again replaces it.
            string texts = data;
            Try(() =>
            {
                var formats = new int[count * 5];
                Marshal.Copy(cellData, formats, 0, formats.Length);
                return table[rowNo - 1] = new TableRow { ColNo = colNo, Texts = texts.Split('\t').Take(count).ToArray(), Formats = formats };
            }, null);
        }

        /// <summary>
        /// Checks in order: date column, time column, number, text; a title skips all conversions.
        /// A date or time text that fails to parse falls through to the number and text checks.
        /// DateTime.TryParse follows the current culture, while numbers are read with the invariant
        /// culture, so 3.5 is a number and 3,5 stays text.
        /// </summary>
        private static void WriteTableCell(Range cell, int colNo, string text, bool title)
        {
            DateTime time;
            double number;
            if (!title && colNo == dateCol && DateTime.TryParse(text, out time))
            {
                // The date becomes an Excel serial day number from ToOADate, shown through the
                // number format.
                cell.NumberFormat = "yyyy-mm-dd";
                cell.Value2 = time.ToOADate();
            }
            else if (!title && colNo == timeCol && DateTime.TryParse(text, out time))
            {
                cell.NumberFormat = "hh:mm:ss";
                // Only the time of day is kept, as a fraction of a day: 12:00:00 gives 0.5.
                cell.Value2 = time.TimeOfDay.TotalDays;
            }
            else if (!title && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                cell.Value2 = number;
            }
            else
            {
                cell.Value2 = text;
            }
        }

        /// <summary>
        /// Writes the table into the current sheet and empties it. With hasHeader the first table
        /// row holds titles and is written as text.
        /// </summary>
        public static void SendBuffer(bool hasHeader)
        {
            // Table row r is written to sheet row r + 1 before rowOffset, each text to column
            // ColNo + i. Null rows are skipped by the loop condition, and with hasHeader only
            // table row 1 is a title row. An alignment of 0 leaves the cell's alignment as it was.
            // The buffer keeps its length when cleared, so it can be filled and sent again without
            // SetupTable; if a cell throws, cells before it stay written and the buffer is not
            // cleared.
            Try(() =>
            {
                for (int r = 0; r < table.Length; r++)
                {
                    TableRow row = table[r];
                    for (int i = 0; row != null && i < row.Texts.Length; i++)
                    {
                        Range cell = Cell(row.ColNo + i, r + 1);
                        int f = i * 5;
                        WriteTableCell(cell, row.ColNo + i, row.Texts[i], hasHeader && r == 0);
                        if (row.Formats[f] != 0)
                        {
                            cell.HorizontalAlignment = row.Formats[f];
                        }
                        SetBorders(cell, row.Formats[f + 1], row.Formats[f + 2], row.Formats[f + 3], row.Formats[f + 4]);
                    }
                }
                Array.Clear(table, 0, table.Length);
                return true;
            }, false);
        }

        public static void ShowExcel()
        {
            // Needs an application already started by an open call.
            Try(() => excel.Visible = true, false);
        }

        public static void PrintSheet()
        {
            Try(() =>
            {
                // Prints the current sheet.
                sheet.PrintOut();
                return true;
            }, false);
        }

        /// <summary>
        /// Drops the references without quitting Excel; the next Excel() call starts a new
        /// application. Returns true to serve as Try's result.
        /// </summary>
        private static bool Release()
        {
            excel = null;
            workbook = null;
            sheet = null;
            return true;
        }

        public static void CloseExcel(bool save)
        {
            // Closes the workbook, saving when save is true, then quits; if closing throws, Quit
            // and Release do not run and the fields keep their values.
            Try(() =>
            {
                workbook.Close(save);
                excel.Quit();
                return Release();
            }, false);
        }

        /// <summary>
        /// Lets go of Excel. With close Excel quits, its workbooks closed unsaved; without, Excel
        /// stays open for the user.
        /// </summary>
        public static void DisconnectExcel(bool close)
        {
            // Release runs whether or not Excel quits, so later calls need a new open.
            Try(() =>
            {
                if (close)
                {
                    excel.Quit();
                }
                return Release();
            }, false);
        }
    }
}
