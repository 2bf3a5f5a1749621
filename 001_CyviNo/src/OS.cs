using System;
using System.Runtime.InteropServices;

namespace CyviNo
{
    /// <summary>
    /// Operating System information and helper class.
    /// Supports WinNT (NT4/2000/XP/2003/Vista/2008)/9x/Windows CE (some things are not supported in CE).
    /// </summary>
    public static class OS
    {
        #region Private Variables
        private static int _major;      // OperatingSystem.Version object is not avail. on CE
        private static int _minor;      // ditto
        private static int _servicePack;// ditto. ServicePack (i.e. SP3)
        private static int _build;      // ditto
        private static string _servicePackString;       // ditto. ServicePack name (i.e. Service Pack 2)
        private static PlatformID _platformId;  // ditto
        private static TypeID _type;            // Enum with some basic OS values
        private static string _versionString;   // user defined readable version string (i.e. Windows XP, Windows 2003 Server, etc)
        private static PlatformType _platform;  // native platform (X86, X64, IA64, etc).
        #endregion

        #region NT/2000/XP/Vista/2008 Private Vars
        // These constants are defined in VerSion.Lib, but for simplicity, I'm
        // redefining them here.  No real problem.
        private const int _VistaMajorVersionNum = 6;

        // The value of this field indicates the product suites available on the
        //system in a bitmask (i.e. 100010b - Enterprise, Blade).
        private static ProductSuiteMask _productSuiteMask;

        // The value of this field indicates what type of system this is, as in work-
        // station, server, domain controller, server for domains, etc.
        private static VerProductType _productType;

        // This is the product ID stored in the registry.  Starting with Windows 7, this
        // can be used to specifically identify what type of system (Home Premimum, Pro, etc)
        private static string _productID_reg;
        private static string _currentType_reg;
        #endregion

        #region NT/2000/XP/Vista/2008 Functions
        /// <summary>
        /// The GetProductInfo function retrieves the product type for the operating 
        /// system on the local computer, and maps the type to the product types
        /// supported by the file.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern bool GetProductInfo(
            int osMajorVersion,
            int osMinorVersion,
            int spMajorVersion,
            int spMinorVersion,
            out ProductType edition);

        #endregion

        #region 2003/Vista/2008 Private Struvtures.
        private struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Must be set to the struct's size before calling GetVersionEx; the static constructor
            /// fills it with sizeof, and a mismatched size makes the call fail and leaves the
            /// suite, product type and service pack fields at their defaults.
            /// </summary>
            public uint dwOSVersionInfoSize;
            public uint dwMajorVersion;
            public uint dwMinorVersion;
            public uint dwBuildNumber;
            public uint dwPlatformId;

            /// <summary>
            /// Fixed buffer of 128 chars inline, so the struct can be passed by ref without
            /// marshalling; it requires the unsafe context the static constructor is declared with.
            /// </summary>
            public unsafe fixed char szCSDVersion[128];

            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            /// <summary>
            /// Narrowed to ushort to match ProductSuiteMask; only the low 16 suite bits are kept.
            /// </summary>
            public ushort wSuiteMask;
            /// <summary>
            /// Holds a VerProductType value (1 workstation, 2 domain controller, 3 server); zero
            /// when GetVersionEx fails, which makes IsServer false.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Field order and widths follow the native SYSTEM_INFO layout; IntPtr and UIntPtr keep the
        /// pointer-sized fields right on both 32-bit and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_INFO
        {
            /// <summary>
            /// Compared against the PROCESSOR_ARCHITECTURE_* constants below in the static
            /// constructor; any other value maps to PlatformType.Unknown.
            /// </summary>
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

        public const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        public const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        public const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        public const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;

        /// <summary>
        /// Unknown is 0 so an unrecognised architecture or an unmatched string from
        /// PlatformTypeFromString falls back to the default value.
        /// </summary>
        public enum PlatformType
        {
            Unknown = 0,
            X86 = 1,
            X64 = 2,
            IA64 = 3
        }

        /// <summary>
        /// Marshals the native BOOL (4 bytes) as a managed bool; a false result skips filling the
        /// suite and product fields.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Bool)]
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osvi);

        [DllImport("User32.dll")]
        static extern int GetSystemMetrics(SystemMetricCode nIndex);

