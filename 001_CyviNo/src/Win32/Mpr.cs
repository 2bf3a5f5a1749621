using System.Text;
using System.Runtime.InteropServices;

namespace CyviNo.Win32
{
	/// <summary>
	/// P/Invoke wrapper for Mpr.dll, used to look up network drive mappings.
	/// </summary>
	public static class Mpr
	{
		/// <summary>
		/// Returns a Win32 error code; length is in characters, is updated by the call, and must
		/// match the capacity of remoteName.
		/// </summary>
		[DllImport("Mpr.dll", CharSet = CharSet.Unicode)]
		public static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);
	}
}
