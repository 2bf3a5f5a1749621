/*
 * Installs the Visual C++ 2015 runtime and brings bundled assemblies into the process. To install,
 * it pings two S3 hosts to pick a download source, downloads the installer to the temp folder
 * while reporting through the caller's ProgressReportDelegate, checks the file's size and CRC32,
 * and runs it. Embedded managed libraries are either loaded straight from memory or written by
 * ExtractResource to the program-data folder, with native DLLs in x86 and amd64 subfolders, and
 * then loaded from disk. The extract-and-load methods return early when the assembly is already
 * loaded.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Collections.Generic;

using Microsoft.Win32;

using CyviNo.IO;
using CyviNo.Delegates;
using CyviNo.Cryptography;

namespace CyviNo {
	public static class Resources {
		public static bool IsMSVC140Installed() {
			RegistryKey vc14Key;

			// Only the presence of the servicing subkey is tested; none of its values are read.
			using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)) {
				vc14Key = localKey.OpenSubKey(@"SOFTWARE\Microsoft\DevDiv\vc\Servicing\14.0");
				if (vc14Key == null) {
					return false;
				} else {
					return true;
				}
			}
		}

		public static bool PromptInstallMSVC140(ProgressReportDelegate callback) {
			DialogResult result;

			// Yes passes DownloadInstallMSVC140's result straight back, and No returns false
			// without downloading.
			result = MessageBox.Show("Microsoft Visual C++ Runtime 14.0 (2015) is a required component and is not currently installed.\r\n\r\nWould you like to download and install MSVC++ 14.0 now?", "Universal Imaging Utility", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
			if (result == DialogResult.Yes) {
				if (!DownloadInstallMSVC140(callback)) {
					return false;
				} else {
					return true;
				}
			} else {
				return false;
			}
		}

		public static bool DownloadInstallMSVC140(ProgressReportDelegate callback) {
			Ping awsPing;
			PingReply awsReply, awsEUReply;
			Uri vcredistUri;
			String s3UrlBase, resourcesDownloadPath;
			ManualResetEvent downloadComplete;
			Exception downloadError;
			WebClient webClient;
			Stopwatch downloadWatch;
			Process msvc140Process;
			
			// Both base URLs end in a Resources/ folder, to which the installer's relative path is
			// appended.
			const string s3EURepoHostName = "s3-eu-west-1.amazonaws.com";
			const string s3USRepoHostName = "s3.amazonaws.com";
			const string s3USDownloadUrlBase = @"https://s3.amazonaws.com/s3us.vendor.example/Resources/";
			const string s3EUDownloadUrlBase = @"https://s3-eu-west-1.amazonaws.com/s3.vendor.example/Resources/";

			// These are the expected byte sizes and CRC32 values of the 32-bit and 64-bit
			// installers, and the download is rejected unless both match for the installer chosen
			// by OS bitness.
			const int size_vcredistx86_14 = 13767776;
			const uint crc_vcredistx86_14 = 0x9A45EF5E;
			const int size_vcredistamd64_14 = 14572000;
			const uint crc_vcredistamd64_14 = 0x368490DE;

			if (callback != null)
				callback(0, 0, true, "Determining best download location...");

			awsPing = new Ping();
			try {
				// Ping.Send throws on errors such as an unresolvable host, which lands in the
				// catch and ends the install. The US host is chosen when the EU ping failed or
				// when US answered no slower, so if both fail US is used.
				awsReply = awsPing.Send(s3USRepoHostName);
				awsEUReply = awsPing.Send(s3EURepoHostName);
				// A host that did not answer reports a roundtrip time of 0, so only answered pings are compared.
				if (awsEUReply.Status != IPStatus.Success || (awsReply.Status == IPStatus.Success && awsReply.RoundtripTime <= awsEUReply.RoundtripTime)) {
					if (callback != null)
						callback(0, 0, false, "Sourcing file(s) from S3 US.");
					s3UrlBase = s3USDownloadUrlBase;
				} else {
					if (callback != null)
						callback(0, 0, false, "Sourcing file(s) from S3 EU.");
					s3UrlBase = s3EUDownloadUrlBase;
				}
			} catch (Exception ex) {
				if (callback != null)
					callback(0, 0, false, "Error Pinging Resources: " + ex.Message);
				return false;
			}
			
			// Picks the x64 or x86 installer by the operating system's bitness, not the process's,
			// so a 32-bit process on 64-bit Windows fetches the 64-bit installer.
			vcredistUri = new Uri(string.Format(s3UrlBase + @"MSVC140/vc_redist.x{0}.exe", Environment.Is64BitOperatingSystem ? "64" : "86"));
			webClient = new WebClient();

			downloadComplete = new ManualResetEvent(false);
			downloadError = null;
			downloadWatch = new Stopwatch();

			// Progress is reported against a fixed maximum of 100, and the progress text is
			// computed from the expected size of the chosen installer rather than a length
			// reported by the server.
			webClient.DownloadProgressChanged += ((sender, e) => {
				if (callback != null)
					callback(e.ProgressPercentage, 100, false, "Downloading Visual C++ Redistributable 2015: " + Utilities.CalculateFileCopyProgress(downloadWatch.ElapsedMilliseconds, e.BytesReceived, Environment.Is64BitOperatingSystem ? size_vcredistamd64_14 : size_vcredistx86_14));
			});
			// Runs when the download ends for any reason; storing the error before Set makes it
			// visible to the thread released from WaitOne.
			webClient.DownloadFileCompleted += ((sender, e) => {
				downloadWatch.Stop();
				downloadError = e.Error;
				downloadComplete.Set();
			});
			// Uses a fixed temp file name, which each download overwrites and which is deleted
			// after the installer runs.
			resourcesDownloadPath = Path.Combine(Path.GetTempPath(), "vcredist.exe");

			downloadWatch.Start();
			try {
				// Started off the calling thread, so the completion event is not posted to a UI thread that waits below.
				Task.Run(() => webClient.DownloadFileAsync(vcredistUri, resourcesDownloadPath)).GetAwaiter().GetResult();
			} catch (Exception ex) {
				if(callback != null)
					callback(0, 0, false, "Error downloading Visual C++ Redistributable 14.0: " + ex.Message);
				return false;
			}
			// Blocks the calling thread until the completion handler signals, whether the download
			// succeeded or failed.
			downloadComplete.WaitOne();
			if (downloadError != null) {
				if(callback != null)
					callback(0, 0, false, "Error downloading Visual C++ Redistributable 14.0: " + downloadError.Message);
				return false;
			}

			// Size is compared first, so a truncated file is rejected before the whole file is
			// hashed.
			if (Environment.Is64BitOperatingSystem) {
				if (new FileInfo(resourcesDownloadPath).Length != size_vcredistamd64_14) {
					if(callback != null)
						callback(0, 0, false, "Download of the Visual C++ Redistributable 14.0 failed: File size mismatch.");
					return false;
				} else if (BBCRC32.Hash(resourcesDownloadPath) != crc_vcredistamd64_14) {
					if (callback != null)
						callback(0, 0, false, "Download of the Visual C++ Redistributable 14.0 failed: CRC mismatch.");
					return false;
				}
			} else {
				if (new FileInfo(resourcesDownloadPath).Length != size_vcredistx86_14) {
					if (callback != null)
						callback(0, 0, false, "Download of the Visual C++ Redistributable 14.0 failed: File size mismatch.");
					return false;
				} else if (BBCRC32.Hash(resourcesDownloadPath) != crc_vcredistx86_14) {
					if (callback != null)
						callback(0, 0, false, "Download of the Visual C++ Redistributable 14.0 failed: CRC mismatch.");
					return false;
				}

			}

			msvc140Process = new Process();
			msvc140Process.StartInfo = new ProcessStartInfo(resourcesDownloadPath);
			msvc140Process.Start();
			msvc140Process.WaitForExit();
			// Exit codes 0, 3010 and 1638 are all treated as success; any other code is shown to
			// the user and the method returns false.
			if(msvc140Process.ExitCode != 0 && msvc140Process.ExitCode != 3010 && msvc140Process.ExitCode != 1638) {
				MessageBox.Show(string.Format("Installation of Microsoft Visual C++ Runtime 2015 failed.\n\nError Code: {0}", msvc140Process.ExitCode), "Universal Imaging Utility", MessageBoxButtons.OK);
				System.IO.File.Delete(resourcesDownloadPath);
				return false;
			}
			System.IO.File.Delete(resourcesDownloadPath);
			return true;
		}
		
		/// <summary>
		/// Matches on a substring of each loaded assembly's full name, so "System.Data" is also
		/// satisfied by System.Data.SQLite.
		/// </summary>
		public static bool IsAssemblyLoaded(string assemblyName) {
			foreach (string loadedAsmName in Resources.GetLoadedAssemblies()) {
				if (loadedAsmName.Contains(assemblyName)) {
					return true;
				}
			}
			return false;
		}

		public static List<string> GetLoadedAssemblies() {
			List<string> loadedAssemblies;
			Assembly[] currentAssemblies;

			loadedAssemblies = new List<string>();
			currentAssemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly asm in currentAssemblies) {
				loadedAssemblies.Add(asm.FullName);
			}
			return loadedAssemblies;
		}
		
		/// <summary>
		/// The three Load methods read an embedded DLL fully into memory and load it from that byte
		/// array, so the loaded assembly has no file on disk and its Location is empty.
		/// </summary>
		public static void LoadWindowsAzureStorage() {
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CyviNo.Resources.Microsoft.Azure.Microsoft.WindowsAzure.Storage.dll")) {
				byte[] block = new byte[stream.Length];
				stream.Read(block, 0, block.Length);
				Assembly.Load(block);
			}
		}

		public static void LoadMicrosoftDismApi() {
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CyviNo.Resources.DISM.Microsoft.Dism.dll")) {
				byte[] block = new byte[stream.Length];
				stream.Read(block, 0, block.Length);
				Assembly.Load(block);
			}
		}

		public static void LoadDotNetZip() {
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CyviNo.Resources.DotNetZip.DotNetZip.dll")) {
				byte[] block = new byte[stream.Length];
				stream.Read(block, 0, block.Length);
				Assembly.Load(block);
			}
		}

		public static void ExtractLoadSQLite() {
			DirectoryInfo execAssemblyX86Info, execAssemblyX64Info;

			// Check if SQLite is already loaded by the AppDomain
			foreach (Assembly loadedAssembly in AppDomain.CurrentDomain.GetAssemblies()) {
				if (loadedAssembly.GetName().Name == "System.Data.SQLite") {
					return;
				}
			}
			
			execAssemblyX86Info = new DirectoryInfo(Path.Combine(CALVENIXPath.ProgramData, "x86"));
			execAssemblyX64Info = new DirectoryInfo(Path.Combine(CALVENIXPath.ProgramData, "amd64"));

			// The managed DLL goes to the program-data root and the native interop DLLs go into
			// its x86 and amd64 subfolders; the leading dot makes each name match only a resource
			// whose name has that architecture segment.
			Resources.ExtractResource("System.Data.SQLite.dll", false, Path.Combine(CALVENIXPath.ProgramData, "System.Data.SQLite.dll"));
			Resources.ExtractResource(".x86.SQLite.Interop.dll", false, Path.Combine(execAssemblyX86Info.FullName, "SQLite.Interop.dll"));
			Resources.ExtractResource(".amd64.SQLite.Interop.dll", false, Path.Combine(execAssemblyX64Info.FullName, "SQLite.Interop.dll"));
			
			try {
				// Set before LoadFrom so that System.Data.SQLite, which reads this setting, looks
				// for its native interop DLLs under the x86 and amd64 subfolders of the
				// program-data folder.
				Environment.SetEnvironmentVariable("PreLoadSQLite_BaseDirectory", CALVENIXPath.ProgramData);
				Assembly.LoadFrom(Path.Combine(CALVENIXPath.ProgramData, "System.Data.SQLite.dll"));
			} catch (Exception ex) {
				throw new Exception("Failed to load SQLite.", ex);
			}
		}

		/// <summary>
		/// Follows the same pattern as ExtractLoadSQLite, but with seven native DLLs per
		/// architecture plus a private Visual C++ 9.0 runtime, and with no environment variable set
		/// before loading.
		/// </summary>
		public static void ExtractLoadSQLCE40() {
			DirectoryInfo execAssemblyX86Info, execAssemblyX64Info;
			List<string> sqlCEResources, sqlCEVC90Resources;

			// Check if SQLCE v4 is already loaded by the AppDomain
			foreach (Assembly loadedAssembly in AppDomain.CurrentDomain.GetAssemblies()) {
				if (loadedAssembly.GetName().Name == "System.Data.SqlServerCe") {
					return;
				}
			}

			execAssemblyX86Info = new DirectoryInfo(Path.Combine(CALVENIXPath.ProgramData, "x86"));
			execAssemblyX64Info = new DirectoryInfo(Path.Combine(CALVENIXPath.ProgramData, "amd64"));

			Resources.ExtractResource("System.Data.SqlServerCe.dll", false, Path.Combine(CALVENIXPath.ProgramData, "System.Data.SqlServerCe.dll"));

			sqlCEResources = new List<string>();
			sqlCEResources.Add("sqlceca40.dll");
			sqlCEResources.Add("sqlcecompact40.dll");
			sqlCEResources.Add("sqlceer40EN.dll");
			sqlCEResources.Add("sqlceme40.dll");
			sqlCEResources.Add("sqlceoledb40.dll");
			sqlCEResources.Add("sqlceqp40.dll");
			sqlCEResources.Add("sqlcese40.dll");

			sqlCEVC90Resources = new List<string>();
			sqlCEVC90Resources.Add("Microsoft.VC90.CRT.manifest");
			sqlCEVC90Resources.Add("msvcr90.dll");
			
			foreach (string sqlCEResource in sqlCEResources) {
				Resources.ExtractResource("SQLCE.v4.0.x86." + sqlCEResource, false, Path.Combine(execAssemblyX86Info.FullName, sqlCEResource));
				Resources.ExtractResource("SQLCE.v4.0.amd64." + sqlCEResource, false, Path.Combine(execAssemblyX64Info.FullName, sqlCEResource));
			}

			foreach (string sqlCEVC90Resource in sqlCEVC90Resources) {
				
				// CreateSubdirectory creates the Microsoft.VC90.CRT folder, and any missing x86 or
				// amd64 parent above it, and simply returns the folder when it already exists.
				Resources.ExtractResource("SQLCE.v4.0.x86.Microsoft.VC90.CRT." + sqlCEVC90Resource, false, Path.Combine(execAssemblyX86Info.CreateSubdirectory("Microsoft.VC90.CRT").FullName, sqlCEVC90Resource));
				Resources.ExtractResource("SQLCE.v4.0.amd64.Microsoft.VC90.CRT." + sqlCEVC90Resource, false, Path.Combine(execAssemblyX64Info.CreateSubdirectory("Microsoft.VC90.CRT").FullName, sqlCEVC90Resource));
			}
			
			try {
				Assembly.LoadFrom(Path.Combine(CALVENIXPath.ProgramData, "System.Data.SqlServerCe.dll"));
			} catch (Exception ex) {
				throw new Exception("Failed to load SQL CE 4.0.", ex);
			}
		}

		/// <summary>
		/// Finds the first manifest resource whose name, with underscores removed, contains
		/// resourceName with underscores removed, then writes that resource to destinationPath.
		/// entryAssembly chooses between the entry assembly and the assembly running this code.
		/// Returns false when nothing matches, or when extraction throws, in which case a message
		/// box is shown first.
		/// </summary>
		public static bool ExtractResource(string resourceName, bool entryAssembly, string destinationPath) {
			Assembly srcAssembly;
			string resEmbeddedName;


			// Locate the name of the resource
			srcAssembly = entryAssembly ? Assembly.GetEntryAssembly() : Assembly.GetExecutingAssembly();
			resEmbeddedName = String.Empty;
			foreach (string embeddedName in srcAssembly.GetManifestResourceNames()) {
				// This is a substring match and the loop stops at the first hit, so a short name
				// can select a longer resource name that merely contains it.
				if (embeddedName.Replace("_", "").Contains(resourceName.Replace("_", ""))) {
					resEmbeddedName = embeddedName;
					break;
				}
			}
			if (resEmbeddedName == String.Empty)
				return false;

			try {
				using (Stream resStream = srcAssembly.GetManifestResourceStream(resEmbeddedName)) {

					// The parent folder is created first because File.Open does not create
					// directories.
					if (!System.IO.Directory.GetParent(destinationPath).Exists)
						System.IO.Directory.CreateDirectory(System.IO.Directory.GetParent(destinationPath).FullName);

					// We check to make sure the source size is equal to the destination size without re-extracted files.
					if (System.IO.File.Exists(destinationPath) && new FileInfo(destinationPath).Length == resStream.Length)
						return true;

					// An existing file is kept when its length equals the resource's, even if its
					// bytes differ; otherwise FileMode.Create truncates the file and rewrites it.
					using (Stream extractStream = System.IO.File.Open(destinationPath, FileMode.Create)) {
						resStream.CopyTo(extractStream);
					}
					return true;
				}
			} catch (Exception ex) {
				MessageBox.Show("Error extracting resource: " + ex.Message.ToString());
				return false;
			}
		}
	}
}
