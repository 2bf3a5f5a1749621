/*
 * Declares P/Invoke signatures for kernel32 functions that cover process and thread error modes,
 * console attachment, standard handles, file enumeration and system message lookup, along with the
 * flag, enum and struct types they take. Kernel32_NET.FormatMessage wraps the raw FormatMessage
 * import. It asks the system message table for the text of an error code, and if that call fails
 * it calls itself with the last Win32 error to describe why formatting failed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace CyviNo.Win32
{

	public static class MinWinDef
	{
		public static int MAX_PATH = 260;
	}

	public class Kernel32
	{
		public const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
		public const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

		[Flags]
		public enum ErrorModes : uint
		{
			SYSTEM_DEFAULT = 0x0,
			SEM_FAILCRITICALERRORS = 0x0001,
			SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
			SEM_NOGPFAULTERRORBOX = 0x0002,
			SEM_NOOPENFILEERRORBOX = 0x8000
		}


		[DllImport("Kernel32.dll")]
		public static extern ErrorModes GetErrorMode();

		[DllImport("Kernel32.dll")]
		public static extern uint SetErrorMode(ErrorModes uMode);

		/// <summary>
		/// SetLastError is false here, so Marshal.GetLastWin32Error does not reflect this call. The
		/// thread's previous mode comes back through lpOldMode.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError = false)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetThreadErrorMode(ErrorModes dwNewMode, out ErrorModes lpOldMode);


		[DllImportAttribute("Kernel32.dll", SetLastError = true)]
		public static extern bool AllocConsole();

		[DllImport("Kernel32.dll", SetLastError = true)]
		[return: MarshalAsAttribute(UnmanagedType.Bool)]
		public static extern bool AttachConsole(int dwProcessId);

		[DllImport("Kernel32.dll", SetLastError = true)]
		public static extern IntPtr GetConsoleWindow();

		[DllImport("Kernel32.dll", SetLastError = true)]
		[return: MarshalAsAttribute(UnmanagedType.Bool)]
		public static extern bool FreeConsole();


		public enum StandardHandle : uint
		{
			/// <summary>
			/// The negative identifiers are stored as their 32-bit two's-complement pattern so that
			/// the enum can be uint-based and match the DWORD parameter; -10 becomes 0xFFFFFFF6.
			/// </summary>
			Input = unchecked((uint)-10),
			Output = unchecked((uint)-11),
			Error = unchecked((uint)-12),
		}

		public enum FileType : uint
		{
			Unknown = 0x0000,
			Disk = 0x0001,
			Char = 0x0002,
			Pipe = 0x0003
		}


		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr GetStdHandle(StandardHandle nStdHandle);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAsAttribute(UnmanagedType.Bool)]
		public static extern bool SetStdHandle(StandardHandle nStdHandle, IntPtr handle);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern FileType GetFileType(IntPtr handle);


		/// <summary>
		/// FindFirstFile and FindNextFile fill this through their ref parameter. The file name
		/// fields are fixed inline character buffers of 260 and 14, as the native layout requires.
		/// </summary>
		public struct WIN32_FIND_DATA
		{
			public FileAttributes dwFileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
			/// <summary>
			/// The file size is split into two 32-bit halves: size = (nFileSizeHigh &lt;&lt; 32) |
			/// nFileSizeLow, so high 1 and low 0 give 4294967296 bytes.
			/// </summary>
			public UInt32 nFileSizeHigh;
			public UInt32 nFileSizeLow;
			public UInt32 dwReserved0;
			public UInt32 dwReserved1;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string cFileName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
			public string cAlternateFileName;
			public uint dwFileType;
			public uint dwCreatorType;
			public ushort wFindFlags;
		}

		public struct WIN32_FIND_FILETIME
		{
			public uint dwLowDateTime;
			public uint dwHighDateTime;
		}


		/// <summary>
		/// The returned search handle is passed to FindNextFile for further matches and is released
		/// with FindClose.
		/// </summary>
		[DllImportAttribute("kernel32.dll", SetLastError = true)]
		public static extern IntPtr FindFirstFile(string lpFileName, [InAttribute, OutAttribute] ref WIN32_FIND_DATA lpFindFileData);

		[DllImportAttribute("kernel32.dll", SetLastError = true)]
		[return: MarshalAsAttribute(UnmanagedType.Bool)]
		public static extern bool FindNextFile(IntPtr hFindFile, [InAttribute, OutAttribute] ref WIN32_FIND_DATA lpFindFileData);

		[DllImportAttribute("kernel32.dll", SetLastError = true)]
		[return: MarshalAsAttribute(UnmanagedType.Bool)]
		public static extern bool FindClose(IntPtr hFindFile);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern uint FormatMessage(uint dwFlags, IntPtr lpSource, uint dwMessageId, IntPtr dwLanguageId, StringBuilder lpBuffer, uint nSize, IntPtr Arguments);


		[DllImport("kernel32.dll")]
		public static extern void SetLastError(uint dwErrCode);
	}

	class Kernel32_NET
	{
		public static string FormatMessage(uint errorCode)
		{
			StringBuilder message = new StringBuilder();
			// Capacity is also passed as nSize, so the native call writes at most 256 characters
			// into the builder.
			message.Capacity = 256;

			// Get the system message text describing the error code.
			uint result = Kernel32.FormatMessage(Kernel32.FORMAT_MESSAGE_FROM_SYSTEM | Kernel32.FORMAT_MESSAGE_IGNORE_INSERTS,
				IntPtr.Zero, errorCode, IntPtr.Zero, message, (uint)message.Capacity, IntPtr.Zero);


			// FormatMessage returns the number of characters written, so zero means the lookup
			// failed.
			if (result == 0)
			{
				// This works because the import is declared with SetLastError = true, which lets
				// GetLastWin32Error report the error that FormatMessage itself left.
				return "Error Formatting Win32 Error Message: " + FormatMessage((uint)Marshal.GetLastWin32Error());
			}

			return message.ToString();
		}
	}
}
