/*
 * Each method passes its raw pointers and plain values straight through, with no checks or
 * conversion. Calls go to HiroxConnection for the SDK link, to DoExcel for workbook and cell
 * operations, or to DoManager's static IsExcel flag. No state is kept here. Any required call
 * order, and the handling of null pointers, belong to the methods being called.
 */
using ManagedDll;

internal static unsafe class NativeExports
{
	internal static void Hirox_Connect(HWND__* hwnd)
	{
		HiroxConnection.ConnectToHirox(hwnd);
	}

	internal static bool Hirox_GetImage(char* str)
	{
		return HiroxConnection.GetImageFromHirox(str);
	}

	internal static void Hirox_Cleanup()
	{
		HiroxConnection.Cleanup();
	}

	internal static void ShowMessageBox(int* value)
	{
		DoExcel.ShowCSharpMessageBox(value);
	}

	/// <summary>
	/// updateCopy stays an int and both strings stay raw char pointers; DoExcel receives them
	/// unconverted.
	/// </summary>
	internal static bool OpenExistingWorkbook(char* fileNameAndPath, int updateCopy, char* sheetName)
	{
		return DoExcel.OpenExistingWorkbook(fileNameAndPath, updateCopy, sheetName);
	}

	internal static bool OpenNewWorkbook()
	{
		return DoExcel.OpenNewWorkbook();
	}

	internal static void ShowExcel()
	{
		DoExcel.ShowExcel();
	}

	internal static void PrintSheet()
	{
		DoExcel.PrintSheet();
	}

	internal static void CloseExcel(bool save)
	{
		DoExcel.CloseExcel(save);
	}

	internal static void DisconnectExcel(bool close)
	{
		DoExcel.DisconnectExcel(close);
	}

	/// <summary>
	/// The returned char pointer comes from DoExcel unchanged, so who owns or frees that buffer is
	/// decided there; LastException below works the same way.
	/// </summary>
	internal static char* GetWorkbookSheets(char* fileNameAndPath)
	{
		return DoExcel.GetWorkbookSheets(fileNameAndPath);
	}

	internal static char* LastException()
	{
		return DoExcel.LastException();
	}

	internal static void SetSheetOffsets(int colOfs, int rowOfs)
	{
		DoExcel.SetSheetOffsets(colOfs, rowOfs);
	}

	internal static void SetCurrentSheetColumnWidth(int colNo, int columnWidth)
	{
		DoExcel.SetCurrentSheetColumnWidth(colNo, columnWidth);
	}

	internal static void SetCurrentCellBorders(int colNo, int rowNo, int left, int top, int right, int bottom)
	{
		DoExcel.SetCurrentCellBorders(colNo, rowNo, left, top, right, bottom);
	}

	internal static void SetAllCellsToGeneral()
	{
		DoExcel.SetAllCellsToGeneral();
	}

	internal static void SendCellDataAlignmentBorders(int colNo, int rowNo, char* data, MxExcelCellData* cdata, int count)
	{
		DoExcel.SendCellDataAlignmentBorders(colNo, rowNo, data, cdata, count);
	}

	/// <summary>
	/// Calls DoExcel.Update rather than a method of the same name, so trace Update when following
	/// this entry.
	/// </summary>
	internal static void UpdateExcelSheet(bool hasHeader)
	{
		DoExcel.Update(hasHeader);
	}

	/// <summary>
	/// Forwards to DoExcel.SetupRowTable, whose name differs from this entry's.
	/// </summary>
	internal static void SetupExcelTable(int count)
	{
		DoExcel.SetupRowTable(count);
	}

	internal static void SetDateCol(int count)
	{
		DoExcel.SetDateCol(count);
	}

	internal static void SetTimeCol(int count)
	{
		DoExcel.SetTimeCol(count);
	}

	internal static void SendCurrentCellDataStr(int colNo, int rowNo, char* data)
	{
		DoExcel.SendCurrentCellDataStr(colNo, rowNo, data);
	}

	/// <summary>
	/// The three SendCurrentCellDataNum overloads differ only in value type. Each passes its value
	/// on with that static type, so the caller's numeric type picks the DoExcel overload.
	/// </summary>
	internal static void SendCurrentCellDataNum(int colNo, int rowNo, uint data)
	{
		DoExcel.SendCurrentCellDataNum(colNo, rowNo, data);
	}

	internal static void SendCurrentCellDataNum(int colNo, int rowNo, int data)
	{
		DoExcel.SendCurrentCellDataNum(colNo, rowNo, data);
	}

	internal static void SendCurrentCellDataNum(int colNo, int rowNo, double data)
	{
		DoExcel.SendCurrentCellDataNum(colNo, rowNo, data);
	}

	internal static void SetCurrentCellColor(int colNo, int rowNo, int colorNum)
	{
		DoExcel.SetCurrentCellColor(colNo, rowNo, colorNum);
	}

	internal static void SetCurrentCellAlignment(int colNo, int rowNo, int alignment)
	{
		DoExcel.SetCurrentCellAlignment(colNo, rowNo, alignment);
	}

	internal static void SetHasGridLines(bool state)
	{
		DoExcel.SetHasGridLines(state);
	}

	internal static int SetAppendData(int maxColNo)
	{
		return DoExcel.SetAppendData(maxColNo);
	}

	/// <summary>
	/// Writes DoManager.IsExcel directly, replacing its initial true. Because the field is static,
	/// the value is shared by every caller.
	/// </summary>
	internal static void SetIsExcel(bool state)
	{
		DoManager.IsExcel = state;
	}
}
