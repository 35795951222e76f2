/*
 * HRESULT status codes for the launcher; S_OK keeps its default of zero.
 */
namespace JetBrains.Launcher
{
	public static class Constants
	{
		public static readonly uint E_FAIL = 2147500037u;
		public static readonly uint E_INVALIDARG = 2147942487u;
		public static readonly uint S_OK;
	}
}
