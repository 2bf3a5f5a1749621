/*
 * Holds Win32, SetupAPI and trust error constants and converts raw error codes into HRESULT form.
 */
namespace CyviNo.Win32
{
	// https://referencesource.microsoft.com/#mscorlib/system/security/cryptography/AsnEncodedData.cs,8a925fe1b86d7bbc,references
	// http://cvs.opensuse.org/viewcvs/viewcvs.cgi/yast2-hardware-detection/yast2-hardware-detection-2.12.34/src/WinError.cs?rev=1.1;content-type=text%2Fplain

	internal class WinError
	{
		public const uint ERROR_SUCCESS = 0;
		public const uint ERROR_LINE_NOT_FOUND = 0x800F0102;
		public const uint ERROR_NO_MORE_ITEMS = 0x80070103;
		public const uint ERROR_INVALID_PARAMETER = 0x80070057;

		public const uint APPLICATION_ERROR_MASK = 0x20000000;
		public const uint ERROR_SEVERITY_ERROR = 0xC0000000;
		public const uint FACILITY_SETUPAPI = 15;
		public const uint FACILITY_WIN32 = 7;
		public const ulong TRUST_E_NOSIGNATURE = 0x800B0100;

		/// <summary>
		/// A positive code keeps its low 16 bits and gains facility 7 and the failure bit, so 5
		/// becomes 0x80070005. Zero and negative codes are returned as they are.
		/// </summary>
		public static uint HRESULT_FROM_WIN32(int errorCode)
		{
			return (uint)(errorCode > 0 ? (errorCode & 0x0000FFFF) | (FACILITY_WIN32 << 16) | 0x80000000 : errorCode);
		}

		/// <summary>
		/// If the application and error-severity bits are all set, the code is treated as a
		/// SetupAPI error and rebuilt with facility 15, so 0xE0000242 becomes 0x800F0242. Otherwise
		/// the code goes through HRESULT_FROM_WIN32.
		/// </summary>
		public static uint HRESULT_FROM_SETUPAPI(int errorCode)
		{
			return (uint)(((errorCode & (APPLICATION_ERROR_MASK | ERROR_SEVERITY_ERROR)) != (APPLICATION_ERROR_MASK | ERROR_SEVERITY_ERROR)) ? HRESULT_FROM_WIN32(errorCode) :
				((errorCode & 0x0000FFFF) | (FACILITY_SETUPAPI << 16) | 0x80000000));
		}
	}
}
