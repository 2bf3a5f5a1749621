/*
 * Mpr.dll WNetGetConnection import: fills remoteName with a local device's network name; length
 * carries the buffer size.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace CyviNo.Win32 {
	public static class Mpr {
		[DllImport("Mpr.dll", CharSet = CharSet.Unicode)]
		public static extern int WNetGetConnection(
		   [MarshalAs(UnmanagedType.LPTStr)] string localName,
		   [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder remoteName,
		   ref int length);
	}
}