        /// <summary>
        /// Flags enum: several suites can be set at once, so the Is* accessors test single bits
        /// with a bitwise AND rather than equality.
        /// </summary>
        [Flags]
        private enum ProductSuiteMask : System.UInt16
        {
            VER_SUITE_SMALLBUSINESS = 0x00000001,
            VER_SUITE_ENTERPRISE = 0x00000002,
            VER_SUITE_BACKOFFICE = 0x00000004,
            VER_SUITE_TERMINAL = 0x00000010,
            VER_SUITE_SMALLBUSINESS_RESTRICTED = 0x00000020,
            VER_SUITE_EMBEDDEDNT = 0x00000040,
            VER_SUITE_DATACENTER = 0x00000080,
            VER_SUITE_SINGLEUSERTS = 0x00000100,
            VER_SUITE_PERSONAL = 0x00000200,
            VER_SUITE_BLADE = 0x00000400,
            VER_SUITE_STORAGE_SERVER = 0x00002000,
            VER_SUITE_COMPUTE_SERVER = 0x00004000,
            VER_SUITE_WH_SERVER = 0x00008000
        }

        private enum SystemMetricCode
        {
            /// <summary>
            /// Nonzero from GetSystemMetrics only on Server 2003 R2; used to append " R2" to the
            /// 5.2 version string.
            /// </summary>
            SM_SERVERR2 = 0x00000059
        }

        /// <summary>
        /// Stored as the byte wProductType cast up; a value of 0 is outside these names and counts
        /// as neither server nor workstation.
        /// </summary>
        private enum VerProductType : ushort
        {
            VER_NT_WORKSTATION = 0x00000001,
            VER_NT_DOMAIN_CONTROLLER = 0x00000002,
            VER_NT_SERVER = 0x00000003
        }

        /// <summary>
        /// Native info reports the real processor architecture even when a 32-bit process runs
        /// under WOW64, so an x86 build of this library still sees X64 on a 64-bit kernel.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);
        #endregion

