/*
 * Reads installation details of a console, a site server and a deployment toolkit snap-in from the
 * local machine registry, and maps version strings to readable labels. Each *_REGKEY getter checks
 * candidate keys in the 32-bit and 64-bit registry views, returns the first one that holds a
 * marker value and closes the others, so the caller owns the returned key. Most other properties
 * call such a getter again on every read, dispose the key through using, and turn lookup failures
 * into null. Nothing is cached, so every read goes to the registry.
 */
namespace CyviNo.SMS
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Diagnostics;
	using Microsoft.Win32;

	public static class Utilities
	{
		#region - ConfigMgr Console Utilities -

		/// <summary>
		/// Gets the ConfigMgr console installation registry key.
		/// </summary>
		public static RegistryKey ConfigMgr_REGKEY
		{
			get {
				// Candidates are tried in this order: the ConfigMgr key in the 32-bit view, then
				// in the 64-bit view, then the ConfigMgr10 key in each view. OpenSubKey gives null
				// for a missing key, which the ?. chains below tolerate.
				var REGKEY32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\ConfigMgr");
				var REGKEY64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\ConfigMgr");
				var REGKEYv2012_32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\ConfigMgr10");
				var REGKEYv2012_64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\ConfigMgr10");

				// A candidate wins only if its Setup subkey has a non-empty UI Installation
				// Directory string. The losing keys are closed and the winner stays open for the
				// caller to dispose; if none qualifies, the result is null.
				if (!string.IsNullOrEmpty((string)REGKEY32?.OpenSubKey("Setup")?.GetValue("UI Installation Directory"))) { REGKEY64?.Close(); REGKEYv2012_32?.Close(); REGKEYv2012_64?.Close(); return REGKEY32; }
				else if (!string.IsNullOrEmpty((string)REGKEY64?.OpenSubKey("Setup")?.GetValue("UI Installation Directory"))) { REGKEY32?.Close(); REGKEYv2012_32?.Close(); REGKEYv2012_64?.Close(); return REGKEY64; }
				else if (!string.IsNullOrEmpty((string)REGKEYv2012_32?.OpenSubKey("Setup")?.GetValue("UI Installation Directory"))) { REGKEY32?.Close(); REGKEY64?.Close(); REGKEYv2012_64?.Close(); return REGKEYv2012_32; }
				else if (!string.IsNullOrEmpty((string)REGKEYv2012_64?.OpenSubKey("Setup")?.GetValue("UI Installation Directory"))) { REGKEY32?.Close(); REGKEY64?.Close(); REGKEYv2012_32?.Close(); return REGKEYv2012_64; }
				else { REGKEY32?.Close(); REGKEY64?.Close(); REGKEYv2012_32?.Close(); REGKEYv2012_64?.Close(); return null; }
			}
		}

		/// <summary>
		/// Determines if the ConfigMgr console is installed.
		/// </summary>
		public static bool ConfigMgr_IsInstalled { get { using(RegistryKey key = ConfigMgr_REGKEY) { return key != null; } } }

		/// <summary>
		/// Gets the ConfigMgr console installation directory.
		/// </summary>
		public static string ConfigMgr_UIInstallationDirectory
		{
			get {
				string path = null;

				try {
					// The using statement disposes the key from the one getter call.
					using(RegistryKey key = ConfigMgr_REGKEY) {
						// Null when no key qualifies or the value is absent; any exception, such
						// as a non-string value failing the cast, is swallowed and also gives
						// null.
						path = (string)key?.OpenSubKey("Setup")?.GetValue("UI Installation Directory");
					}
				} catch(Exception) { }

				return path;
			}
		}

		/// <summary>
		/// Gets the default connected site server.
		/// </summary>
		public static string ConfigMgr_ConnectionServer {
			get {
				string server = null;

				try {
					using(RegistryKey key = ConfigMgr_REGKEY) {
						// Read from the AdminUI\Connection subkey of the same key that the console
						// properties use.
						server = (string)key?.OpenSubKey("AdminUI")?.OpenSubKey("Connection")?.GetValue("Server");
					}
				} catch(Exception) { }

				return server;
			}
		}

		/// <summary>
		/// Gets the ConfigMgr console version. This returns an empty string if the console is not installed.
		/// </summary>
		public static string ConfigMgr_Version {
			get {
				// ConfigMgr_IsInstalled opens and disposes its own key, and each
				// ConfigMgr_UIInstallationDirectory use below opens another, so one read of this
				// getter reaches the registry several times.
				if(!ConfigMgr_IsInstalled) return string.Empty;

				// The exe is preferred and read by FileVersion, with the dll as fallback read by
				// ProductVersion. Passing the text through Version normalizes it, so
				// "5.00.8412.1307" becomes "5.0.8412.1307".
				string dllFilePath = Path.Combine(ConfigMgr_UIInstallationDirectory, @"bin\Microsoft.ConfigurationManagement.dll");
				string exeFilePath = Path.Combine(ConfigMgr_UIInstallationDirectory, @"bin\Microsoft.ConfigurationManagement.exe");

				// Cannot use Assembly.GetName() because it throws an exception if we're not running in "v4.0.30319" runtime
				// Also cannot use ReflectionOnlyLoad because only v4.0 has ReflectionOnly...so legacy .NET apps can't use it
				if(File.Exists(exeFilePath)) return new Version(FileVersionInfo.GetVersionInfo(exeFilePath).FileVersion).ToString();
				else if(File.Exists(dllFilePath)) return new Version(FileVersionInfo.GetVersionInfo(dllFilePath).ProductVersion).ToString();
				else return string.Empty;
			}
		}

		/// <summary>
		/// Loads the ConfigMgr management assemblies.
		/// </summary>
		public static void ConfigMgr_LoadLibraries()
		{
			// The assemblies are loaded in list order; if the first fails, the second is never
			// attempted.
			List<string> assemblies = new List<string>();
			assemblies.Add(Path.Combine(ConfigMgr_UIInstallationDirectory, @"bin\Microsoft.ConfigurationManagement.ManagementProvider.dll"));
			assemblies.Add(Path.Combine(ConfigMgr_UIInstallationDirectory, @"bin\AdminUI.WqlQueryEngine.dll"));

			try {
				foreach(string assembly in assemblies) {
					System.Reflection.Assembly.LoadFrom(assembly);
				}
			} catch(Exception ex) {
				// The failure is rethrown as a plain Exception that carries the original message,
				// with the original error kept as InnerException.
				throw new Exception("Error loading SMS library: " + ex.Message, ex);
			}
		}

		#endregion  - ConfigMgr Console Utilities -

		#region - SMS Site Utilities -

		/// <summary>
		/// Gets the ConfigMgr site installation registry key.
		/// </summary>
		public static RegistryKey SMS_REGKEY
		{
			get {
				// Only the SMS key is checked, 32-bit view first; a view qualifies when its Setup
				// subkey holds a non-empty Full Version string.
				var REGKEY32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\SMS");
				var REGKEY64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\SMS");

				if(!string.IsNullOrEmpty((string)REGKEY32?.OpenSubKey("Setup")?.GetValue("Full Version"))) { REGKEY64?.Close(); return REGKEY32; }
				else if(!string.IsNullOrEmpty((string)REGKEY64?.OpenSubKey("Setup")?.GetValue("Full Version"))) { REGKEY32?.Close(); return REGKEY64; }
				else { REGKEY32?.Close(); REGKEY64?.Close(); return null; }
			}
		}

		/// <summary>
		/// Determines if the primary component of ConfigMgr is installed on this system.
		/// </summary>
		public static bool SMS_IsInstalled { get { return !string.IsNullOrEmpty(SMS_FullVersion); } }

		/// <summary>
		/// Gets the Active Directory domain name for the site server.
		/// </summary>
		public static string SMS_Domain {
			get {
				string domain = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						// Identification holds the site values read by this and the following
						// properties; each one reads a single named value and casts it to string.
						domain = (string)key?.OpenSubKey("Identification")?.GetValue("Domain");
					}
				} catch(Exception) { }

				return domain;
			}
		}

		/// <summary>
		/// Gets the installation directory of ConfigMgr.
		/// </summary>
		public static string SMS_InstallationDirectory {
			get {
				string path = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						path = (string)key?.OpenSubKey("Identification")?.GetValue("Installation Directory");
					}
				} catch(Exception) { }

				return path;
			}
		}

		/// <summary>
		/// Gets the server name of the site's parent server.
		/// </summary>
		public static string SMS_ParentServer {
			get {
				string server = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						server = (string)key?.OpenSubKey("Identification")?.GetValue("Parent Server");
					}
				} catch(Exception) { }

				return server;
			}
		}

		/// <summary>
		/// Gets the site code of the site's parent.
		/// </summary>
		public static string SMS_ParentSiteCode {
			get {
				string code = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						code = (string)key?.OpenSubKey("Identification")?.GetValue("Parent Site Code");
					}
				} catch(Exception) { }

				return code;
			}
		}

		/// <summary>
		/// Gets the site server name of the site.
		/// </summary>
		public static string SMS_Server {
			get {
				string server = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						server = (string)key?.OpenSubKey("Identification")?.GetValue("Server");
					}
				} catch(Exception) { }

				return server;
			}
		}

		/// <summary>
		/// Gets the site code of the site.
		/// </summary>
		public static string SMS_SiteCode {
			get {
				string code = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						code = (string)key?.OpenSubKey("Identification")?.GetValue("Site Code");
					}
				} catch(Exception) { }

				return code;
			}
		}

		/// <summary>
		/// Gets the unique site identifier for a site.
		/// </summary>
		public static string SMS_SiteID {
			get {
				string id = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						id = (string)key?.OpenSubKey("Identification")?.GetValue("Site ID");
					}
				} catch(Exception) { }

				return id;
			}
		}

		/// <summary>
		/// Gets the site name of the site.
		/// </summary>
		public static string SMS_SiteName {
			get {
				string name = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						name = (string)key?.OpenSubKey("Identification")?.GetValue("Site Name");
					}
				} catch(Exception) { }

				return name;
			}
		}

		/// <summary>
		/// Gets the non-unique, numeric site identifier for a site.
		/// </summary>
		public static string SMS_SiteNumber {
			get {
				string number = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						// Read with ToString instead of a string cast, so a numeric registry value
						// is accepted. If the value is absent, GetValue returns null, the ToString
						// call throws, and the catch gives null.
						number = key?.OpenSubKey("Identification")?.GetValue("Site Number").ToString();
					}
				} catch(Exception) { }

				return number;
			}
		}

		/// <summary>
		/// Gets the fully qualified domain name for the server that is hosting the site.
		/// </summary>
		public static string SMS_SiteServer {
			get {
				string server = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						server = (string)key?.OpenSubKey("Identification")?.GetValue("Site Server");
					}
				} catch(Exception) { }

				return server;
			}
		}

		/// <summary>
		/// Gets the domain for the server that is hosting the site.
		/// </summary>
		public static string SMS_SiteServerDomain {
			get {
				string domain = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						domain = (string)key?.OpenSubKey("Identification")?.GetValue("Site Server Domain");
					}
				} catch(Exception) { }

				return domain;
			}
		}

		/// <summary>
		/// Gets the site type identifier. Values can be:<para />
		/// <para /> "1" - Secondary*
		/// <para /> "2" - Primary
		/// <para /> "4" - Central Administration Server
		/// </summary>
		public static string SMS_SiteType {
			get {
				string type = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						// Read the same way as SMS_SiteNumber; the resulting text, such as "2", is
						// the form SMS_GetSiteTypeLabel expects.
						type = key?.OpenSubKey("Identification")?.GetValue("Site Type").ToString();
					}
				} catch(Exception) { }

				return type;
			}
		}

		/// <summary>
		/// Gets the full version of the SMS Server.
		/// </summary>
		public static string SMS_FullVersion {
			get {
				string version = null;

				try {
					using(RegistryKey key = SMS_REGKEY) {
						// SMS_IsInstalled depends on this value, which is the same test SMS_REGKEY
						// uses to choose a view.
						version = (string)key?.OpenSubKey("Setup")?.GetValue("Full Version");
					}
				} catch(Exception) { }

				return version;
			}
		}

		/// <summary>
		/// Gets a SMS site type label from the corresponding registry site identifier.
		/// </summary>
		/// <param name="type">The site identifier provided by the registry value "Site Type".</param>
		public static string SMS_GetSiteTypeLabel(string type)
		{
			// Only the exact strings "1", "2" and "4" map to names. Anything else, including null,
			// goes to "Unknown", so the empty initial value is never returned.
			string typeLabel = string.Empty;

			switch(type) {
				case "1": {
					typeLabel = "Secondary";
					break;
				}
				case "2": {
					typeLabel = "Primary";
					break;
				}
				case "4": {
					typeLabel = "CAS";
					break;
				}
				default: {
					typeLabel = "Unknown";
					break;
				}
			}

			return typeLabel;
		}

		/// <summary>
		/// Assigns a family by range rather than by exact match: null or anything up to 4.0.5931.1
		/// is UNKNOWN, below 5.0.7711.0 is v2007, below 5.0.7958.1000 is v2012, and anything later
		/// is v2012R2. For example, 5.0.7804.1000 passes the first two tests and lands in v2012,
		/// while 5.0.8412.1307 lands in v2012R2.
		/// </summary>
		public static SCCM_Families SMS_GetSMSFamily(Version version)
		{
			// The first 4.0 was for SCCM 2007 RTM BETA
			if(version == null || version <= new Version("4.0.5931.0001"))
				return SCCM_Families.UNKNOWN;

			// Anything beyond 5.0.7711.0 and less than 5.0.7958.1000 is SCCM 2012, SP1
			if(version < new Version("5.0.7711.0"))
				return SCCM_Families.v2007;
			else if(version < new Version("5.0.7958.1000"))
				return SCCM_Families.v2012;
			else
				return SCCM_Families.v2012R2;
		}

		/// <summary>
		/// Gets a SCCM version label from a SCCM build and revision number.<para />
		/// </summary>
		/// <param name="version">The <see cref="System.Version"/> string of the where the <see cref="System.Version.Build"/> property is representative of the "Build Number" of SCCM's version.</param>
		public static string SMS_GetVersionLabel(string version)
		{
			Version ver;
			// An unparsable or null string becomes Version 0.0, whose Major of 0 matches no case,
			// so the result is "Unknown".
			if(!Version.TryParse(version, out ver))
				ver = new Version();

			string versionLabel = "Unknown";

			// The lookup goes by Major, then Minor (checked for 5 only), then Build, then
			// Revision, and a label is set only on an exact match. For example, 5.0.8412.1307
			// gives "1606 (Update Rollup 2)", while 5.0.8412.1308 stays "Unknown".
			switch(ver.Major) {
				case 4: {
						// Under Major 4 the Minor part is never checked, so 4.5.6221.1000 gets the
						// same label as 4.0.6221.1000.
						switch(ver.Build) {
							case 5931: {
									if(ver.Revision == 1)
										versionLabel = "2007 RTM";
									break;
								}
							case 6221: {
									if(ver.Revision == 1000)
										versionLabel = "2007 SP1";
									break;
								}
							case 6487: {
									switch(ver.Revision) {
										case 2000: {
												versionLabel = "2007 SP2";
												break;
											}
										case 2157: {
												versionLabel = "2007 SP2 R3";
												break;
											}
										case 2700:  {
												versionLabel = "2007 SP2 R2 with ICP2";
												break;
											}
										case 2857:  {
												versionLabel = "2007 SP2 R3 with ICP2";
												break;
											}
									}
									break;
								}
						}

						break;
					}
				case 5: {
						switch(ver.Minor) {
							case 0: {
									// A three-part string such as 5.0.8412 has Revision -1, which
									// matches none of the revision cases, so the label stays
									// "Unknown".
									switch(ver.Build) {
										case 7711: {
												if(ver.Revision == 0) {
													versionLabel = "2012 RTM";
												}
												break;
											}

										case 7804: {
												switch(ver.Revision) {
													case 1000:
														versionLabel = "2012 SP1";
														break;
													case 1202:
														versionLabel = "2012 SP1 CU1";
														break;
													case 1300:
														versionLabel = "2012 SP1 CU2";
														break;
													case 1400:
														versionLabel = "2012 SP1 CU3";
														break;
													case 1500:
														versionLabel = "2012 SP1 CU4";
														break;
													case 1600:
														versionLabel = "2012 SP1 CU5";
														break;
												}
												break;
											}

										case 7958: {
												switch(ver.Revision) {
													case 1000:
														versionLabel = "2012 R2";
														break;
													case 1203:
														versionLabel = "2012 R2 CU1";
														break;
													case 1303:
														versionLabel = "2012 R2 CU2";
														break;
													case 1401:
														versionLabel = "2012 R2 CU3";
														break;
													case 1501:
														versionLabel = "2012 R2 CU4";
														break;
													case 1604:
														versionLabel = "2012 R2 CU5";
														break;
												}
												break;
											}

										case 8239: {
												switch(ver.Revision) {
													case 1000:
														versionLabel = "2012 R2 SP1";
														break;
													case 1203:
														versionLabel = "2012 R2 SP1 CU1";
														break;
													case 1301:
														versionLabel = "2012 R2 SP1 CU2";
														break;
													case 1403:
														versionLabel = "2012 R2 SP1 CU3";
														break;
												}
												break;
											}

										case 8325: {
												if(ver.Revision == 1000)
													versionLabel = "1511";
												break;
											}

										case 8355: {
												switch(ver.Revision) {
													case 1000: {
															versionLabel = "1602";
															break;
														}
													case 1306: {
															versionLabel = "1602 (Update Rollup 1)";
															break;
														}
												}
												break;
											}

										case 8412: {
												switch(ver.Revision) {
													case 1000: {
															versionLabel = "1606";
															break;
														}
													case 1007: {
															versionLabel = "1606 (Update Rollup 1)";
															break;
														}
													case 1307: {
															versionLabel = "1606 (Update Rollup 2)";
															break;
														}
												}
												break;
											}

										// Stacked case labels let several revisions share one
										// label, so 5.0.8458.1000 and 5.0.8458.1003 both read as
										// 1610.
										case 8458: {
												switch(ver.Revision) {
													case 1000:
													case 1001:
													case 1002:
													case 1003:
													case 1004:
													case 1005: {
															versionLabel = "1610";
															break;
														}
													case 1006:
													case 1007:
													case 1008: {
															versionLabel = "1610  (Update 1)";
															break;
														}
													case 1009: {
															versionLabel = "1610 (Interoperability Update)";
															break;
														}
												}
												break;
											}

										case 8498: {
												switch(ver.Revision) {
													case 1000:
													case 1001:
													case 1002:
													case 1003:
													case 1004:
													case 1005:
													case 1006:
													case 1007: {
															versionLabel = "1702";
															break;
														}
													case 1711: {
															versionLabel = "1702 (Update Rollup 2)";
															break;
														}
												}
												break;
											}

										case 8540: {
												switch(ver.Revision) {
														case 1000: {
																versionLabel = "1706";
																break;
														}
														case 1005: {
																versionLabel = "1706 (Update 1)";
																break;
														}
														case 1007: {
																versionLabel = "1706 (Update 2)";
																break;
														}
														case 1611: {
																versionLabel = "1706 (Update Rollup 1)";
																break;
														}
												}
												break;
											}

										case 8577: {
												switch(ver.Revision) {
													case 1000: {
															versionLabel = "1710";
															break;
														}
													case 1108: {
															versionLabel = "1710 (Update Rollup 1)";
															break;
														}
													case 1115: {
															versionLabel = "1710 (Update Rollup 2)";
															break;
														}
												}
												break;
											}

										case 8634: {
												switch(ver.Revision) {
													case 1007: {
															versionLabel = "1802";
															break;
														}
													case 1813: {
															versionLabel = "1802 (Update Rollup)";
															break;
														}
												}
												break;
											}

										case 8692: {
												switch(ver.Revision) {
													case 1003: {
															versionLabel = "1806";
															break;
														}
												}
												break;
											}

										case 8740: {
												switch(ver.Revision) {
													case 1003: {
															versionLabel = "1810";
															break;
														}
												}
												break;
											}
									}
									break;
								}
						}

						break;
					}
			}
			return versionLabel;
		}
		#endregion - SMS Site Utilities -

		#region - Microsoft MDT Utilities -

		/// <summary>
		/// Gets the MDT snap-in registry key.
		/// </summary>
		public static RegistryKey MDT_REGKEY
		{
			get {
				// Only this snap-in registration key is checked, 32-bit view first and then
				// 64-bit; a view qualifies when the key itself has a non-empty Version string.
				var REGKEY32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\MMC\SnapIns\FX:{ffb8695a-66b4-4929-abb6-15cb8bd2ae3d}");
				var REGKEY64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\MMC\SnapIns\FX:{ffb8695a-66b4-4929-abb6-15cb8bd2ae3d}");

				if(!string.IsNullOrEmpty((string)REGKEY32?.GetValue("Version"))) { REGKEY64?.Close(); return REGKEY32; }
				else if(!string.IsNullOrEmpty((string)REGKEY64?.GetValue("Version"))) { REGKEY32?.Close(); return REGKEY64; }
				else { REGKEY32?.Close(); REGKEY64?.Close(); return null; }
			}
		}

		/// <summary>
		/// Gets the version of MDT.
		/// </summary>
		public static string MDT_Version {
			get {
				string ver = null;

				try {
					using(RegistryKey key = MDT_REGKEY) {
						// key is used without ?., so when MDT_REGKEY returns null this line throws
						// and the catch returns null.
						ver = (string)key.GetValue("Version");
					}
				} catch(Exception) { }

				return ver;
			}
		}

		/// <summary>
		/// Gets the installation folder of MDT.
		/// </summary>
		public static string MDT_InstallationDirectory {
			get {
				string path = null;

				try {
					using(RegistryKey key = MDT_REGKEY) {
						// Read the same way as MDT_Version, with the same null result when no key
						// is found.
						path = (string)key.GetValue("ApplicationBase");
					}
				} catch(Exception) { }

				return path;
			}
		}

		/// <summary>
		/// True exactly when MDT_REGKEY finds a view with a non-empty Version; the key it opened is
		/// disposed at once.
		/// </summary>
		public static bool MDT_Installed { get { using(RegistryKey key = MDT_REGKEY) { return key != null; } } }

		/// <summary>
		/// Gets a user friendly version string from the version assembly reference data for Microsoft Deployment Toolkit (MDT).
		/// </summary>
		/// <param name="version">The version string from the assembly reference.</param>
		public static string MDT_GetVersionLabel(string version)
		{
			Version ver;
			// Unparsable input becomes 0.0 and falls through every case to "Unknown".
			if(!Version.TryParse(version, out ver))
				ver = new Version();

			string versionLabel = "Unknown";

			// Only Major 6 is recognized, narrowed by Minor and then Build. Revision is never
			// examined, so 6.3.8330.1000 and 6.3.8330.0 both give "2013 Update 2", and the last
			// three 6.3 builds are labelled with just their build number.
			switch(ver.Major) {
				case 6: {
						switch(ver.Minor)  {
							case 1: {
									switch(ver.Build)  {
										case 2369: {
												versionLabel = "2012";
												break;
											}
										case 2373: {
												versionLabel = "2012 Update 1";
												break;
											}
									}
									break;
								}

							case 2: {
									switch(ver.Build)  {
										case 5019: {
												versionLabel = "2013";
												break;
											}
									}
									break;
								}

							case 3: {
									switch(ver.Build)  {
										case 8290: {
												versionLabel = "2013 Update 1";
												break;
											}
										case 8298: {
												versionLabel = "2013 Update 1 R2";
												break;
											}
										case 8330: {
												versionLabel = "2013 Update 2";
												break;
											}
										case 8443: {
												versionLabel = "8443";
												break;
											}
										case 8450: {
												versionLabel = "8450";
												break;
											}
										case 8456: {
												versionLabel = "8456";
												break;
											}
									}
									break;
								}
						}

						break;
					}
			}

			return versionLabel;
		}
		#endregion
	}
}
