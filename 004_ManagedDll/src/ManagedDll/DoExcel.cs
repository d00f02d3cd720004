/*
 * Exposes Excel workbook operations to native callers as static methods. Each one turns
 * null-terminated UTF-16 `char*` arguments into managed strings and forwards the call to
 * `ManagedClass`. Bools are marshalled as single bytes in both directions. Strings sent back are
 * copied into unmanaged memory that the native caller then owns.
 */
using ManagedCSharp;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

namespace ManagedDll
{
    public class DoExcel
    {
    /// <summary>
    /// `U1` marshals the result as a one-byte bool instead of the default four-byte Win32 BOOL, so
    /// the native side must declare a one-byte return.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool OpenExistingWorkbook(char* fileNameAndPath, int updateCopy, char* sheetName)
    {
      // `new string(char*)` copies up to the first null character, and a null pointer yields an
      // empty string.
      string path = new string(fileNameAndPath);
      string sheet = new string(sheetName);
      // `path` and `sheet` are local copies, so anything `ManagedClass` writes through `ref` never
      // reaches the native buffers.
      return ManagedClass.OpenExistingWorkbook(ref path, updateCopy, ref sheet);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool OpenNewWorkbook()
    {
      return ManagedClass.OpenNewWorkbook();
    }

    public static unsafe char* GetWorkbookSheets(char* fileNameAndPath)
    {
      string path = new string(fileNameAndPath);
      // `StringToHGlobalUni` allocates a null-terminated copy with `AllocHGlobal`, and nothing
      // here releases it. The caller must free each returned pointer, for example with
      // `Marshal.FreeHGlobal`.
      return (char*) Marshal.StringToHGlobalUni(ManagedClass.GetWorkbookSheets(ref path)).ToPointer();
    }

    public static unsafe char* LastException()
    {
      return (char*) Marshal.StringToHGlobalUni(ManagedClass.LastException()).ToPointer();
    }

    public static void SetCurrentSheetColumnWidth(int colNo, int columnWidth)
    {
      ManagedClass.SetCurrentSheetColumnWidth(colNo, columnWidth);
    }

    public static void SetAllCellsToGeneral()
    {
      ManagedClass.SetAllCellsToGeneral();
    }

    /// <summary>
    /// Only `hasHeader` crosses the boundary; any buffered cell data is held on the managed side.
    /// </summary>
    public static void Update([MarshalAs(UnmanagedType.U1)] bool hasHeader)
    {
      ManagedClass.SendBuffer(hasHeader);
    }

    public static unsafe void ShowCSharpMessageBox(int* value)
    {
      // Dereferences `value` without a check, so the pointer must be valid.
      MessageBox.Show((*value).ToString());
    }

    public static unsafe void SendCellDataAlignmentBorders(int colNo, int rowNo, char* data, MxExcelCellData* cdata, int count)
    {
      string text = new string(data);
      // The cell-data array is passed on untyped as `IntPtr` together with `count`, and this
      // method neither reads nor copies the structs.
      ManagedClass.SendCellDataAlignmentBorders(colNo, rowNo, ref text, (IntPtr) cdata, count);
    }

    public static void SetTimeCol(int tc)
    {
      ManagedClass.SetTimeCol(tc);
    }

    public static void SetDateCol(int dc)
    {
      ManagedClass.SetDateCol(dc);
    }

    public static void SetupRowTable(int rowCount)
    {
      ManagedClass.SetupTable(rowCount);
    }

    public static unsafe void SendCurrentCellDataStr(int colNo, int rowNo, char* data)
    {
      string text = new string(data);
      ManagedClass.SendCurrentCellDataStr(colNo, rowNo, ref text);
    }

    /// <summary>
    /// The int, uint and double overloads each pass `ref` to their own parameter copy, so writes by
    /// the callee are lost.
    /// </summary>
    public static void SendCurrentCellDataNum(int colNo, int rowNo, double data)
    {
      ManagedClass.SendCurrentCellDataNum(colNo, rowNo, ref data);
    }

    public static void SendCurrentCellDataNum(int colNo, int rowNo, int data)
    {
      ManagedClass.SendCurrentCellDataNum(colNo, rowNo, ref data);
    }

    public static void SendCurrentCellDataNum(int colNo, int rowNo, uint data)
    {
      ManagedClass.SendCurrentCellDataNum(colNo, rowNo, ref data);
    }

    public static void SetCurrentCellColor(int colNo, int rowNo, int colorNum)
    {
      ManagedClass.SetCurrentCellColor(colNo, rowNo, colorNum);
    }

    public static void SetCurrentCellAlignment(int colNo, int rowNo, int alignment)
    {
      ManagedClass.SetCurrentCellAlignment(colNo, rowNo, alignment);
    }

    public static void SetCurrentCellBorders(
      int colNo,
      int rowNo,
      int left,
      int top,
      int right,
      int bottom)
    {
      ManagedClass.SetCurrentCellBorders(colNo, rowNo, left, top, right, bottom);
    }

    public static void SetHasGridLines([MarshalAs(UnmanagedType.U1)] bool state)
    {
      ManagedClass.SetHasGridLines(state);
    }

    public static void SetSheetOffsets(int colOfs, int rowOfs)
    {
      ManagedClass.SetSheetOffsets(colOfs, rowOfs);
    }

    public static int SetAppendData(int maxColNo)
    {
      return ManagedClass.SetAppendData(maxColNo);
    }

    public static void ShowExcel()
    {
      ManagedClass.ShowExcel();
    }

    public static void PrintSheet()
    {
      ManagedClass.PrintSheet();
    }

    /// <summary>
    /// `save` is read as one byte, matching a native bool.
    /// </summary>
    public static void CloseExcel([MarshalAs(UnmanagedType.U1)] bool save)
    {
      ManagedClass.CloseExcel(save);
    }

    public static void DisconnectExcel([MarshalAs(UnmanagedType.U1)] bool close)
    {
      ManagedClass.DisconnectExcel(close);
    }
  }
}