        #region NT/2000/XP/Vista/2008 Public Enums  (ProductType = Ver POORLY documents this type/values!)
        /// <summary>Represents the product category (individual, enterprise, etc)
        /// for an individual version of Windows.</summary>
        /// <remarks>Values from MSDN</remarks>
        public enum ProductType : uint
        {
            Business = 6,             // (Business)  Windows Vista BUSINESS
            BusinessN = 16,           // (Business N)  Business edition of Windows Vista
            ClusterServer = 18,		// (Cluster Server) Windows Server 2008 for Itanium-based Systems
            ClusterServerV = 64,	    //(Cluster Server Hyper-V) Windows Server 2008, Datacenter
            Core = 101,		        // Home
            CoreN = 98,		        // (Core) Windows Vista HOME BASIC
            CoreCountrySpecific = 99,	    //(Core China) Windows Vista HOME BASIC CHINA
            CoreSingleLanguage = 100,	    //(Core Single) Windows Vista HOME BASIC Single Language
            DatacenterServer = 8,	    //(Datacenter) Windows Server 2008 Datacenter (full installation)
            DatacenterServerCore = 12,	    //(Datacenter (core installation)) Windows Server 2008 Datacenter (core installation)
            DataCenterServerCoreV = 39,	    //(Datacetner without Hyper-V (core)) Windows Server 2008 Datacenter without Hyper-V (core installation)
            DataCenterServerV = 37,	    //(Datacetner without Hyper-V) Windows Server 2008 Datacenter without Hyper-V (full installation)
            DataCenterEvaluation = 80,	    //(Datacenter Evaluation) Windows Server 2008 Datacenter (evaluation installation)
            Embedded = 65,		    //(Embedded x86  ) Unknown 
            Enterprise = 4,	    //(Enterprise)  Windows Vista ENTERPRISE
            EnterpriseE = 70,	    //(Enterprise E) Windows Vista ENTERPRISE E
            EnterpriseN = 27,	    //(Enterprise N) Windows Vista ENTERPRISE N
            EnterpriseEvaluation = 72,    //(Enterprise evaluation) Windows Server 2008 Enterprise (evaluation installation)
            EnterpriseServer = 10,	//(Enterprise) Windows Server 2008 Enterprise (full installation)
            EnterpriseServerCore = 14,	//(Enterprise (core installation)) Windows Serve 2008 Enterprise (core installation)
            EnterpriseServerV = 38,	    //(Enterprise without Hyper-V) Windows Server 2008 Enterprise without Hyper-V (full installation)
            EnterpriseServerCoreV = 41,	    //(Enterprise without Hyper-V (core installation)) Windows Server 2008 Enterprise without Hyper-V (core installation)
            EnterpriseServerIa64 = 15,	    //(Enterprise for Itanium-based Systems) Windows Server 2008 for Itanium-based Systems
            EssentialBusinessServerMgmt = 59,   //(Essential Server Solution Management) Windows Essential Server Solution Management
            EssentialBusinessServerAddl = 60,   //(Essential Server Solution Additional) Windows Essential Server Solution Additional
            EssentialBusinessServerMgmtSvc = 61,    //(Essential Server Solution Management SVC) Windows Essential Server Solution Management SVC
            EssentialBusinessServerAddlSvc = 62,    //(Essential Server Solution Additional SVC) Windows Essential Server Solution Additional SVC
            HomeBasic = 2,	    //(Home Basic) "Home" for early XP, Vista, 7 Home Basic
            HomeBasicN = 5,	    //(Home Basic N) Windows  Vista/7 HOME BASIC N
            HomeBasicE = 67,	    //(Home Basic E) Windows  Vista/7 HOME BASIC E
            HomePremium = 3,	    //(Home Premium) Windows Vista/7 HOME PREMIUM
            HomePremiumE = 68,	    //(Home Premium E) Windows Vista/7 HOME PREMIUM E
            HomePremiumN = 26,	    //(Home Premium N) Windows Vista/7 HOME PREMIUM N
            HomePremiumServer = 34,	    //(Home Premium Server) Windows Vista Home Premium Server   alpha only
            HomeServer = 19,	    //(Home Server) Windows Server 2008 for Windows Essential Server Solutions
            HyperVServer = 42,	    //(Hyper-V) Microsoft Hyper-V Server
            MediumBusinessServerManagement = 30,    //(Standard Management) Windows Essential Server Solution Management
            MediumBusinessServerMessaging = 32, //(Standard Additional) Windows Essential Server Solution Additional
            MediumBusinessServerSecurity = 31,  //(Standard Management SVC) Windows Essential Server Solution Management SVC
            MultipointServerStandard = 76,	    //(Multipoint Server Standard (full installation)) Windows Multipoint Server Standard (full installation)
            MultipointServerPremium = 77,	    //(Multipoint Server Premium (full installation)) Windows Multipoint Server Premium (full installation)
            Professional = 48,	            //(Professional) Windows XP PROFESSIONAL
            ProfessionalE = 69,	            //(Professional E) Windows 7 PROFESSIONAL E
            ProfessionalN = 49,	            //(Professional N) Windows Vista/7 PROFESSIONAL N
            ProfessionalWmc = 103,	        //(Professional with Media Center) Windows Vista/7 PROFESSINAL WITH MEDIA CENTER
            ServerForSmallBusiness = 24,	//(Windows Server 2008 for Windows Essential Server Solutions) Windows Server 2008 for Windows Essential Server Solutions
            ServerForSmallBusinessV = 35,	//(Windows Server 2008 without Hyper-V for Windows Essential Server Solutions) Windows Server 2008 without Hyper-V for Windows Essential Server Solutions
            SbSolutionServer = 50,	        //(SBS Standard Editions)Windows Small Business Server 2011 Essentials Premium
            SbSolutionServerEm = 54,	    //Windows Server 2008 for Windows Essential Server Solutions
            ServerForSbSolutions = 51,	    //Windows Server 2008 Standard - Essentials (no messaging)
            ServerForSbSolutionsEm = 55,    //Windows Server 2008 for Windows Essential Server Solutions without HyperV
            SmallBusinessServer = 9,	    //Windows Server 2008 (CE) Windows Server 2008 Foundation
            SmallbusinessServerPremium = 25,	//Windows Small Business Server 2011 Essentials
            SmallBusinessServerPremiumCore = 63,	//unsupported
            ServerFoundation = 33,	        //Windows Server 2008 Foundation
            SolutionEmbeddedServer = 56,	    //(Server for SB Solutions) Windows MultiPoint Server 2010
            SolutionEmbeddedServerCore = 57,    //Windows Multipoint Server 2010
            StandardServer = 7,	        //(Standard) Windows Server 2008 Standard (full installation) NOTE: Microsoft docu calls it Windows Server 2008 w/o Hyper-V
            StandardServerCore = 13,	        //Windows Server 2008 Standard (core installation)
            StandardServerV = 36,	        //Windows Server 2008 without Hyper-V Standard(full installation)
            StandardServerCoreV = 40,	        //Windows Server 2008 without Hyper-V Standard (Core installation)
            StandardServerEvaluation = 79,	    //Windows Server 2008 Standard (evaluation installation) (both core and full)
            StandardServerSolutions = 52,	    //(Essential Server Solutions) ?NOT listed in microsoft documentation!! Changes with Service Packs?!!
            StandardServerSolutionsCore = 53,   //Windows Server 2008 for Windows Essential Server Solutions without Hyper-V
            Starter = 11,	        //(Starter) Windows Vista STARTER
            StarterE = 66,	        //Windows Vista STARTER E
            StarterN = 47,	        //(Starter N) Windows Vista STARTER N
            StorageEnterpriseServer = 23,	//(Storage Server Enterprise) Windows Storage Server 2008 Enterprise
            StorageEnterpriseServerCore = 46,	//(Storage Server Enterprise (core installation)) Windows Storage Server 2008 Enterprise (core installation)
            StorageExpressServer = 20,	        //(Storage Server Express) Windows Storage Server 2008 Express
            StorageExpressServerCore = 43,	    //(Storage Server Express Core) Windows Storage Server 2008 Express (core installation)
            StorageStandardServer = 21,	        //(Storage Server Standard) Windows Storage Server 2008 Standard
            StorageStandardServerCore = 44,	        //(Storage Server Standard Core) Windows Storage Server 2008 Standard (core installation)
            StorageStandardServerEvaluation = 96,	//(Storage Server Standard Evaluation) Windows Storage Server 2008 Standard (evaluation installation)
            StorageWorkgroupServer = 22,	        //(Storage Server Workgroup) Windows Storage Server 2008 Workgroup
            StorageWorkgroupServerCore = 45,	//(Storage Server Workgroup Core) Windows Storage Server 2008 Workgroup (core installation)
            StorageWorkgroupServerEvaluation = 95,	// (Storage Server Standard Eval Core) Windows Storage Server 2008 Workgroup (evaluation installation)
            Ultimate = 1,	            //(Ultimate) "Premium"  Windows Vista ULTIMATE
            UltimateE = 71,	                //(Ultimate/Premium E) Windows 7 ULTIMATE E
            UltimateN = 28,	                //(Ultimate/Premium N) Windows Vista ULTIMATE N
            Undefined = 0,	                //(Undefined product type)
            /// <summary>
            /// Value 0xABCDABCD; uint backing is needed because it exceeds int range.
            /// </summary>
            Unlicensed = 2882382797,  // Windows in unsupported configurations
            WebServer = 17,	                //(Web Server) Windows Web Server 2008
            WebServerCore = 29	            //(Web Server) Windows Web Server 2008 (core installation)
        }
        #endregion

