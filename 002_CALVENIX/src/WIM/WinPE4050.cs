using CyviNo.DISM;
using CyviNo.IO;
using CyviNo.Log;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace CALVENIX.WIM
{
	/// <summary>
	/// Windows Preinstallation Environment 4.0/5.0
	/// </summary>
	internal sealed class WinPE4050 : WinPEBase
	{
		/// <summary>
		/// The WADK 8.x directory that was detected.
		/// </summary>
		public DirectoryInfo WADKDI
		{
			get;
			private set;
		}
		/// <summary>
		/// A reference to Windows Kit\8.x\Assessment and Deployment Kit\Deployment Tools
		/// </summary>
		public DirectoryInfo WADKDeploymentToolsDI
		{
			get;
			private set;
		}
		/// <summary>
		/// A reference to Windows Kit\8.x\Assessment and Deployment Kit\Windows Preinstallation Environment
		/// </summary>
		public DirectoryInfo WADKPreinstallationEnvironmentDI
		{
			get;
			private set;
		}

		/// <summary>
		/// Creates a new Windows PE 4.0/4.1 image object.
		/// </summary>
		/// <param name="log">A reference to the Log object to use for logging</param>
		/// <param name="dismLogPath">The path to use for the DISM logfile</param>
		internal WinPE4050(TextLog2 log, string dismLogPath)
			: base(log, dismLogPath)
		{
			if (Log != null)
			{
				Log.Write("Creating new Windows PE 4.0/5.0 image.");
			}

			// Search for WADK using DISM API
			string tempPath = null;
			// If both kits are present, the 8.1 check runs second and wins; if neither exists,
			// tempPath stays null and the kit is reported missing.
			if (System.IO.File.Exists(CyviNo.DISM.Utilities.GetWADK80DismApiDllPath()))
			{
				tempPath = CyviNo.DISM.Utilities.GetWADK80DismApiDllPath();
			}
			if (System.IO.File.Exists(CyviNo.DISM.Utilities.GetWADK81DismApiDllPath()))
			{
				tempPath = CyviNo.DISM.Utilities.GetWADK81DismApiDllPath();
			}
			if (tempPath == null)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.WARNING, "The Windows Assessment and Deployment Kit (WADK) could not be located.");
				}
				this.Dispose();
				throw new Exception("The Windows Assessment and Deployment Kit (WADK) could not be located.");
			}
			// In the WADK layout the DISM API DLL lies four levels below the kit root, one more
			// than in the WAIK.
			WADKDI = new DirectoryInfo(tempPath).Parent.Parent.Parent.Parent;
			if (!WADKDI.Exists)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.WARNING, string.Format("The Windows Assessment and Deployment Kit (WADK) could not be located at \"{0}\".", WADKDI.FullName));
				}
				this.Dispose();
				throw new Exception(string.Format("The Windows Assessment and Deployment Kit (WADK) could not be located at \"{0}\".", WADKDI.FullName));
			}

			// Validate WADK Deployment Tools contents
			WADKDeploymentToolsDI = new DirectoryInfo(Path.Combine(WADKDI.FullName, "Deployment Tools"));
			if (!WADKDeploymentToolsDI.Exists)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.WARNING, string.Format("The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{0}\".", WADKDeploymentToolsDI.FullName));
				}
				this.Dispose();
				throw new Exception(string.Format("The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{0}\".", WADKDeploymentToolsDI.FullName));
			}

			// Validate WADK WinPE contents
			WADKPreinstallationEnvironmentDI = new DirectoryInfo(Path.Combine(WADKDI.FullName, "Windows Preinstallation Environment"));
			if (!WADKPreinstallationEnvironmentDI.Exists)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.WARNING, string.Format("The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{0}\".", WADKPreinstallationEnvironmentDI.FullName));
				}
				this.Dispose();
				throw new Exception(string.Format("The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{0}\".", WADKPreinstallationEnvironmentDI.FullName));
			}
		}

		/// <summary>
		/// Copies Windows PE 4.0/4.1 to a path for servicing or media creation.
		/// </summary>
		/// <param name="arch">Architecture of Windows PE to copy</param>
		/// <param name="destinationPath">The path where Windows PE will be copied to</param>
		/// <returns>True or False for success</returns>
		public override bool CopyPE(Architectures arch, string destinationPath)
		{
			// Check Architecture and WAIK directories
			string archString;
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
						Log.Write(TextLog2.LogLevels.WARNING, "WinPE 4.0/4.1 does not currently support the requested Architecture.");
					}
					return false;
			}
			// Deployment Tools and Windows Preinstallation Environment each have their own folder
			// per architecture; both must exist before the destination is touched.
			DirectoryInfo dirinfo_WADK_Tools = new(Path.Combine(WADKDeploymentToolsDI.FullName, archString));
			DirectoryInfo dirinfo_WADK_WinPE = new(Path.Combine(WADKPreinstallationEnvironmentDI.FullName, archString));
			if (!dirinfo_WADK_WinPE.Exists)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.ERROR, string.Format("The required WADK Preinstallation Environment Architecture directory is not available: \"{0}\"", dirinfo_WADK_WinPE.FullName));
				}
				return false;
			}
			if (!dirinfo_WADK_Tools.Exists)
			{
				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.ERROR, string.Format("The required WADK Deployment Tools Architecture directory is not available: \"{0}\"", dirinfo_WADK_Tools.FullName));
				}
				return false;
			}

			// Create new WinPE directory
			DirectoryInfo dirinfo_WinPEWIM = new(destinationPath);
			// An existing destination is deleted recursively, so any files already in it are lost
			// before the copy starts.
			if (dirinfo_WinPEWIM.Exists)
			{
				ReportProgress(0, 0, true, string.Format("Copying Windows PE 4.0: Removing existing directory \"{0}\"", dirinfo_WinPEWIM.FullName));

				if (Log != null)
				{
					Log.Write(TextLog2.LogLevels.WARNING, "The provided destination path already exists. It is being removed to provide a clean environment for Windows PE 4.0.");
				}

				try
				{
					dirinfo_WinPEWIM.Delete(true);
				}
				catch (Exception ex)
				{
					if (Log != null)
					{
						Log.Write(TextLog2.LogLevels.ERROR, "Error removing the existing provided destination path: " + ex.Message);
						Log.Write(TextLog2.LogLevels.ERROR, "Copying Windows PE 4.0 failed.");
					}
					ReportProgress(0, 0, false, "Copying Windows PE 4.0 Failed: Error cleaning up the provided Windows PE directory.");
					return false;
				}
			}
			if (Log != null)
			{
				Log.Write(string.Format("Creating Windows PE 4.0 directory: \"{0}\"", dirinfo_WinPEWIM.FullName));
			}
			dirinfo_WinPEWIM.Create();

			// Create new WinPE Files folder
			dirinfo_WinPEWIM.CreateSubdirectory("fwfiles");

			// Create new Media folder
			dirinfo_WinPEWIM.CreateSubdirectory("media");

			// Create new Mount folder
			dirinfo_WinPEWIM.CreateSubdirectory("mount");

			// Copy WinPE Files
			System.IO.File.Copy(Path.Combine(dirinfo_WADK_Tools.FullName, @"Oscdimg\etfsboot.com"), Path.Combine(dirinfo_WinPEWIM.FullName, @"fwfiles\etfsboot.com"));
			// efisys.bin is copied alongside etfsboot.com so the ISO can boot by both BIOS and
			// UEFI.
			System.IO.File.Copy(Path.Combine(dirinfo_WADK_Tools.FullName, @"Oscdimg\efisys.bin"), Path.Combine(dirinfo_WinPEWIM.FullName, @"fwfiles\efisys.bin"));

			// Copy Media
			CyviNo.IO.Directory.Copy(Path.Combine(dirinfo_WADK_WinPE.FullName, @"Media"), Path.Combine(dirinfo_WinPEWIM.FullName, @"Media"), (long current, long total, bool indeterminate, string message) =>
			{
				ReportProgress(current, total, false, "Copying Windows PE...");
			}, CancellationToken.None, true);
			System.IO.Directory.CreateDirectory(Path.Combine(dirinfo_WinPEWIM.FullName, @"media\sources"));
			// Only the en-us winpe.wim is used, and it is stored directly as boot.wim, which is
			// the image later mounted and serviced.
			System.IO.File.Copy(Path.Combine(dirinfo_WADK_WinPE.FullName, @"en-us\winpe.wim"), Path.Combine(dirinfo_WinPEWIM.FullName, @"media\sources\boot.wim"), true);
			if (Log != null)
			{
				Log.Write(string.Format("Created a new copy of Windows PE: {0}, \"{1}\"", arch, dirinfo_WinPEWIM.FullName));
			}

			// Copy Base WinPE from WADK
			ReportProgress(0, 100, false, "Created a new base image of " + "Windows PE 4.0 " + archString);

			// Update Temporary references
			WinPERootDI = dirinfo_WinPEWIM;
			// Unlike the 3.0 layout, the selected image is media\sources\boot.wim itself, so
			// servicing changes go straight into the media folder.
			SelectWIM(Path.Combine(dirinfo_WinPEWIM.FullName, @"media\sources\boot.wim"), (dirinfo_WinPEWIM.CreateSubdirectory("mount")).FullName);
			return true;
		}

		/// <summary>
		/// Creates Windows PE 4.0/4.1 .ISO media to a path for use with a Virtual Machine.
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
			}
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

			using (Process proc = new())
			{
				proc.StartInfo.FileName = @"cmd.exe";
				proc.StartInfo.RedirectStandardInput = true;
				proc.StartInfo.RedirectStandardOutput = true;
				proc.StartInfo.RedirectStandardError = true;
				proc.StartInfo.UseShellExecute = false;
				proc.StartInfo.CreateNoWindow = true;
				proc.Start();
				// Output is read as it comes, so the tools never block on a full pipe.
				proc.BeginOutputReadLine();
				proc.BeginErrorReadLine();
				proc.StandardInput.WriteLine(string.Format("\"{0}\"", Path.Combine(WADKDeploymentToolsDI.FullName, "DandISetEnv.bat")));
				// /f lets makewinpemedia.cmd overwrite an existing ISO at isoOutputPath without
				// asking, which matters because standard input is redirected.
				proc.StandardInput.WriteLine(string.Format(@"makewinpemedia.cmd /iso /f ""{0}"" ""{1}""", WinPERootDI.FullName, isoOutputPath));
				proc.StandardInput.WriteLine("exit %ERRORLEVEL%");
				// cmd exits with the code of the media command.
				proc.WaitForExit();
				if (proc.ExitCode != 0)
				{
					if (Log != null)
					{
						Log.Write(TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: " + proc.ExitCode);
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
		/// Creates Windows PE bootable UFD media to the specified drive.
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
			// Sizes of 32000 MiB or more are capped at 0x7D00 = 32000 MiB; smaller drives use
			// their full size in MiB.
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
				proc.ErrorDataReceived += (_, e) =>
				{
					if (!string.IsNullOrEmpty(e.Data))
					{
						Log?.Write(TextLog2.LogLevels.ERROR, e.Data);
					}
				};
				proc.OutputDataReceived += (_, e) =>
				{
					Log?.Write(e.Data);
				};
				proc.Start();
				proc.BeginErrorReadLine();
				proc.BeginOutputReadLine();
				proc.StandardInput.WriteLine("SELECT DISK " + disk.ToString());
				// CLEAN erases every partition on the selected disk index before the new partition
				// is made.
				proc.StandardInput.WriteLine("CLEAN");
				if (uefi)
				{
					proc.StandardInput.WriteLine("CREATE PARTITION PRIMARY SIZE=" + partitionSize.ToString());
				}
				else
				{
					proc.StandardInput.WriteLine("CREATE PARTITION PRIMARY");
				}
				proc.StandardInput.WriteLine("FORMAT QUICK FS=" + (uefi ? "FAT32" : "NTFS") + " LABEL=\"" + "CALVENIX_WinPE" + "\"");
				proc.StandardInput.WriteLine("ACTIVE");
				proc.StandardInput.WriteLine("EXIT");
				proc.WaitForExit();
				Log?.Write();
				// A diskpart failure is logged and ends the creation before anything is copied.
				if (proc.ExitCode == 0)
				{
					Log?.Write("DISKPART finished successfully.");
				}
				else
				{
					Log?.Write(TextLog2.LogLevels.ERROR, "DISKPART encountered an error: " + proc.ExitCode);
					Log?.RestoreIndent();
					Log?.Write();
					return false;
				}
				Log?.Write();
			}

			// Install Windows PE
			CyviNo.IO.Directory.Copy(Path.Combine(WinPERootDI.FullName, "Media"), driveInfo.RootDirectory.FullName, (long current, long total, bool indeterminate, string message) =>
			{
				ReportProgress(current, total, false, "Copying Windows PE...");
			}, CancellationToken.None, true);

			Log?.Write("Copied Windows PE files successfully.");
			Log?.RestoreIndent();

			return true;
		}
	}
}
