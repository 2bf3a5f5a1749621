using System;
using System.IO;
using System.Threading;
using System.Diagnostics;

using CyviNo.Log;
using CyviNo.IO;
using CyviNo.DISM;
using CyviNo.Delegates;

namespace CALVENIX.WIM
{
	/// <summary>
	/// The constructor throws unless the kit root, its Deployment Tools folder and its Windows
	/// Preinstallation Environment folder all exist.
	/// </summary>
	internal sealed class WinPE10 : WinPEBase
	{
		//Information regarding the WADK, Deployment Tools, and PE for WADK
		public DirectoryInfo	WADKDI							{ get; private set; }
		public DirectoryInfo	WADKDeploymentToolsDI			{ get; private set; }
		public DirectoryInfo	WADKPreinstallationEnvironmentDI{ get; private set; }
		
		internal WinPE10( TextLog2 log, string dismLogPath ) : base( log, dismLogPath )
		{
			// The kit root is four Parent levels above the path returned for the DISM API DLL. For
			// a\b\c\d\e that is a. A shorter path leaves a null Parent and throws.
			Log?.Write("Creating new Windows PE 10.0 image.");

			//Check for the Windows Assessment and Deployment Kit (A.K.A.: Deployment Tools for OS Deployment, Windows PE, etc.)
			WADKDI = new DirectoryInfo(CyviNo.DISM.Utilities.GetWADK10DismApiDllPath()).Parent.Parent.Parent.Parent;

			//If the Windows Assessment and Deployment Kit does not exist, we cannot create a WinPE 10.0 image
			if ( !WADKDI.Exists )
			{
				Log?.Write(TextLog2.LogLevels.WARNING, $"The Windows Assessment and Deployment Kit (WADK) could not be located at \"{WADKDI.FullName}\".");
				// The caller never receives this instance, so it is disposed here before throwing.
				// Nothing is mounted yet, so Dispose finds nothing to undo.
				this.Dispose();
				throw new Exception($"The Windows Assessment and Deployment Kit (WADK) could not be located at \"{WADKDI.FullName}\"." );
			}
			
			WADKDeploymentToolsDI = new DirectoryInfo(System.IO.Path.Combine(WADKDI.FullName, "Deployment Tools"));
			//If the Windows Assessment and Deployment Kit is missing components, we cannot create a WinPE 10.0 image
			if ( !WADKDeploymentToolsDI.Exists )
			{
				Log?.Write(TextLog2.LogLevels.WARNING, $"The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{WADKDeploymentToolsDI.FullName}\".");
				this.Dispose();
				throw new Exception($"The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{WADKDeploymentToolsDI.FullName}\"." );
			}

			WADKPreinstallationEnvironmentDI = new DirectoryInfo(System.IO.Path.Combine(WADKDI.FullName, "Windows Preinstallation Environment"));
			//If the Windows Assessment and Deployment Kit is missing components, we cannot create a WinPE 10.0 image
			if ( !WADKPreinstallationEnvironmentDI.Exists )
			{
				Log?.Write(TextLog2.LogLevels.WARNING, $"The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{WADKPreinstallationEnvironmentDI.FullName}\".");
				this.Dispose();
				throw new Exception($"The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{WADKPreinstallationEnvironmentDI.FullName}\"." );
			}
		}

		/// <summary>
		///     Copies Windows PE 10.0 from the Windows Assessment and Deployment Kit.
		///     At this point, Windows PE 10.0 fo reach architecture may have different feature lists (however, I am unaware of any.)
		/// </summary>
		/// <param name="arch"> Architecture of Windows PE 10.0 to copy. </param>
		/// <param name="destinationPath"> Ful path to destination to copy to. </param>
		/// <returns></returns>
		public override bool CopyPE( Architectures arch, string destinationPath )
		{
			//First, resolve the provided Architecture
			string architectureString;

			// Only X86 and AMD64 map to kit folder names. ARM and any other value return false
			// before anything on disk is touched.
			switch (arch)
			{
			case Architectures.X86:
				architectureString = "X86";
				break;
			case Architectures.AMD64:
				architectureString = "AMD64";
				break;
			case Architectures.ARM:  //NOTE Currently unsupported.
			default:
				Log?.Write(TextLog2.LogLevels.WARNING, $"WIM40 does not currently support the requested Architecture.");
				return false;
			}

			// The folder name is the architecture string, for example Deployment Tools\AMD64.
			DirectoryInfo deploymentToolsArch = new DirectoryInfo(System.IO.Path.Combine(WADKDeploymentToolsDI.FullName, architectureString));
			DirectoryInfo preInstallArch = new DirectoryInfo(System.IO.Path.Combine(WADKPreinstallationEnvironmentDI.FullName, architectureString));

			//If the Windows Preinstallation Environment does not exist, we cannot create a Windows PE 4.0 image.
			if ( !preInstallArch.Exists )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, $"The required WADK Preinstallation Environment Architecture directory is not available: \"{preInstallArch.FullName}\"" );
				return false;
			}

