/*
 * Drives the native export functions against real .xlsx files and checks the saved result by
 * reopening it with ClosedXML. Each test builds a temporary workbook, opens it through the
 * exports, writes cells, and closes with saving. Settings such as sheet offsets and the date
 * column persist between calls, so tests that change them reset them before finishing. The last
 * two tests cover console output of a new workbook and the image capture, which works only between
 * connect and cleanup.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

public unsafe class NativeExportsTests
{
    /// <summary>
    /// Gives each workbook a unique temp path and saves and disposes it before returning, so the
    /// file is closed when the exports open it.
    /// </summary>
    static string NewBook(Action<XLWorkbook> fill)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        using (var book = new XLWorkbook())
        {
            fill(book);
            book.SaveAs(path);
        }
        return path;
    }

    static bool Open(string path, string sheet)
    {
        // Both strings stay pinned while the export reads them through raw pointers.
        fixed (char* file = path)
        fixed (char* name = sheet)
        {
            return NativeExports.OpenExistingWorkbook(file, 0, name);
        }
    }

    static void TableRow(int rowNo, string texts)
    {
        // Splits only to count the cells; every cell gets the same alignment and bottom border,
        // and the unsplit tab-separated text goes to the export with that count.
        var cells = texts.Split('\t').Select(text => new MxExcelCellData { alignment = -4152, bottom = 1 }).ToArray();
        fixed (char* data = texts)
        fixed (MxExcelCellData* cdata = cells)
        {
            NativeExports.SendCellDataAlignmentBorders(1, rowNo, data, cdata, cells.Length);
        }
    }

    [Fact]
    public void TableWithHeaderDateColumnAndNumbersLandsInTheSavedWorkbook()
    {
        string path = NewBook(book => book.AddWorksheet("Data"));
        Assert.True(Open(path, "Data"));
        // With these offsets, data row 1, column 1 lands at worksheet row 3, column 2, as the
        // assertions below check.
        NativeExports.SetSheetOffsets(1, 2);
        NativeExports.SetDateCol(2);
        NativeExports.SetupExcelTable(2);
        // The header row keeps "7" as text, while the same column in the data row is read back as
        // the number 1.5.
        TableRow(1, "name\tdate\t7");
        TableRow(2, "alpha\t2026-01-05\t1.5");
        NativeExports.UpdateExcelSheet(true);
        NativeExports.CloseExcel(true);
        // Offsets and date column are reset so later tests start unshifted.
        NativeExports.SetSheetOffsets(0, 0);
        NativeExports.SetDateCol(0);

        IXLWorksheet sheet = new XLWorkbook(path).Worksheet("Data");
        Assert.Equal(XLDataType.Text, sheet.Cell(3, 4).DataType);
        Assert.Equal("7", sheet.Cell(3, 4).GetString());
        Assert.Equal("alpha", sheet.Cell(4, 2).GetString());
        Assert.Equal(new DateTime(2026, 1, 5), sheet.Cell(4, 3).GetDateTime());
        Assert.Equal(1.5, sheet.Cell(4, 4).GetDouble());
        Assert.Equal(XLAlignmentHorizontalValues.Right, sheet.Cell(4, 4).Style.Alignment.Horizontal);
        Assert.Equal(XLBorderStyleValues.Thin, sheet.Cell(4, 4).Style.Border.BottomBorder);
        // Only the bottom border was requested, so the top must stay empty.
        Assert.Equal(XLBorderStyleValues.None, sheet.Cell(4, 4).Style.Border.TopBorder);
    }

    [Fact]
    public void SingleCellsKeepTheirValuesAndFormats()
    {
        string path = NewBook(book => book.AddWorksheet("Cells"));
        Assert.True(Open(path, "Cells"));
        // "12" is sent as a string and must stay text although it looks numeric.
        fixed (char* text = "12")
        {
            NativeExports.SendCurrentCellDataStr(1, 1, text);
        }
        // The first argument is the column: these three land in row 1, columns 2 to 4, and the
        // double, int and uint overloads all read back as doubles.
        NativeExports.SendCurrentCellDataNum(2, 1, 2.5);
        NativeExports.SendCurrentCellDataNum(3, 1, -3);
        NativeExports.SendCurrentCellDataNum(4, 1, 4u);
        NativeExports.SetCurrentCellColor(1, 1, 3);
        NativeExports.SetCurrentCellAlignment(1, 1, -4108);
        // The assertions show the four border values map to left, top, right and bottom in that
        // order.
        NativeExports.SetCurrentCellBorders(1, 1, 1, 0, -4119, 0);
        NativeExports.SetCurrentSheetColumnWidth(1, 20);
        NativeExports.SetHasGridLines(false);
        NativeExports.CloseExcel(true);

        IXLWorksheet sheet = new XLWorkbook(path).Worksheet("Cells");
        Assert.Equal(XLDataType.Text, sheet.Cell(1, 1).DataType);
        Assert.Equal(new[] { 2.5, -3, 4 }, new[] { 2, 3, 4 }.Select(col => sheet.Cell(1, col).GetDouble()));
        Assert.Equal(System.Drawing.Color.Red.ToArgb(), sheet.Cell(1, 1).Style.Fill.BackgroundColor.Color.ToArgb());
        Assert.Equal(XLAlignmentHorizontalValues.Center, sheet.Cell(1, 1).Style.Alignment.Horizontal);
        IXLBorder border = sheet.Cell(1, 1).Style.Border;
        Assert.Equal(new[] { XLBorderStyleValues.Thin, XLBorderStyleValues.None, XLBorderStyleValues.Double, XLBorderStyleValues.None },
            new[] { border.LeftBorder, border.TopBorder, border.RightBorder, border.BottomBorder });
        Assert.Equal(20, sheet.Column(1).Width);
        Assert.False(sheet.ShowGridLines);
    }

    [Fact]
    public void AppendDataWritesBelowTheRowsThereAndGeneralClearsNumberFormats()
    {
        string path = NewBook(book =>
        {
            IXLWorksheet log = book.AddWorksheet("Log");
            log.Cell(1, 1).Value = "a";
            log.Cell(2, 2).Value = 2;
            log.Cell(2, 2).Style.NumberFormat.Format = "0.00";
            // This cell lies outside the first two columns, so it does not count when the last
            // used row is found.
            log.Cell(3, 5).Value = "beyond the columns";
        });
        Assert.True(Open(path, "Log"));
        // Looking only at the first two columns, the last used row is 2, so append mode shifts
        // writes down by 2: cell (1, 1) lands in row 3.
        Assert.Equal(2, NativeExports.SetAppendData(2));
        NativeExports.SendCurrentCellDataNum(1, 1, 9);
        NativeExports.SetAllCellsToGeneral();
        NativeExports.CloseExcel(true);
        NativeExports.SetSheetOffsets(0, 0);

        IXLWorksheet sheet = new XLWorkbook(path).Worksheet("Log");
        Assert.Equal(9, sheet.Cell(3, 1).GetDouble());
        // The "0.00" format set in the fixture is replaced.
        Assert.Equal("General", sheet.Cell(2, 2).Style.NumberFormat.Format);
    }

    [Fact]
    public void SheetsAreListedAndAMissingSheetOrFileIsReported()
    {
        string path = NewBook(book =>
        {
            book.AddWorksheet("First");
            book.AddWorksheet("Second");
        });
        fixed (char* file = path)
        {
            // Sheet names come back comma-joined in workbook order.
            Assert.Equal("First,Second", new string(NativeExports.GetWorkbookSheets(file)));
        }
        Assert.False(Open(path, "Third"));
        // A failed open returns false and leaves a message naming the missing sheet.
        Assert.Contains("Third", new string(NativeExports.LastException()));
        Assert.False(Open(path + ".missing", "First"));
        Assert.NotEqual("", new string(NativeExports.LastException()));
        NativeExports.DisconnectExcel(true);
    }

    [Fact]
    public void NewWorkbookIsShownAndPrinted()
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Assert.True(NativeExports.OpenNewWorkbook());
        NativeExports.SendCurrentCellDataNum(2, 1, 5);
        NativeExports.ShowExcel();
        NativeExports.PrintSheet();
        NativeExports.DisconnectExcel(true);
        Console.SetOut(console);
        // Expects exactly two lines: the new workbook's name, then the one value written to it.
        Assert.Matches("^Book\\d+\r?\n5\r?\n$", output.ToString());
    }

    [Fact]
    public void HiroxImageIsTakenOnlyWhileConnected()
    {
        string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        fixed (char* path = image)
        {
            Assert.False(NativeExports.Hirox_GetImage(path));
            NativeExports.Hirox_Connect(null);
            Assert.True(NativeExports.Hirox_GetImage(path));
            NativeExports.Hirox_Cleanup();
            Assert.False(NativeExports.Hirox_GetImage(path));
        }
        // The file starts with the PNG signature bytes, proving a real image was written during
        // the connected call.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(image).Take(4));
    }
}