        #region NT/9X/CE/2003/Vista/2008 Private Enum (code representations of types of OS).
        /// <summary>Internal representation of type of Operating System.</summary>
        private enum TypeID
        {
            /// <summary>
            /// Zero means no match; IsWinNT relies on this by requiring _type &gt; 0, so the order
            /// of values below is significant for the range checks.
            /// </summary>
            OS_UNDEFINED = 0,   // it is stapled in that 0 will not be returned. Started with 1.
            OS_NT35,
            OS_NT40,
            OS_WIN95,
            OS_WIN98,
            OS_WIN98SE,
            OS_WINME,
            OS_WIN2000PRO,
            OS_WIN2000SRV,
            OS_WIN2003,
            OS_WINXP,
            OS_WINVISTA,
            OS_WIN2008,
            OS_WIN7,
            OS_WIN8,
            OS_WIN2012,
            OS_WIN8_1
        }
        #endregion

        #region Public Properties.
        #region OS Version Property Accessors
        /// <summary>Full OS Version as a string " i.e. Windows XP R2 Professional x64".  Guarenteed to match major OS types (i.e. no WindowsMe, etc).</summary>
        public static string Name { get { return _versionString; } }
        /// <summary>OS Major Version (i.e. 5 for XP)</summary> 
        public static int Major { get { return _major; } }
        /// <summary>OS Minor Version (i.e. 1 for XP).</summary> 
        public static int Minor { get { return _minor; } }
        /// <summary>OS Service Pack Level (i.e. 1 for 'Service Pack 1').</summary> 
        public static int ServicePack { get { return _servicePack; } }
        /// <summary>OS Build Number.</summary> 
        public static int Build { get { return _build; } }
        /// <summary>OS Platform type (x64 or x86).
        /// Caveat: An OS Platform can support x64 for user mode, but this property does not reveal that.
        /// It reveals if the kernel is x86 or x64.</summary>
        /// <example>R2 is actually accessed through a different notation: GetSystemMetrics(SM_SERVERR2)</example>
        public static PlatformType Platform { get { return _platform; } }
        /// <summary>OS Service Pack Name (i.e. Service Pack 2).</summary>
        public static string ServicePackName { get { return _servicePackString; } }
        #endregion

