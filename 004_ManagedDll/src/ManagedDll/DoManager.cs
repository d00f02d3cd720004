/*
 * Holds IsExcel, a static flag shared by all callers, initially true.
 */
namespace ManagedDll
{
	public class DoManager
	{
		public DoManager() { }
		public static bool IsExcel = true;
	}
}