			//If the WADK Deployment Tools Architecture Directory does not exist, we cannot create a Windows PE 4.0 image.
			if ( !deploymentToolsArch.Exists )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, $"The required WADK Deployment Tools Architecture directory is not available: \"{deploymentToolsArch.FullName}\"");
				return false;
			}

			DirectoryInfo DestinationDirInfo = new DirectoryInfo(destinationPath);

			// An existing destination is deleted recursively. If that fails, CopyPE returns false
			// and nothing new is created.
			if ( DestinationDirInfo.Exists )
			{
				ReportProgress( 0, 0, true, $"Copying Windows PE 4.0: Removing existing directory \"{DestinationDirInfo.FullName}\"" );
				Log?.Write(TextLog2.LogLevels.WARNING, $"The provided destination path already exists. It is being removed to provide a clean environment for Windows PE 4.0.");

				try
				{
					DestinationDirInfo.Delete(true);
				}
				catch ( Exception ex )
				{
					Log?.Write(TextLog2.LogLevels.ERROR, $"Error removing the existing provided destination path: {ex.Message}");
					Log?.Write(TextLog2.LogLevels.ERROR, "Copying Windows PE 10.0 failed.");
					ReportProgress( 0, 0, false, $"Copying Windows PE 10.0 Failed: Error cleaning up the provided Windows PE directory." );
					return false;
				}
			}
			
			//Now that we have a clean destination, 
			//create our target root structure (copy is done by hand because PE does not contain the media directory or fwfiles.)
			Log?.Write($"Creating Windows PE 10.0 directory: \"{DestinationDirInfo.FullName}\"");
			DestinationDirInfo.Create();
			
			//Create our fwfiles, media, and mount directories (according to 'MakeWinPEMedia.cmd')
			DestinationDirInfo.CreateSubdirectory("fwfiles");
			// Windows paths ignore case, so the "Media" copy below fills this "media" folder.
			DestinationDirInfo.CreateSubdirectory("media");
			DestinationDirInfo.CreateSubdirectory("mount");

			//Copy the 'etfsboot.com' and 'efisys.bin' to the 'fwfiles' folder.
			System.IO.File.Copy(System.IO.Path.Combine(deploymentToolsArch.FullName, "Oscdimg\\etfsboot.com"), System.IO.Path.Combine(DestinationDirInfo.FullName, "fwfiles\\etfsboot.com") );
			// File.Copy here does not overwrite and throws if a source Oscdimg file is missing.
			// That exception leaves CopyPE.
			System.IO.File.Copy(System.IO.Path.Combine(deploymentToolsArch.FullName, "Oscdimg\\efisys.bin"), System.IO.Path.Combine(DestinationDirInfo.FullName, "fwfiles\\efisys.bin"));

			//Copy the 'Media' directory of the WADK Windows Preinstallation Environment to the WinPE 
			CyviNo.IO.Directory.Copy(System.IO.Path.Combine(preInstallArch.FullName, "Media"), System.IO.Path.Combine(DestinationDirInfo.FullName, "Media"), ( current, total, indeterminate, message) =>
			{
				// The assignment replaces the copy routine's message, so every step shows the same
				// text.
				this.ReportProgress( current, total, indeterminate, message = "Copying Windows PE..." );
			}, CancellationToken.None, true);
			
			//In the WinPE environment, the boot.wim is stored in the media as the entire WinPE system, not just the base image.
			//So we create the sources folder and finding the installer image to copy into that directory. (This is replaced by the user afterwards.)
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(DestinationDirInfo.FullName, "media\\sources"));
			// Overwrite is true because the Media copy may already have placed a boot.wim here.
			System.IO.File.Copy(System.IO.Path.Combine(preInstallArch.FullName, "en-us\\winpe.wim"), System.IO.Path.Combine(DestinationDirInfo.FullName, "media\\sources\\boot.wim"), true );
			
			Log?.Write($"Created a new copy of Windows PE: {arch}, \"{DestinationDirInfo.FullName}\"");
			ReportProgress( 0, 100, false, $"Created a new base image of Windows PE 10.0 {architectureString}" );

			// CreateISOMedia and CreateUFDMedia read WinPERootDI. SelectWIM then deletes and
			// recreates the mount folder made above, so it starts empty.
			this.WinPERootDI = DestinationDirInfo;

			//Select the WIM in the new target path.
			this.SelectWIM( System.IO.Path.Combine(DestinationDirInfo.FullName, "media\\sources\\boot.wim"), DestinationDirInfo.CreateSubdirectory("mount").FullName );
			return true;
		}
		
		/// <summary>
		///     Takes the current Windows PE 10.0 image and creates an .ISO image that is bootable.
		/// </summary>
		/// <param name="isoOutputPath"> Output file to store the .ISO image once created. (Recommended extension .iso) </param>
		/// <returns> True if created successfully; else False. </returns>
		public override bool CreateISOMedia( string isoOutputPath )
		{
			Log?.StoreIndent();
			Log?.Write($"Creating .ISO Media to \"{isoOutputPath}\":");
			Log?.IncreaseIndent();
			Log?.Write();

			if ( !WIMSelected )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, $"Creating .ISO Media failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			ReportProgress(0, 0, true, "Creating .ISO Media");
			
			//Create an exec of cmd.exe
			using ( Process proc = new Process() )
			{
				proc.StartInfo = new ProcessStartInfo
				{
					FileName = "cmd.exe",
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					UseShellExecute = false,
					CreateNoWindow = true
				};
				// Both commands go to the same cmd process. The environment that DandISetEnv.bat
				// sets is therefore still in effect when makewinpemedia.cmd runs. Its output is
				// read as it comes, so the tool never blocks on a full pipe.
				proc.Start();
				proc.BeginOutputReadLine();
				proc.BeginErrorReadLine();

				//Write default write paths Batch
				proc.StandardInput.WriteLine($"\"{System.IO.Path.Combine(WADKDeploymentToolsDI.FullName, "DandISetEnv.bat")}\""); 
				
				//Write command to create media
				proc.StandardInput.WriteLine($"makewinpemedia.cmd /iso /f \"{WinPERootDI.FullName}\" \"{isoOutputPath}\"");
				
				//Write exit
				proc.StandardInput.WriteLine("exit %ERRORLEVEL%");
				
				// Returns once cmd has processed the "exit" line written above, with the exit code
				// of the media command.
				proc.WaitForExit();

				if ( proc.ExitCode != 0 )
				{
					Log?.Write(TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: " + proc.ExitCode);
					Log?.RestoreIndent();
					Log?.Write();
					return false;
				}
			}

			Log?.Write("Created .ISO Media successfully.");
			Log?.RestoreIndent();
			Log?.Write();
			return true;
		}
		
		/// <summary>
		///     Takes the current Windows PE 10.0 image and creates bootable removable media.
		///     This should not be my job, but this could also allow the use of this environment as a rescue environment.
		/// </summary>
		/// <param name="driveInfo"> The drive to use as storage and removable media. </param>
		/// <param name="uefi"> If true, Windows PE is stored on a UEFI compatible partition (at the significant disadvantage of FAT32 32GB +/- 1MB size limitation that cannot be overcome.) </param>
		/// <returns> True if created successfully; else False. </returns>
		public override bool CreateUFDMedia( DriveInfo driveInfo, bool uefi )
		{
			Log?.StoreIndent();
			Log?.Write($"Creating UFD Media to \"{driveInfo?.RootDirectory}\":");
			Log?.IncreaseIndent();
			Log?.Write();

			// Only WIMSelected is checked here. The Media folder copied below comes from
			// WinPERootDI, which CopyPE assigns.
			if ( !WIMSelected )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, $"Creating UFD Media failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			//We can only create removable media if the drive was provided.
			if ( driveInfo == null )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Creating UFD Media failed: Error locating the requested removable disk. It may have been removed or is otherwise no longer accessible.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			
			//Get disk volume label for diskpart (SELECT DISK X)
			int volume = CyviNo.IO.Utilities.GetVolumeForRemovableDisk(driveInfo);
			if ( volume == -1 )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Creating UFD Media failed: Error associating the provided removable disk path with a disk volume index.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			//Get driveSize for diskpart (CREATE PARTITION PRIMARY SIZE=XXXXX)
			int driveSize = 0;
			
			// The partition is capped at 32000 MiB. Below that the size is whole MiB, for example
			// 16,000,000,000 bytes gives 15258. The size is used only when uefi is true.
			if ( driveInfo.TotalSize >= 32000L * 1024 * 1024 )
			{
				driveSize = 32000;
			}
			else
			{
				driveSize = (int)(driveInfo.TotalSize / 1024) / 1024;
			}

			ReportProgress(0, 0, true, $"Partitioning and formatting removable disk {driveInfo.RootDirectory.FullName}");

			//Partition and format drive
			using ( Process proc = new Process() )
			{
				// Input is scripted through StandardInput. Output and error are read
				// asynchronously through the handlers below.
				proc.StartInfo.RedirectStandardInput = true;
				proc.StartInfo.RedirectStandardOutput = true;
				proc.StartInfo.RedirectStandardError = true;
				proc.StartInfo.UseShellExecute = false;
				proc.StartInfo.CreateNoWindow = true;
				proc.StartInfo.FileName = "diskpart.exe";

				// set up output and error asynchronous data handlers
				proc.ErrorDataReceived += ( sender, e ) =>
				{
					// Empty or null error lines are skipped, so only real diskpart errors are
					// logged as ERROR.
					if ( !string.IsNullOrEmpty(e.Data) )
					{ 
						Log?.Write(TextLog2.LogLevels.ERROR, e.Data);
					}
				};
				proc.OutputDataReceived += ( sender, e ) =>
				{
					Log?.Write(e.Data);
				};

				proc.Start();
				proc.BeginErrorReadLine();
				// From here on, diskpart acts on disk index volume. CLEAN removes every partition
				// on that disk, so the index must be the removable drive.
				proc.BeginOutputReadLine();
					
				// Select window disk
				proc.StandardInput.WriteLine($"SELECT DISK {volume}");

				// Clean disk and prepare new partition
				proc.StandardInput.WriteLine("CLEAN");

				// If we are creating UEFI compatible, create a FAT32 partition to unlimited size if size not known (< 32GB) or this is not UEFI compatible
				proc.StandardInput.WriteLine( uefi ? $"CREATE PARTITION PRIMARY SIZE={driveSize}" : "CREATE PARTITION PRIMARY" );

				// Format drive
				proc.StandardInput.WriteLine("FORMAT QUICK FS=" + (uefi ? "FAT32" : "NTFS") + " LABEL=\"CALVENIX_WinPE\"");

				// ACTIVATE Partition
				proc.StandardInput.WriteLine("ACTIVE");

				// Exit diskpart
				proc.StandardInput.WriteLine("EXIT");
				
				proc.WaitForExit();

				Log?.Write();

				// A non-zero exit code from diskpart is logged as an error and ends the creation.
				if ( proc.ExitCode == 0 )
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

			//Copy windows pe media folder to partition (main part of the content)
			CyviNo.IO.Directory.Copy(System.IO.Path.Combine(WinPERootDI.FullName, "Media"), driveInfo.RootDirectory.FullName, (current, total, indeterminate, message) =>
			{
				//Report progress of copying operation
				this.ReportProgress(current, total, false, "Copying Windows PE...");
			}, CancellationToken.None, true);

			Log?.Write("Copied Windows PE files successfully.");
			Log?.RestoreIndent();
			return true;
		}
	}
}