        #region OS Suite Accessors
        /// <summary>Returns true if the OS is a server or a domain controller.
        /// Client operating systems will return false.</summary> 
        public static bool IsServer
        {
            // Domain controllers count as servers; a failed GetVersionEx leaves _productType at 0,
            // which reports false.
            get
            {
                return _productType == VerProductType.VER_NT_SERVER
                        || _productType == VerProductType.VER_NT_DOMAIN_CONTROLLER;
            }
        }

        /// <summary>Returns true if the OS is a Web server edition (blade suite).</summary> 
        public static bool IsServerWeb
        {
            get
            {
                // Each suite test reads the bitmask independently; more than one can be true on
                // the same system.
                return (_productSuiteMask & ProductSuiteMask.VER_SUITE_BLADE) != 0;
            }
        }

        /// <summary>Will return true if OS is config as a "compute cluster"!  Not just cluster.</summary> 
        public static bool IsServerComputeCluster
        {
            get
            {
                return (_productSuiteMask & ProductSuiteMask.VER_SUITE_COMPUTE_SERVER) != 0;
            }
        }

        /// <summary>
        /// Will return true if OS is a server, not workstation and is Datacenter version.
        /// </summary>
        public static bool IsServerDatacenter
        {
            get { return (_productSuiteMask & ProductSuiteMask.VER_SUITE_DATACENTER) != 0; }
        }

        /// <summary>
        /// Will return true if OS is an Enterprise version.
        /// </summary>
        public static bool IsServerEnterprise
        {
            get { return (_productSuiteMask & ProductSuiteMask.VER_SUITE_ENTERPRISE) != 0; }
        }

        /// <summary>Will return true if OS is config as a "storage server"!</summary> 
        public static bool IsServerStorage
        {
            get
            {
                return (_productSuiteMask & ProductSuiteMask.VER_SUITE_STORAGE_SERVER) != 0;
            }
        }

        /// <summary>
        /// Will return true if OS is a regular home version (NOT server, not professional).
        /// Valid on XP \ XP x64 \ Vista.
        /// </summary>
        public static bool IsHome
        {
            get { return (_productSuiteMask & ProductSuiteMask.VER_SUITE_PERSONAL) != 0; }
        }

        /// <summary>
        /// Returns true if OS Platform type (x64 or x86) is 64-bit.
        /// Caveat: An OS Platform can support x64 for user mode, but this property does not reveal that.
        /// It reveals if the kernel is x86 or x64.
        /// </summary>
        /// <example>R2 is actually accessed through a different notation: GetSystemMetrics(SM_SERVERR2)</example>
        public static bool IsX64 { get { return _platform == PlatformType.X64; } }
        #endregion

        #region OS Individual Platform Accessors.
        /// <summary>Returns true if OS is Windows NT 3.5 or Windows NT 4.0.</summary>
        public static bool IsWinNT { get { return ((_type > 0) && (_type <= TypeID.OS_NT40)); } }
        /// <summary>Returns true if OS is Windows 2000 Professional.</summary> 
        public static bool IsWin2000 { get { return _type == TypeID.OS_WIN2000PRO; } }
        /// <summary>Returns true if OS is Windows XP.</summary>  
        public static bool IsWinXP { get { return _type == TypeID.OS_WINXP; } }
        /// <summary>Returns true if OS is Windows 2003.</summary> 
        public static bool IsWin2003 { get { return _type == TypeID.OS_WIN2003; } }
        /// <summary>Returns true if OS is Windows 9x (95,98,ME).</summary> 
        public static bool IsWin9X { get { return ((_type >= TypeID.OS_WIN95) && (_type <= TypeID.OS_WINME)); } }
        /// <summary>Returns true if OS is Windows Vista.</summary> 
        public static bool IsWinVista { get { return _type == TypeID.OS_WINVISTA; } }
        /// <summary>Returns true if OS is Windows 2008.</summary> 
        public static bool IsWin2008 { get { return _type == TypeID.OS_WIN2008; } }
        /// <summary>Returns true if OS is Windows 7.</summary> 
        public static bool IsWin7 { get { return _type == TypeID.OS_WIN7; } }
        /// <summary>Returns true if OS is Windows 8.</summary> 
        public static bool IsWin8 { get { return _type == TypeID.OS_WIN8; } }

