/*
 * P/Invoke bindings to Mpr.dll for network connections: look up the remote name behind a local
 * device, add a connection described by NETRESOURCE, and cancel a connection.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace CyviNo.Win32
{
	public static class Mpr
	{
		/// <summary>
		/// length is counted in characters; if remoteName is too small, the call fails and length
		/// receives the size needed.
		/// </summary>
		[DllImport("Mpr.dll", CharSet = CharSet.Unicode)]
		public static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

		public const int RESOURCETYPE_DISK = 1;

		/// <summary>
		/// Declared as a class, so it marshals by reference as the pointer the native call expects.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public class NETRESOURCE
		{
			public int dwScope;
			public int dwType;
			public int dwDisplayType;
			public int dwUsage;
			public string lpLocalName;
			public string lpRemoteName;
			public string lpComment;
			public string lpProvider;
		}

		/// <summary>
		/// Connects a network resource with the given credentials; returns a Win32 error code.
		/// </summary>
		[DllImport("Mpr.dll", CharSet = CharSet.Unicode)]
		public static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

		[DllImport("Mpr.dll", CharSet = CharSet.Unicode)]
		public static extern int WNetCancelConnection2(string name, int flags, bool force);
	}
}
