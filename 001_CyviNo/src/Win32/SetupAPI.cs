/*
 * Declares setupapi.dll imports for opening, reading, enumerating and verifying INF files, plus
 * the structures those calls fill, and adds a managed wrapper class. SetupAPI_NET.GetLastError
 * turns the thread's last Win32 error into an HRESULT through WinError.HRESULT_FROM_SETUPAPI.
 * SetupGetInfInformation_NET uses the two-call pattern: it first queries with no buffer to learn
 * the required size, then allocates unmanaged memory and fetches the data. It then copies the
 * fixed header and the variable-length trailing bytes into a managed SP_INF_INFORMATION and frees
 * the buffer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace CyviNo.Win32
{
	// http://www.codeproject.com/csharp/setupapi.asp
	// http://cvs.pgadmin.org/cgi-bin/viewcvs.cgi/*checkout*/pgadmin4/runtime/InstallDriver.cs?rev=1.5

	internal class SetupAPI
	{
		/// <summary>
		/// This has to be a const because the SizeConst attribute arguments below need compile-time
		/// constants, and the static field MinWinDef.MAX_PATH cannot be used there.
		/// </summary>
		public const int MAX_PATH = 260;
		/// <summary>
		/// Sets the size of the inline string fields in SP_DRVINFO_DATA.
		/// </summary>
		public const int LINE_LEN = 256; // Windows 95/98/Me
		/// <summary>
		/// Passed as SearchControl so that the INF path is used exactly as given.
		/// </summary>
		public const int INFINFO_INF_NAME_IS_ABSOLUTE = 2;

		#region device setup https://msdn.microsoft.com/en-us/library/windows/hardware/ff549520(v=vs.85).aspx
		/// <summary>
		/// These plain int copies of the INF styles can be passed straight to SetupOpenInfFile's
		/// uint InfStyle parameter. The private enum below repeats the same values.
		/// </summary>
		public const int INF_STYLE_NONE = 0;
		public const int INF_STYLE_OLDNT = 1;
		public const int INF_STYLE_WIN4 = 2;

		/// <summary> An enumerated type that identifies the type and contents of an INF file. </summary>
		private enum INF_STYLES : int
		{
			INF_STYLE_NONE = 0x00000000, // Null INF
			INF_STYLE_OLDNT = 0x00000001, // Legacy INF
			INF_STYLE_WIN4 = 0x00000002  // Windows 95-style INF
		};
		#endregion
		#region INF File Verification https://msdn.microsoft.com/en-us/library/windows/hardware/dn408354(v=vs.85).aspx
		/// <summary>
		/// These are bit flags and may be combined, for example DIGCF_PRESENT | DIGCF_ALLCLASSES =
		/// 0x6.
		/// </summary>
		[Flags]
		public enum DIGCF_Types : uint
		{
			DIGCF_DEFAULT = 0x00000001,
			DIGCF_PRESENT = 0x00000002,
			DIGCF_ALLCLASSES = 0x00000004,
			DIGCF_PROFILE = 0x00000008,
			DIGCF_DEVICEINTERFACE = 0x00000010
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SP_DRVINFO_DATA
		{
			/// <summary>
			/// By SetupAPI convention the caller sets cbSize to the marshalled size of the struct
			/// before passing it in.
			/// </summary>
			public uint cbSize;
			public uint DriverType;
			public IntPtr Reserved;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = LINE_LEN)]
			public string Description;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = LINE_LEN)]
			public string MfgName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = LINE_LEN)]
			public string ProviderName;
			public System.Runtime.InteropServices.ComTypes.FILETIME driverDate;
			public ulong DriverVersion;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SP_DEVINFO_DATA
		{
			/// <summary>
			/// As with the other SP_ structures, cbSize must hold the struct size before a call.
			/// </summary>
			public uint cbSize;
			public Guid ClassGuid;
			public uint DevInst;
			public IntPtr Reserved;
		}

		/// <summary>
		/// SetupFindFirstLine or SetupGetLineByIndex fill this in. It is then passed by ref to
		/// SetupGetLineText, SetupGetStringField and SetupGetFieldCount to address one INF line,
		/// and callers treat its fields as opaque.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct INFCONTEXT
		{
			public IntPtr Inf;
			public IntPtr CurrentInf;
			public uint Section;
			public uint Line;
		}

		// device setup https://msdn.microsoft.com/en-us/library/windows/hardware/ff549520(v=vs.85).aspx
		// https://msdn.microsoft.com/en-us/library/windows/hardware/ff552347(v=vs.85).aspx
		// https://msdn.microsoft.com/en-us/library/windows/hardware/ff544367(v=vs.85).aspx
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SP_INF_INFORMATION
		{
			public int InfStyle;
			public int InfCount;

			/// <summary>
			/// The length of 1 only satisfies marshalling. SetupGetInfInformation_NET replaces this
			/// array with every byte that follows the 8-byte header.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
			public byte[] VersionData;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SP_INF_SIGNER_INFO
		{
			public uint cbSize;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public string CatalogFile;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public string DigitalSigner;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public string DigitalSignerVersion;
		}

		/// <summary>
		/// With explicit layout, Reserved and Flags share offset 18, so the same two bytes can be
		/// read under either name.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
		public struct SP_ALTPLATFORM_INFO_V2
		{
			[FieldOffset(0)]
			public uint cbSize;
			[FieldOffset(4)]
			public uint Platform;
			[FieldOffset(8)]
			public uint MajorVersion;
			[FieldOffset(12)]
			public uint MinorVerson;
			[FieldOffset(16)]
			public ushort ProcessorArchitecture;
			[FieldOffset(18)]
			public ushort Reserved;
			[FieldOffset(18)]
			public ushort Flags;
			[FieldOffset(20)]
			public uint FirstValidatedMajorVersion;
			[FieldOffset(24)]
			public uint FirstValidatedMinorVersion;
		}

		/// <summary>
		/// Both codes have the top three bits set, which is the pattern HRESULT_FROM_SETUPAPI tests
		/// to map them to facility 15.
		/// </summary>
		public const uint ERROR_AUTHENTICODE_TRUSTED_PUBLISHER = 0xE0000241;
		public const uint ERROR_AUTHENTICODE_TRUST_NOT_ESTABLISHED = 0xE0000242;
		#endregion


		#region Import functions
		#region INF File Services https://msdn.microsoft.com/en-us/library/windows/hardware/ff549813(v=vs.85).aspx
		/// <summary>
		/// If ReturnBuffer is IntPtr.Zero and ReturnBufferSize is 0, the call only reports the
		/// needed byte count in RequiredSize.
		/// </summary>
		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool SetupGetInfInformation(string InfSpec, uint SearchControl, IntPtr ReturnBuffer, uint ReturnBufferSize, ref uint RequiredSize);
		/*parameters
		InfSpec - LPCTSTR - string
		SearchControl - DWORD - uint32
		ReturnBuffer - PSP_INF_INFORMATION - IntPtr to struct
		ReturnBufferSize - DWORD - uint32
		RequiredSize - PDWORD - ref uint32

		return value BOOL - bool
		*/

		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool SetupQueryInfFileInformation(IntPtr InfInformation, uint InfIndex, IntPtr ReturnBuffer, uint ReturnBufferSize, ref uint RequiredSize);

		/// <summary>
		/// The returned INF handle is what the enumeration and line functions take, and it is
		/// released with SetupCloseInfFile.
		/// </summary>
		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern IntPtr SetupOpenInfFile(string FileName, IntPtr InfClass, uint InfStyle, IntPtr ErrorLine);

		[DllImport("setupapi.dll", SetLastError = false, CharSet = CharSet.Unicode)]
		public static extern void SetupCloseInfFile(IntPtr InfHandle);

		/// <summary>
		/// Index counts sections from 0. SizeNeeded reports the buffer length the section name
		/// needs.
		/// </summary>
		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool SetupEnumInfSections(IntPtr InfHandle, uint Index, StringBuilder Buffer, uint Size, out uint SizeNeeded);

		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int SetupGetLineCount(IntPtr InfHandle, string Section);

		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool SetupGetLineByIndex(IntPtr InfHandle, string Section, uint Index, out INFCONTEXT Context);

		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool SetupGetLineText(
			ref INFCONTEXT Context,
			IntPtr InfHandle,
			string Section,
			string Key,
			StringBuilder ReturnBuffer,
			uint ReturnBufferSize,
			IntPtr RequiredSize);

		/// <summary>
		/// This overload lets IntPtr.Zero be passed for Section and Key, so the text is read from
		/// the line that Context already points at.
		/// </summary>
		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool SetupGetLineText(
			ref INFCONTEXT Context,
			IntPtr InfHandle,
			IntPtr Section,
			IntPtr Key,
			StringBuilder ReturnBuffer,
			uint ReturnBufferSize,
			IntPtr RequiredSize);

		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool SetupFindFirstLine(IntPtr InfHandle, string Section, string Key, ref INFCONTEXT Context);

		/// <summary>
		/// Field 0 is the line's key, and fields 1 and up are its values.
		/// </summary>
		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool SetupGetStringField(
			ref INFCONTEXT Context,
			uint FieldIndex,
			StringBuilder ReturnBuffer,
			uint ReturnBufferSize,
			IntPtr RequiredSize);

		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern uint SetupGetFieldCount(ref INFCONTEXT Context);
		#endregion
		#region INF File Verification https://msdn.microsoft.com/en-us/library/windows/hardware/dn408354(v=vs.85).aspx
		/// <summary>
		/// On failure the last Win32 error describes this call's failure.
		/// </summary>
		[DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool SetupVerifyInfFile(string FileName, IntPtr PlatformInfo, IntPtr InfSignerInfo);
		#endregion
	}
	#endregion
	#region .NET wrappers
	class SetupAPI_NET
	{
		/// <summary>
		/// Reads the thread's last Win32 error, which the SetupAPI imports record because they set
		/// SetLastError = true, and maps it to an HRESULT.
		/// </summary>
		public static uint GetLastError()
		{
			return WinError.HRESULT_FROM_SETUPAPI(Marshal.GetLastWin32Error());
		}

		public static void SetupGetInfInformation_NET(string infPath, ref SetupAPI.SP_INF_INFORMATION infInfo)
		{
			// The output is reset first, so an early return leaves InfStyle 0, InfCount 0 and
			// VersionData null.
			infInfo = new SetupAPI.SP_INF_INFORMATION();

			IntPtr infInfoBuffer = IntPtr.Zero;
			uint infInfoBufferSize = 0;
			// The first call passes no buffer and only learns the size. If it fails, a
			// Win32Exception carrying the native code is wrapped as the inner exception.
			if (SetupAPI.SetupGetInfInformation(infPath, SetupAPI.INFINFO_INF_NAME_IS_ABSOLUTE, IntPtr.Zero, 0, ref infInfoBufferSize)
				== false)
			{
				throw new Exception("Error calling SetupGetInfInformation() for required buffer size.", new Win32Exception(Marshal.GetLastWin32Error()));
			}

			try
			{
				// A zero size returns here with the reset value. The finally block still runs and
				// frees IntPtr.Zero.
				if (infInfoBufferSize == 0)
					//if size is still 0, return from function
					return;

				// Allocate global memory for buffer
				infInfoBuffer = Marshal.AllocHGlobal((int)infInfoBufferSize);

				// Now retrieve INF info
				if (SetupAPI.SetupGetInfInformation(infPath, SetupAPI.INFINFO_INF_NAME_IS_ABSOLUTE, infInfoBuffer,
						infInfoBufferSize, ref infInfoBufferSize) == false)
				{
					throw new Exception("Error calling SetupGetInfInformation() to retrieve INF information.", new Win32Exception(Marshal.GetLastWin32Error()));
				}

				// Our job is to transform what we got to a SP_INF_INFORMATION, Since SP_INF_INFORMATION contains variable length array we
				// can't just cast to it.			
				// marshal the VERSION part directly to a struct, since that information has a constant length
				infInfo.InfStyle = Marshal.ReadInt32(infInfoBuffer, 0);
				// The native buffer layout is: bytes 0 to 3 hold InfStyle, bytes 4 to 7 hold
				// InfCount, and from byte 8 on comes the version data.
				infInfo.InfCount = Marshal.ReadInt32(infInfoBuffer, 0x0004);

				// The whole buffer is copied into managed memory and then sliced past the 8-byte
				// header. For example, 100 bytes give a VersionData of 92 bytes.
				byte[] tempBuf = new byte[infInfoBufferSize];
				Marshal.Copy(infInfoBuffer, tempBuf, 0, (int)infInfoBufferSize);
				// fill InfoVersion with the data that is right after the VERSION part of the structure
				infInfo.VersionData = new byte[infInfoBufferSize - 8];
				Array.Copy(tempBuf, 8, infInfo.VersionData, 0, (int)infInfoBufferSize - 8);
			}
			finally
			{
				// release allocated buffer
				Marshal.FreeHGlobal(infInfoBuffer);
			}
		}
	}

	#endregion
}
