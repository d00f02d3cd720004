using System.Runtime.InteropServices;

/// <summary>
/// The native window handle's type, as windows.h declares it.
/// </summary>
public struct HWND__
{
	public int unused;
}

/// <summary>
/// One table cell's alignment and its left, top, right and bottom line styles.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MxExcelCellData
{
	public int alignment;
	public int left;
	public int top;
	public int right;
	public int bottom;
}
