using CyviNo.DISM;
using CyviNo.IO;
using CyviNo.Log;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CALVENIX.WIM
{
	/// <summary>
	/// Windows Preinstallation Environment 3.0/3.1
	/// </summary>
	internal sealed class WinPE30 : WinPEBase
	{
		/// <summary>
		/// The WAIK directory that was detected
		/// </summary>
		public DirectoryInfo WAIKDI
		{
			get;
			private set;
		}
		/// <summary>
		/// A reference to WindowsAIK\Tools\PETools
		/// </summary>
		public DirectoryInfo WAIKDIToolsPETools
		{
			get;
			private set;
		}

		/// <summary>
		/// Creates a new Windows PE 3.0/3.1 Image object.
		/// </summary>
		/// <param name="log">A reference to the Log object to use for logging</param>
		/// <param name="dismLogPath">The path to use for the DISM logfile</param>
		internal WinPE30(TextLog2 log, string dismLogPath)
			: base(log, dismLogPath)
		{
			if (Log != null)
			{
				Log.Write("Creating new Windows PE 3.0/3.1 image.");
			}

			// The DISM API DLL lies three directory levels below the kit root, so three Parent
			// hops reach the WAIK folder.
			WAIKDI = new DirectoryInfo(CyviNo.DISM.Utilities.GetWAIKDismApiDllPath()).Parent.Parent.Parent;
			if (!WAIKDI.Exists)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.WARNING, string.Format("The Windows Assessment and Installation Kit (WAIK) could not be located at \"{0}\".", WAIKDI.FullName));
				}
				// Disposes before throwing, because the caller never receives the half-built
				// object and so cannot dispose it.
				this.Dispose();
				throw new Exception(string.Format("The Windows Assessment and Installation Kit (WAIK) could not be located at \"{0}\".", WAIKDI.FullName));
			}

			WAIKDIToolsPETools = new DirectoryInfo(Path.Combine(WAIKDI.FullName, @"Tools\PETools"));
			if (!WAIKDIToolsPETools.Exists)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.WARNING, string.Format("The Windows Assessment and Installation Kit (WAIK) is missing components located at \"{0}\".", WAIKDIToolsPETools.FullName));
				}
				this.Dispose();
				throw new Exception(string.Format("The Windows Assessment and Installation Kit (WAIK) is missing components located at \"{0}\".", WAIKDIToolsPETools.FullName));
			}
		}

		/// <summary>
		/// Copies Windows PE 3.0/3.1 to a path for servicing or media creation.
		/// </summary>
		/// <param name="arch">Architecture of Windows PE to copy</param>
		/// <param name="destinationPath">The path where Windows PE will be copied to</param>
		/// <returns>True or False for success</returns>
		public override bool CopyPE(Architectures arch, string destinationPath)
		{
			// Check Architecture and WAIK directories
			string archString;
			// Only X86 and AMD64 are mapped; any other architecture returns false before anything
			// is touched on disk.
			switch (arch)
			{
				case Architectures.X86:
					archString = "X86";
					break;
				case Architectures.AMD64:
					archString = "AMD64";
					break;
				default:
					if (Log != null)
					{
						Log.Write(TextLog2.LogLevels.WARNING, "WinPE 3.0/3.1 does not currently support the requested Architecture.");
					}
					return false;
			}
			DirectoryInfo dirinfo_WAIK_Tools_PETools_Arch = new(Path.Combine(WAIKDIToolsPETools.FullName, archString));
			if (!dirinfo_WAIK_Tools_PETools_Arch.Exists)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.ERROR, string.Format("The required WAIK Preinstallation Environment Architecture directory is not available: \"{0}\"", dirinfo_WAIK_Tools_PETools_Arch.FullName));
				}
				return false;
			}

			// Create new WinPE directory
			DirectoryInfo dirinfo_WinPEWIM = new(destinationPath);
			// An existing destination is deleted recursively, so any files already in it are lost
			// before the copy starts.
			if (dirinfo_WinPEWIM.Exists)
			{
				ReportProgress(0, 0, true, string.Format("Copying Windows PE 3.0: Removing existing directory \"{0}\"", dirinfo_WinPEWIM.FullName));

				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.WARNING, "The provided destination path already exists. It is being removed to provide a clean environment for Windows PE 3.0.");
				}

				try
				{
					// If the delete fails partway, some of the old contents may already be gone,
					// and the method returns false without recreating anything.
					dirinfo_WinPEWIM.Delete(true);
				}
				catch (Exception ex)
				{
					if (Log != null)
					{
						Log.Write(TextLog2.LogLevels.ERROR, "Error removing the existing provided destination path: " + ex.Message);
						Log.Write(TextLog2.LogLevels.ERROR, "Copying Windows PE 3.0 failed.");
					}
					ReportProgress(0, 0, false, "Copying Windows PE 3.0 Failed: Error cleaning up the provided Windows PE directory.");
					return false;
				}
			}
			if (Log != null)
			{
				Log.Write(string.Format("Creating Windows PE 3.0 directory: \"{0}\"", dirinfo_WinPEWIM.FullName));
			}
			dirinfo_WinPEWIM.Create();

			// Create directory structure
			DirectoryInfo dirinfo_ISO = dirinfo_WinPEWIM.CreateSubdirectory("ISO");
			dirinfo_ISO.CreateSubdirectory("sources");
			dirinfo_WinPEWIM.CreateSubdirectory("mount");

			// Copy files
			System.IO.File.Copy(Path.Combine(dirinfo_WAIK_Tools_PETools_Arch.FullName, @"boot\etfsboot.com"), Path.Combine(dirinfo_WinPEWIM.FullName, "etfsboot.com"));
			System.IO.File.Copy(Path.Combine(dirinfo_WAIK_Tools_PETools_Arch.FullName, @"winpe.wim"), Path.Combine(dirinfo_WinPEWIM.FullName, @"winpe.wim"));
			CyviNo.IO.File.Copy(Path.Combine(dirinfo_WAIK_Tools_PETools_Arch.FullName, "bootmgr"), Path.Combine(dirinfo_WinPEWIM.FullName, @"ISO\bootmgr"), null, CancellationToken.None, default(CyviNo.IO.File.CopyFileFlags));
			CyviNo.IO.Directory.Copy(Path.Combine(dirinfo_WAIK_Tools_PETools_Arch.FullName, "boot"), Path.Combine(dirinfo_WinPEWIM.FullName, @"ISO\boot"), null, CancellationToken.None, true);
			CyviNo.IO.Directory.Copy(Path.Combine(dirinfo_WAIK_Tools_PETools_Arch.FullName, "efi"), Path.Combine(dirinfo_WinPEWIM.FullName, @"ISO\EFI"), null, CancellationToken.None, true);

			// Update references
			WinPERootDI = dirinfo_WinPEWIM;
			// CreateSubdirectory returns the existing mount folder, so it is not created twice;
			// SelectWIM then binds the copied winpe.wim to that mount path.
			SelectWIM(Path.Combine(dirinfo_WinPEWIM.FullName, @"winpe.wim"), dirinfo_WinPEWIM.CreateSubdirectory("mount").FullName);

			return true;
		}

		/// <summary>
		/// Creates Windows PE 3.0/3.1 .ISO media to a path for use with a Virtual Machine.
		/// </summary>
		/// <param name="isoOutputPath">The path to save the Windows PE ISO media to</param>
		/// <returns>True or False for success</returns>
		public override bool CreateISOMedia(string isoOutputPath)
		{
			// Check init status
			if (Log != null)
			{
				Log.StoreIndent();
				Log.Write(string.Format("Creating .ISO Media to \"{0}\":", isoOutputPath));
				Log.IncreaseIndent();
				Log.Write();
			}
			// WIMSelected is only set after CopyPE succeeds, so ISO or UFD creation needs a prior
			// CopyPE on this instance.
			if (!WIMSelected)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: There is no selected .WIM image.");
					Log.RestoreIndent();
					Log.Write();
				}
				return false;
			}

			ReportProgress(0, 0, true, "Creating .ISO Media");

			// Copy boot.wim into directory
			System.IO.File.Copy(Path.Combine(WinPERootDI.FullName, @"winpe.wim"), Path.Combine(WinPERootDI.FullName, @"ISO\sources\boot.wim"), true);

			using (Process proc = new())
			{
				proc.StartInfo.FileName = @"cmd.exe";
				proc.StartInfo.RedirectStandardInput = true;
				proc.StartInfo.RedirectStandardOutput = true;
				proc.StartInfo.RedirectStandardError = true;
				proc.StartInfo.UseShellExecute = false;
				proc.StartInfo.CreateNoWindow = true;
				proc.Start();
				// Output is read as it comes, so oscdimg never blocks on a full pipe.
				proc.BeginOutputReadLine();
				proc.BeginErrorReadLine();
				// pesetenv.cmd runs inside the same cmd session so that oscdimg is found on the
				// PATH it sets for the following command.
				proc.StandardInput.WriteLine(string.Format("\"{0}\"", Path.Combine(WAIKDIToolsPETools.FullName, "pesetenv.cmd")));
				proc.StandardInput.WriteLine(string.Format(@"oscdimg -n -b""{0}"" ""{1}"" ""{2}""", Path.Combine(WinPERootDI.FullName, "etfsboot.com"), Path.Combine(WinPERootDI.FullName, @"ISO"), isoOutputPath));
				proc.StandardInput.WriteLine("exit %ERRORLEVEL%");
				// cmd exits with the code of oscdimg.
				proc.WaitForExit();
				if (proc.ExitCode != 0)
				{
					if (Log != null)
					{
						Log.Write(TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: " + proc.ExitCode.ToString());
						Log.RestoreIndent();
						Log.Write();
					}
					return false;
				}
			}

			if (Log != null)
			{
				Log.Write("Created .ISO Media successfully.");
				Log.RestoreIndent();
				Log.Write();
			}

			return true;
		}

		/// <summary>
		/// Creates Windows PE 3.0/3.1 bootable UFD media to the specified drive.
		/// </summary>
		/// <param name="driveInfo">The drive to format with Windows PE</param>
		/// <param name="uefi">Whether or not to create UEFI-compliant media</param>
		/// <returns>True or False for success</returns>
		public override bool CreateUFDMedia(DriveInfo driveInfo, bool uefi)
		{
			// Check init status
			if (Log != null)
			{
				Log.StoreIndent();
				Log.Write(string.Format("Creating UFD Media to \"{0}\":", driveInfo?.RootDirectory));
				Log.IncreaseIndent();
				Log.Write();
			}
			if (!WIMSelected)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.ERROR, "Creating UFD Media failed: There is no selected .WIM image.");
					Log.RestoreIndent();
					Log.Write();
				}
				return false;
			}

			// Check DriveInfo object to make sure it was properly initialized
			if (driveInfo == null)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.ERROR, "Creating UFD Media failed: Error locating the requested removable disk. It may have been removed or is otherwise no longer accessible.");
					Log.RestoreIndent();
					Log.Write();
				}
				return false;
			}

			// Get associated disk volume
			int disk;
			disk = CyviNo.IO.Utilities.GetVolumeForRemovableDisk(driveInfo);
			if (disk == -1)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.ERROR, "Creating UFD Media failed: Error associating the provided removable disk path with a disk volume index.");
					Log.RestoreIndent();
					Log.Write();
				}
				return false;
			}

			// Clean up Disk
			int partitionSize = 0;
			// Sizes of 32000 MiB or more are capped at 0x7D00 = 32000 MiB for the FAT32
			// partition; smaller drives use their whole size, e.g. 8,000,000,000 bytes / 1024 /
			// 1024 = 7629 MiB.
			if (driveInfo.TotalSize >= 0x7D00L * 1024 * 1024)
			{
				partitionSize = 0x7D00;
			}
			else
			{
				partitionSize = (int)((driveInfo.TotalSize / 1024) / 1024);
			}

			using (Process proc = new())
			{
				proc.StartInfo.FileName = @"diskpart.exe";
				proc.StartInfo.RedirectStandardInput = true;
				proc.StartInfo.RedirectStandardOutput = true;
				proc.StartInfo.RedirectStandardError = true;
				proc.StartInfo.UseShellExecute = false;
				proc.StartInfo.CreateNoWindow = true;
				proc.ErrorDataReceived += (object sender, DataReceivedEventArgs e) =>
				{
					if (!string.IsNullOrEmpty(e.Data))
					{
						Log?.Write(TextLog2.LogLevels.ERROR, e.Data);
					}
				};
				proc.OutputDataReceived += (object sender, DataReceivedEventArgs e) =>
				{
					Log?.Write(e.Data);
				};
				proc.Start();
				// Both streams are read asynchronously so that diskpart cannot block on a full
				// output buffer before WaitForExit returns.
				proc.BeginErrorReadLine();
				proc.BeginOutputReadLine();
				proc.StandardInput.WriteLine("SELECT DISK " + disk.ToString());
				// CLEAN wipes the whole physical disk selected by index, not just the volume
				// behind driveInfo, so the index must really belong to this drive.
				proc.StandardInput.WriteLine("CLEAN");
				// Only UEFI media get an explicit size, because they are formatted FAT32; NTFS
				// media take the whole disk.
				if (uefi)
				{
					proc.StandardInput.WriteLine(@"CREATE PARTITION PRIMARY SIZE=" + partitionSize.ToString());
				}
				else
				{
					proc.StandardInput.WriteLine(@"CREATE PARTITION PRIMARY");
				}
				proc.StandardInput.WriteLine(@"FORMAT QUICK FS=" + (uefi ? "FAT32" : "NTFS") + " LABEL=\"CALVENIX_WinPE\"");
				proc.StandardInput.WriteLine(@"ACTIVE");
				proc.StandardInput.WriteLine("EXIT");
				proc.WaitForExit();
				Log?.Write();
				// A non-zero diskpart exit code is logged and ends the creation before anything is
				// copied.
				if (proc.ExitCode == 0)
				{
					Log?.Write("DISKPART finished successfully.");
				}
				else
				{
					Log?.Write(TextLog2.LogLevels.ERROR, "DISKPART encountered an error: " + proc.ExitCode.ToString());
					Log?.RestoreIndent();
					Log?.Write();
					return false;
				}
				Log?.Write();
			}

			// Install Windows PE
			CyviNo.IO.Directory.Copy(Path.Combine(WinPERootDI.FullName, @"ISO"), driveInfo.RootDirectory.FullName, (long current, long total, bool indeterminate, string message) =>
			{
				ReportProgress(current, total, false, "Copying Windows PE...");
			}, CancellationToken.None, true);

			// winpe.wim is copied separately as Sources\boot.wim; ISO\sources already holds
			// boot.wim only if CreateISOMedia ran first.
			CyviNo.IO.File.Copy(Path.Combine(WinPERootDI.FullName, @"winpe.wim"), Path.Combine(driveInfo.RootDirectory.FullName, @"Sources\boot.wim"), (long current, long total, bool indeterminate, string message) =>
			{
				ReportProgress(current, total, false, "Copying Windows PE...");
			}, CancellationToken.None, default(CyviNo.IO.File.CopyFileFlags));

			Log?.Write("Copied Windows PE files successfully.");
			Log?.RestoreIndent();

			return true;
		}
	}
}
