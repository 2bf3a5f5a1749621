/*
 * Declares the user32 IsWindow import, which reports whether a handle identifies an existing
 * window.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace CyviNo.Win32
{
	public class User32
	{
		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool IsWindow(IntPtr hWnd);
	}
}
