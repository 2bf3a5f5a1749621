/*
 * Mirrors Windows NT header constants as .NET values: product types and suite flags from OS
 * version data, error severity bits and processor architecture codes. The class only holds these
 * definitions and has no behavior.
 */
namespace CyviNo.Win32
{
	public class WinNT
	{
		public enum ProductTypes : uint
		{
			/// <summary>
			/// Only the first member is set; the next two follow as 2 and 3.
			/// </summary>
			VER_NT_WORKSTATION = 1u,
			VER_NT_DOMAINCONTROLLER,
			VER_NT_SERVER
		}

		/// <summary>
		/// Each member is a single bit. The first two are the high bits 0x80000000 and 0x40000000,
		/// and no member uses 0x10000.
		/// </summary>
		public enum SuiteMasks : uint
		{
			VER_SERVER_NT = 2147483648u,
			VER_WORKSTATION_NT = 1073741824u,
			VER_SUITE_SMALLBUSINESS = 1u,
			VER_SUITE_ENTERPRISE = 2u,
			VER_SUITE_BACKOFFICE = 4u,
			VER_SUITE_COMMUNICATIONS = 8u,
			VER_SUITE_TERMINAL = 16u,
			VER_SUITE_SMALLBUSINESS_RESTRICTED = 32u,
			VER_SUITE_EMBEDDEDNT = 64u,
			VER_SUITE_DATACENTER = 128u,
			VER_SUITE_SINGLEUSERTS = 256u,
			VER_SUITE_PERSONAL = 512u,
			VER_SUITE_BLADE = 1024u,
			VER_SUITE_EMBEDDED_RESTRICTED = 2048u,
			VER_SUITE_SECURITY_APPLIANCE = 4096u,
			VER_SUITE_STORAGE_SERVER = 8192u,
			VER_SUITE_COMPUTE_SERVER = 16384u,
			VER_SUITE_WH_SERVER = 32768u,
			VER_SUITE_MULTIUSERTS = 131072u
		}

		/// <summary>
		/// Bit 29 (0x20000000), which is set in error codes defined by applications rather than by
		/// the system.
		/// </summary>
		public const uint APPLICATION_ERROR_MASK = 536870912u;

		/// <summary>
		/// Severity occupies the top two bits of a code: 0x0, 0x40000000, 0x80000000 and
		/// 0xC0000000.
		/// </summary>
		public const uint ERROR_SEVERITY_SUCCESS = 0u;

		public const uint ERROR_SEVERITY_INFORMATIONAL = 1073741824u;

		public const uint ERROR_SEVERITY_WARNING = 2147483648u;

		public const uint ERROR_SEVERITY_ERROR = 3221225472u;

		public const uint PROCESSOR_ARCHITECTURE_INTEL = 0u;

		public const uint PROCESSOR_ARCHITECTURE_MIPS = 1u;

		public const uint PROCESSOR_ARCHITECTURE_ALPHA = 2u;

		public const uint PROCESSOR_ARCHITECTURE_PPC = 3u;

		public const uint PROCESSOR_ARCHITECTURE_SHX = 4u;

		public const uint PROCESSOR_ARCHITECTURE_ARM = 5u;

		public const uint PROCESSOR_ARCHITECTURE_IA64 = 6u;

		public const uint PROCESSOR_ARCHITECTURE_ALPHA64 = 7u;

		public const uint PROCESSOR_ARCHITECTURE_MSIL = 8u;

		public const uint PROCESSOR_ARCHITECTURE_AMD64 = 9u;

		public const uint PROCESSOR_ARCHITECTURE_IA32_ON_WIN64 = 10u;

		public const uint PROCESSOR_ARCHITECTURE_NEUTRAL = 11u;

		public const uint PROCESSOR_ARCHITECTURE_ARM64 = 12u;

		public const uint PROCESSOR_ARCHITECTURE_ARM32_ON_WIN64 = 13u;

		public const uint PROCESSOR_ARCHITECTURE_IA32_ON_ARM64 = 14u;

		/// <summary>
		/// 0xFFFF, which lies outside the consecutive 0 to 14 range above.
		/// </summary>
		public const uint PROCESSOR_ARCHITECTURE_UNKNOWN = 65535u;
	}
}