        /// <summary>Returns true if OS is Windows 8.1.</summary> 
        public static bool IsWin81 { get { return _type == TypeID.OS_WIN8_1; } }

        /// <summary>Returns true if OS is Windows 2012.</summary> 
        public static bool IsWin2012 { get { return _type == TypeID.OS_WIN2012; } }
        // Windows pattern is 9x, NT, CE, 2003, Vista - hence this.
        /// <summary>Returns true if OS is Windows Vista or later (Windows 7/8/Server 2008).  IsWin2003
        /// returns FALSE if Server 2003 R2, so IsWin2003 is not a proper test if there are version
        /// specific features to use.  This property is more useful when you use it as a branch point.</summary>
        public static bool IsWinVistaOrLater { get { return _major >= _VistaMajorVersionNum; } }
        #endregion

        #region CALVENIX Support Check
        /// <summary>
        /// Only XP, Vista, 7 and 8 client systems can return true; Windows 8.1, 2012 and every
        /// other type fall through to false.
        /// </summary>
        public static bool IsSupportedByCurrentCalvenix
        {
            get
            {
                bool supported = false;
                // Uses non-short-circuit & so every operand is evaluated; the result matches &&
                // here because all operands are side-effect-free property reads.
                if (IsWinXP & (!IsHome & !IsServer & ServicePack >= 2 & !IsX64))
                {
                    // XP Professional SP2 or later, x86 only
                    supported = true;
                }
                else if (IsWinVista && !(IsHome | IsServer | IsX64))
                {
                    // Vista, neither home nor server, x86 only
                    supported = true;
                }
                else if (IsWin7 && !IsServer)
                {
                    // Server not supported
                    supported = true;
                }
                else if (IsWin8)
                {
                    // Build 8250 (Consumer Preview) and other builds below 9200 are rejected.
                    if ((!IsServer) && Build >= 9200)
                    {
                        // only RTM with build 9200 onwards.
                        supported = true;
                    }
                }
                return supported;
            }
        }
        #endregion
        #endregion

        #region Private Win2003/Vista/2008 Methods.
        /// <summary>
        /// Uses GetProductInfo function to retrieve product type code so that the edition of the OS may be determined.
        /// </summary>
        private static ProductType GetProductType(
            int osMajorVersion,
            int osMinorVersion,
            int spMajorVersion,
            int spMinorVersion)
        {
            ProductType productType = ProductType.Undefined;
            // GetProductInfo exists only from major version 6; on older systems the call is
            // skipped and Undefined is returned.
            if (Environment.OSVersion.Version.Major >= _VistaMajorVersionNum)
            {
                // Call API to get "Editions" of the current OS.
                GetProductInfo(osMajorVersion, osMinorVersion, spMajorVersion, spMinorVersion, out productType);
            }
            return productType;
        }

        /// <summary>
        /// Checks run in priority order, so a Datacenter system that also has the Enterprise bit
        /// reports " Datacenter"; with no suite bit set the result is " Standard". Each result
        /// starts with a space so it can be appended directly.
        /// </summary>
        private static string ServerTypeString()
        {
            if (IsServerDatacenter)
                return " Datacenter";
            else if (IsServerEnterprise)
                return " Enterprise";
            else if (IsServerWeb)
                return " Web";
            else if (IsServerComputeCluster)
                return " Compute Cluster";
            else if (IsServerStorage)
                return " Storage";
            else
                return " Standard";
        }

        /// <summary>
        /// Returns an empty string for x86, IA64 and Unknown so only x64 systems get a suffix.
        /// </summary>
        private static string SystemTypeString()
        {
            if (Platform == PlatformType.X64)
                return " x64";
            else
                return string.Empty;
        }

        /// <summary>
        /// Comparison is case-insensitive, e.g. "X64" and "x64" both give X64; null or any other
        /// text gives Unknown.
        /// </summary>
        public static PlatformType PlatformTypeFromString(string platformTypeString)
        {
            if (string.Compare(platformTypeString, "x86", true) == 0)
            {
                return PlatformType.X86;
            }
            else if (string.Compare(platformTypeString, "x64", true) == 0)
            {
                return PlatformType.X64;
            }
            else if (string.Compare(platformTypeString, "IA64", true) == 0)
            {
                return PlatformType.IA64;
            }
            return PlatformType.Unknown;
        }
        #endregion

