using CyviNo.DISM;
using CyviNo.Log;

using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CALVENIX.WIM
{
	/// <summary>
	/// The Base class for Windows PE 3.0/3.1, and 4.0/4.1 media
	/// </summary>
	public abstract class WinPEBase : WIM40Base
	{
		/// <summary>
		/// The Root directory of the current Windows PE image.
		/// </summary>
		public DirectoryInfo WinPERootDI
		{
			get;
			protected set;
		}

		/// <summary>
		/// A list of removable disks.
		/// </summary>
		public List<DriveInfo> RemovableDrives
		{
			get
			{
				// Builds a new list on every read, so drives inserted or removed between reads are
				// reflected and callers may modify the result freely.
				List<DriveInfo> removableDrives = new();
				DriveInfo[] drives = DriveInfo.GetDrives();
				foreach (DriveInfo drive in drives)
				{
					// Only drives reported as Removable are kept; USB disks that Windows reports
					// as Fixed are left out.
					if (drive.DriveType == DriveType.Removable)
					{
						removableDrives.Add(drive);
					}
				}
				return removableDrives;
			}
		}

		/// <summary>
		/// Creates a new WinPE image given a Log object.
		/// </summary>
		/// <param name="log">A reference to the Log object to use for logging</param>
		/// <param name="dismLogPath">The path to use for the DISM logfile</param>
		internal WinPEBase(TextLog2 log, string dismLogPath)
			: base(log, dismLogPath)
		{
		}

		/// <summary>
		/// Copies Windows PE to a path for servicing or media creation.
		/// </summary>
		/// <param name="arch">Architecture of Windows PE to copy</param>
		/// <param name="destinationPath">The path where Windows PE will be copied to</param>
		/// <returns>True or False for success</returns>
		public abstract bool CopyPE(Architectures arch, string destinationPath);

		/// <summary>
		/// Creates Windows PE .ISO media to a path.
		/// </summary>
		/// <param name="isoOutputPath">The path to save the Windows PE ISO media to</param>
		/// <returns>True or False for success</returns>
		public abstract bool CreateISOMedia(string isoOutputPath);

		/// <summary>
		/// Creates Windows PE bootable UFD media to the specified drive
		/// </summary>
		/// <param name="driveInfo">The drive to format with Windows PE</param>
		/// <param name="uefi">Whether or not to create UEFI-compliant media</param>
		/// <returns>True or False for success</returns>
		public abstract bool CreateUFDMedia(DriveInfo driveInfo, bool uefi);
	}
}