        #region Static Constructor
        /// <summary>
        /// Static constructor - sets static private properties based on program initialization.
        /// </summary>
        static unsafe OS()
        {
            // Coming into this program, these properties will be fairly generic (i.e. OS version).
            // How much is possible at this level depends on the nature of the framework (i.e. mscor\[CF|Full]) is loaded.
            // best example is service packs.  Some feature are not suppporterd, like the Environment object or the OSVersion object, etc.
            _major = Environment.OSVersion.Version.Major;
            _minor = Environment.OSVersion.Version.Minor;
            _platformId = Environment.OSVersion.Platform;
            _servicePackString = Environment.OSVersion.ServicePack;
            _build = Environment.OSVersion.Version.Build;

            // I am abusing how OSVersion works (i.e. on VISTA, Major is Major, but not on Windows Server 2003), so I'm going to use this call.
            OSVERSIONINFOEX os = default(OSVERSIONINFOEX);
            // sizeof on a struct with a fixed buffer needs the unsafe context; this value is what
            // tells GetVersionEx to fill the extended fields.
            os.dwOSVersionInfoSize = (uint)sizeof(OSVERSIONINFOEX);

            // Init my own values around service pack information and suit mask info (detailed OS version info) if avail.
            if (GetVersionEx(ref os))
            {
                // These fields are read by IsServer, IsHome and the other suite accessors used
                // later in this constructor, so they must be filled before the version switch
                // below.
                _productSuiteMask = (ProductSuiteMask)os.wSuiteMask;
                _productType = (VerProductType)(os.wProductType);
                _servicePack = os.wServicePackMajor;
            }

            // Initialize internal defaults for platforms and processor arch (x64 and proc arch override)
            SYSTEM_INFO systemInfo = default(SYSTEM_INFO);
            // Must run before the version switch because SystemTypeString reads _platform while
            // building the name.
            GetNativeSystemInfo(ref systemInfo);
            switch (systemInfo.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_IA64:
                    _platform = PlatformType.IA64;
                    break;
                case PROCESSOR_ARCHITECTURE_AMD64:
                    _platform = PlatformType.X64;
                    break;
                case PROCESSOR_ARCHITECTURE_INTEL:
                    _platform = PlatformType.X86;
                    break;
                default:
                    _platform = PlatformType.Unknown;
                    break;
            }


            //
            // Setup platform specific functionality
            //
            switch (_platformId)
            {
                // Win 95/98/ME OS - No public API to detect\define. C'est la vie!
                case PlatformID.Win32Windows:
                    // Checks go from highest minor down, so 4.90 matches Millennium before the
                    // 4.10 test; 4.10 from build 2222 is the Second Edition, and anything else
                    // falls to Windows 95.
                    if (_major == 4 && _minor >= 90)
                    {
                        _versionString = "Windows Millennium Edition";
                        _type = TypeID.OS_WINME;
                    }
                    else if (_major == 4 && _minor >= 10 && _build >= 2222)
                    {
                        _versionString = "Windows 98 Second Edition";
                        _type = TypeID.OS_WIN98SE;
                    }
                    else if (_major == 4 && _minor >= 10)
                    {
                        _versionString = "Windows 98";
                        _type = TypeID.OS_WIN98;
                    }
                    else
                    {
                        _versionString = "Windows 95";
                        _type = TypeID.OS_WIN95;
                    }
                    break;

                // NT OS - WinXP and up. A few interesting dependencies
                case PlatformID.Win32NT:
                    switch (_major)
                    {
                        case 6:
                            // Minor 3 and above map to 8.1 or 2012 R2, so any later 6.x minor is
                            // reported the same way.
                            if (_minor >= 3)
                            {
                                if (IsServer)
                                {
                                    _type = TypeID.OS_WIN2012;
                                    _versionString = "Windows 2012 R2 ";
                                }
                                else
                                {
                                    _type = TypeID.OS_WIN8_1;
                                    _versionString = "Windows 8.1 ";
                                }
                                // Appends the ProductType enum name, e.g. "Windows 8.1
                                // Professional"; an unnamed code appears as its number.
                                _versionString += GetProductType(Major, Minor, ServicePack, 0).ToString();
                            }
                            else if (_minor >= 2)
                            {
                                if (IsServer)
                                {
                                    _type = TypeID.OS_WIN2012;
                                    _versionString = "Windows 2012 ";
                                }
                                else
                                {
                                    _type = TypeID.OS_WIN8;
                                    _versionString = "Windows 8 ";
                                    // Build 8250 is labelled Consumer Preview;
                                    // IsSupportedByCurrentCalvenix rejects it because it is below 9200.
                                    if (_build == 8250)
                                    {
                                        _versionString += "Consumer Preview ";
                                    }
                                }
                                _versionString += GetProductType(Major, Minor, ServicePack, 0).ToString();

                            }
                            else if (_minor >= 1)
                            {
                                if (IsServer)
                                {
                                    _type = TypeID.OS_WIN2008;
                                    _versionString = "Windows Server 2008 R2";
                                    // Server editions take their name from the suite bitmask
                                    // instead of GetProductInfo.
                                    _versionString += ServerTypeString();
                                }
                                else
                                {
                                    _type = TypeID.OS_WIN7;
                                    _versionString = "Windows 7 ";
                                    if (_build == 7000)
                                    {
                                        _versionString += "BETA ";
                                    }
                                    else if (_build == 7100)
                                    {
                                        _versionString += "RC ";
                                    }
                                    _versionString += GetProductType(Major, Minor, ServicePack, 0).ToString();
                                }
                            }
                            else
                            {
                                if (IsServer)
                                {
                                    _type = TypeID.OS_WIN2008;
                                    _versionString = "Windows Server 2008";
                                    _versionString += ServerTypeString();
                                }
                                else
                                {
                                    _versionString = "Windows Vista " + GetProductType(Major, Minor, ServicePack, 0).ToString();
                                    _type = TypeID.OS_WINVISTA;
                                }
                            }
                            // Runs for every 6.x branch, e.g. "Windows 7 Ultimate x64".
                            _versionString += SystemTypeString();
                            break;

                        case 5:
                            // 5.2 on a workstation is XP Professional x64, not a 2003 server.
                            if (_minor >= 2 && _productType != VerProductType.VER_NT_WORKSTATION)
                            {
                                _versionString = "Windows 2003 Server";
                                _type = TypeID.OS_WIN2003;
                                // Checked before IsServer so " R2" comes before the edition, e.g.
                                // "Windows 2003 Server R2 Enterprise".
                                if (GetSystemMetrics(SystemMetricCode.SM_SERVERR2) != 0)
                                    _versionString += " R2";
                                if (IsServer)
                                    _versionString += ServerTypeString();
                            }
                            else if (_minor >= 1)
                            {
                                _type = TypeID.OS_WINXP;
                                _versionString = "Windows XP";
                                if (IsHome)
                                    _versionString += " Home";
                                else
                                    _versionString += " Professional";
                            }
                            else
                            {
                                _versionString = "Windows 2000";
                                if (IsServer)
                                {
                                    _type = TypeID.OS_WIN2000SRV;
                                    _versionString += " Server ";
                                    _versionString += ServerTypeString();
                                }
                                else
                                {
                                    _versionString += " Professional";
                                    _type = TypeID.OS_WIN2000PRO;
                                }
                            }
                            break;

                        case 4:
                            _type = TypeID.OS_NT40;
                            _versionString = "Windows NT 4.0";
                            break;

                        default:
                            _type = TypeID.OS_UNDEFINED;
                            // Keeps the numeric version visible for majors this switch does not
                            // name, e.g. "Unknown Windows O.S., Version 10.0".
                            _versionString = string.Format("Unknown Windows O.S., Version {0}.{1}", Major, Minor);
                            break;
                    }
                    // determine more info from registry
                    if (Major >= 5)
                    {
                        // The "Unknown" default is used when the value is missing; if the key
                        // itself is absent GetValue returns null and ToString would throw inside
                        // the static constructor.
                        _productID_reg = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductID", "Unknown").ToString();
                        _currentType_reg = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentType", "Unknown").ToString();
                    }
                    break;

                // [not-supported] CE
                case PlatformID.WinCE:
                    // _type stays OS_UNDEFINED for CE, so all IsWin* accessors return false.
                    _versionString = "Windows CE";
                    break;
                
                // [not-supported]
                case PlatformID.Win32S:
                case PlatformID.Unix:
                    default:
                    break;

            }
        }
        #endregion
    }
}
