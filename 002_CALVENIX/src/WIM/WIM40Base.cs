using System;
using System.IO;
using System.Threading;

using CyviNo.Log;
using CyviNo.IO;
using CyviNo.Delegates;
using CyviNo.Interfaces;

using Microsoft.Dism;

namespace CALVENIX.WIM
{
	/// <summary>
	/// Operations are gated by three flags in order: WIMSelected, IsMounted, IsSessionOpen. The
	/// expected sequence is SelectWIM, Mount, OpenSession, driver work, CloseSession, Unmount.
	/// </summary>
	public class WIM40Base : IDisposable, IReportProgress
	{
		/// <summary>
		///     Event raised when this instance's CurrentProgress has changed.
		/// </summary>
		public event ProgressReportDelegate ProgressChanged;
		/// <summary>
		///     This function is called when the progress changes.
		///     It raises the ProgressChanged event when called.
		/// </summary>
		/// <param name="value"> The new current value of the 'progress' </param>
		/// <param name="total"> The new total/max value of the 'progress' (Only valid when indeterminate == false ) </param>
		/// <param name="indeterminate"> If true, the current progress is not determinate. (Infinite progress) </param>
		/// <param name="message"> Progress message that can be set with progress. </param>
		public void ReportProgress(long current, long total, bool indeterminate, string message)
		{
			this.ProgressChanged?.Invoke(current, total, indeterminate, message);
		}

		/// <summary>
		/// The finalizer runs the same cleanup as Dispose, so an instance that is never disposed
		/// also discards its uncommitted changes.
		/// </summary>
		~WIM40Base()
		{
			Dispose();
		}

		public void Dispose()
		{
			Dispose(true);
			// Stops the finalizer from repeating the cleanup after an explicit Dispose.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Order matters: CloseSession refuses once IsMounted is false, so the session is closed
		/// before the unmount. Unmount runs with false, so uncommitted changes are discarded on
		/// disposal.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (this.IsSessionOpen)
			{
				CloseSession();
			}

			if (IsMounted)
			{
				Unmount(false);
			}
		}

		protected TextLog2	Log			{ get; private set; }
		protected TextLog	WIMLog		{ get; private set; }

		//Current status of the selected image and loaded WIM file.
		public bool			IsMounted				{ get; private set; }
		public bool			WIMSelected				{ get; private set; }
		public bool			IsSessionOpen			{ get; private set; }

		//File Locations of the currently selected WIM image and mounted directory.
		public FileInfo		WIMFI					{ get; private set; }
		public DirectoryInfo MountDI				{ get; private set; }

		//Handle to the currently open session of the DISM API.
		DismSession			dismSession;
		
		//Constructors/Destructors

		public WIM40Base( TextLog2 log, string dismLogPath )
		{
			this.Log = log;
		}

		//WIM Accessors

		/// <summary>
		///     Selects the new WIM to use for operations.
		/// </summary>
		/// <param name="wimPath"> The full path to the .WIM file to load. </param>
		/// <param name="mountDir"> The full path to a mount directory to use for this WIM. </param>
		/// <returns> True if the WIM is selected successfully; else False. </returns>
		public bool SelectWIM( string wimPath, string mountDir )
		{
			Log?.StoreIndent();
			Log?.Write( "Selecting a new .WIM image:" );
			Log?.IncreaseIndent();
			Log?.Write();
			Log?.Write( $"Image Path:\t\t\"{wimPath}\"" );
			Log?.Write( $"Mount Directory:\t\"{mountDir}\"" );
			Log?.Write();

			// The selection of a mounted image stays until it is unmounted.
			if ( IsMounted )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, $"The selected image \"{WIMFI.FullName}\" is still mounted at \"{MountDI.FullName}\"");
				Log?.Write();
				Log?.RestoreIndent();
				return false;
			}

			//Update state
			WIMSelected		= false;
			// Selection state is cleared before validation, so a failed selection leaves no stale
			// paths behind.
			WIMFI			= null;
			MountDI			= null;

			FileInfo	wimFile = new FileInfo(wimPath);
			DirectoryInfo	mountDirectory = new DirectoryInfo(mountDir);

			//Check paths, fail if they do not exist.
			if ( !wimFile.Exists )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, $"The provided .WIM image path does not exist: \"{wimFile.FullName}\"");
				Log?.Write();
				Log?.RestoreIndent();
				return false;
			}

			//If the mount directory already exists, clean up the existing mount directory.
			if ( mountDirectory.Exists )
			{
				Log?.Write(TextLog2.LogLevels.WARNING, "The provided Mount directory already exists. It is being removed to prepare a clean Mount directory.");
				// Recursive delete: anything left in the mount directory is lost. This throws if
				// the directory or a file in it is in use.
				mountDirectory.Delete(true);
			}

			// DismApi.MountImage needs an existing, empty directory. The recursive delete above
			// plus this Create guarantees that.
			mountDirectory.Create();
			
			//Update our internal state.
			WIMFI		= wimFile;
			MountDI		= mountDirectory;

			WIMSelected = true;

			Log?.Write("The provided .WIM path and Mount directory have been selected successfully.");
			Log?.RestoreIndent();
			Log?.Write();
			return true;
		}

		//Session Accessors

		/// <summary>
		///     Mounts the WIM file using the provided Mount directory.
		/// </summary>
		/// <returns></returns>
		public bool Mount()
		{
			Log?.StoreIndent();
			Log?.Write("Mounting image:");
			Log?.IncreaseIndent();
			Log?.Write();

			if ( !WIMSelected )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, $"Mount failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			// A second Mount returns false without touching the existing mount. Callers cannot
			// tell this case from a failure by the return value alone.
			if ( IsMounted )
			{
				Log?.Write(TextLog2.LogLevels.WARNING, $"The selected image \"{WIMFI.FullName}\" is already mounted at \"{MountDI.FullName}\"");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			ReportProgress(0, 0, true, "Preparing to Mount .WIM image...");
			
			// Image index 1 is mounted read-write. DISM's Current and Total are forwarded
			// unchanged as determinate progress.
			try
			{
				//Mount the WIM at the specified path (View currently not supported)
				DismApi.MountImage(WIMFI.FullName, MountDI.FullName, 1, false, DismMountImageOptions.None, progress => this.ReportProgress( progress.Current, progress.Total, false, "Mounting .WIM image"));
			}
			catch ( DismException ex )
			{
				IsMounted = false;

				Log?.Write(TextLog2.LogLevels.ERROR, "Failed to Mount .WIM image.");
				Log?.Write(ex);
				Log?.Write(TextLog2.LogLevels.ERROR, DismApi.GetLastErrorMessage());
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			IsMounted = true;
			Log?.Write("Mounted .WIM image successfully.");
			Log?.RestoreIndent();
			Log?.Write();
			return true;
		}

		/// <summary>
		///     Unmounts the WIM file if it is mounted.
		///     Optionally commit the changes to the .WIM file itself.
		/// </summary>
		/// <param name="commitChanges"> If set to true, all changes made while the image was necessary are committed to the .WIM image. If the image is to be kept, this changes only affects the .WIM image, not the Mounted Directory. </param>
		/// <returns> True if the image is unmounted; else false. </returns>
		public bool Unmount( bool commitChanges )
		{
			Log?.StoreIndent();
			Log?.Write("Unmounting image:");
			Log?.IncreaseIndent();
			Log?.Write();

			if ( !WIMSelected )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Unmount failed: There is no selected WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			if ( !IsMounted )
			{
				Log?.Write(TextLog2.LogLevels.WARNING, "Unmount failed. The selected image is not currently mounted.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			
			ReportProgress(0, 0, true, "Preparing to Unmount .WIM image...");

			try
			{
				//Unmount the WIM at the specified path, committing changes if desired
				DismApi.UnmountImage(MountDI.FullName, commitChanges, progress =>
				{
					//Both "progresses" pass through this callback. Using Current greater than 100 may yield inaccurate reporting
					//as percent completed will continue past 100. To fix... simply ignore when current > 100 and 
					//to fix that... skip exactly 100%. (May be bad, mostly special case)
					if ( progress.Current <= 100 )
					{
						// Values up to 100 belong to the commit or discard pass. The message
						// follows commitChanges, so a discard is never labelled as a commit.
						this.ReportProgress(progress.Current, 100, false, commitChanges ? "Committing changes to .WIM image" : "Discarding changes to .WIM image");
					}
					else
					{
						// DISM reports values above 100 for the unmount pass, so they are shifted
						// back into 0..100. For example, a Current of 130 is shown as 30 of 100.
						this.ReportProgress(progress.Current - 100, 100, false, "Unmounting .WIM image");
					}
				});
			}
			catch ( DismException ex )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Error unmounting .WIM image.");
				Log?.Write(ex);
				Log?.Write(TextLog2.LogLevels.ERROR, DismApi.GetLastErrorMessage());
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			// IsMounted is cleared only on success. If DISM throws, the flag stays true, so
			// Dispose will try the unmount again, discarding changes.
			IsMounted = false;

			Log?.Write( commitChanges ? "Committed changes and unmounted .WIM image successfully." : "Discarded changes and unmounted .WIM image successfully.");
			Log?.RestoreIndent();
			Log?.Write();
			return true;
		}

		/// <summary>
		///     Opens a handle to the last known mounted image.
		///     This session will need to be closed before moving the image or changing the selected image.
		/// </summary>
		/// <returns> True if the session is opened; else False. </returns>
		public bool OpenSession()
		{
			Log?.StoreIndent();
			Log?.Write("Opening Session:");
			Log?.IncreaseIndent();
			Log?.Write();

			if ( !WIMSelected )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Open Session failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			if ( !IsMounted )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Open Session failed: The selected .WIM image is not mounted.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			
			if ( IsSessionOpen )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Open Session failed: A Session is already open.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			ReportProgress(0, 0, true, "Opening Session...");

			// The handle stays in dismSession until CloseSession. Every driver operation uses it,
			// so it must outlive them all.
			try
			{
				//OpenOfflineSession will only provide offline image support. 
				//This should be fine seeing as we are mounting the image at all times.
				dismSession = DismApi.OpenOfflineSession(MountDI.FullName);
			}
			catch ( DismException ex )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Open Session failed.");
				Log?.Write(ex);
				Log?.Write(TextLog2.LogLevels.ERROR, DismApi.GetLastErrorMessage());
				Log?.RestoreIndent();
				Log?.Write();
				IsSessionOpen = false;
				return false;
			}

			Log?.Write("Opened Session successfully.");
			Log?.RestoreIndent();
			Log?.Write();
			// IsSessionOpen is set only after DISM returns a session, so a failed open leaves the
			// driver operations blocked.
			IsSessionOpen = true;
			return true;
		}

		/// <summary>
		///     Closes the handle to the current mounted image.
		/// </summary>
		/// <returns> True if the session is closed; else false. </returns>
		public bool CloseSession()
		{
			Log?.StoreIndent();
			Log?.Write("Closing Session:");
			Log?.IncreaseIndent();
			Log?.Write();
			
			// A session can only be closed while the image is still mounted. Call this before
			// Unmount.
			if ( !WIMSelected )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Close Session failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			if ( !IsMounted )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Close Session failed: The selected .WIM image is not mounted.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			if (!IsSessionOpen )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Close Session failed: A Session is not open.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			
			ReportProgress(0, 0, true, "Closing Session...");

			try
			{
				//Attempts to close the session, if one is available.
				DismApi.CloseSession(dismSession);
			}
			catch ( DismException ex )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Close Session failed.");
				Log?.Write(ex);
				Log?.Write(TextLog2.LogLevels.ERROR, DismApi.GetLastErrorMessage());
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			Log?.Write("Closed Session successfully.");
			Log?.RestoreIndent();
			Log?.Write();
			// If DISM throws, IsSessionOpen stays true and Dispose will try to close the session
			// again.
			IsSessionOpen = false;
			return true;
		}
		
		//Driver Accessors

		/// <summary>
		///     Gets all available drivers in the mounted image
		/// </summary>
		/// <param name="includeInboxDrivers"> If true, include inbox drivers, else only get external drivers. </param>
		/// <param name="dismDriverPackageCollection"> Returns the drivers in a collection, null on failure. </param>
		/// <returns></returns>
		public bool GetDrivers(bool includeInboxDrivers, ref DismDriverPackageCollection dismDriverPackageCollection)
		{
			// The ref argument is left unchanged when a precondition fails. It is set to null only
			// when DISM throws.
			Log?.StoreIndent();
			Log?.Write("Retrieving DriverStore Drivers:");
			Log?.IncreaseIndent();
			Log?.Write();
			Log?.Write($"Include inbox drivers:\t{(includeInboxDrivers ? "Yes" : "No")}");
			Log?.Write();

			if ( !WIMSelected )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Retrieving DriverStore drivers failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			if ( !IsMounted )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Retrieving DriverStore drivers failed: The selected .WIM image is not mounted.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			
			if ( !IsSessionOpen )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Retrieving DriverStore drivers failed: A Session is not open.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			try
			{
				dismDriverPackageCollection = DismApi.GetDrivers(dismSession, includeInboxDrivers);
			}
			catch ( DismException ex )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Retrieving DriverStore drivers failed.");
				Log?.Write(ex);
				Log?.Write(TextLog2.LogLevels.ERROR, DismApi.GetLastErrorMessage());
				Log?.RestoreIndent();
				Log?.Write();
				dismDriverPackageCollection = null;
				return false;
			}
			
			Log?.Write($"Drivers retrieved: {dismDriverPackageCollection.Count}");
			Log?.Write();
			//Print all received drivers:
			foreach ( DismDriverPackage driverPackage in dismDriverPackageCollection )
			{
				Log?.Write($"{"Published Name:",-30}{driverPackage.PublishedName}" );
				Log?.Write($"{"Provider Name:",-30}{driverPackage.ProviderName}" );
				Log?.Write($"{"Class Name:",-30}{driverPackage.ClassName}" );
				Log?.Write($"{"Class Description:",-30}{driverPackage.ClassDescription}" );
				Log?.Write($"{"Catalog File:",-30}{driverPackage.CatalogFile}" );

				// Any signature value other than Signed or Unsigned is logged as Unknown.
				if ( driverPackage.DriverSignature == DismDriverSignature.Signed )
				{
					Log?.Write($"{"Signed:",-30}True");
				}
				else if (driverPackage.DriverSignature == DismDriverSignature.Unsigned)
				{
					Log?.Write($"{"Signed:",-30}False");
				}
				else
				{
					Log?.Write($"{"Signed:",-30}Unknown");
				}

				Log?.Write($"{"Boot Critical:",-30}{(driverPackage.BootCritical ? "Yes" : "No")}" );
				Log?.Write($"{"Inbox:",-30}{(driverPackage.InBox ? "Yes" : "No")}" );
				Log?.Write($"{"Version:",-30}{driverPackage.Version.Major}.{driverPackage.Version.Minor}.{driverPackage.Version.Build}.{driverPackage.Version.Revision}" );
				Log?.Write();
			}

			Log?.Write("Retrieved DriverStore drivers successfully.");
			Log?.RestoreIndent();
			Log?.Write();
			return true;
		}
		/// <summary>
		///     Adds a driver using the provided INF path.
		/// </summary>
		/// <param name="driverPath"> The path to the driver .INF file to add. </param>
		/// <param name="forceUnsigned"> If true, unsigned drivers will be added. </param>
		/// <returns></returns>
		public bool AddDriver(string driverPath, bool forceUnsigned)
		{
			// This method has no log header of its own and writes nothing on success. AddDrivers
			// logs the result for each file.
			if ( !WIMSelected )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Add Driver failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			if ( !IsMounted )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Add Driver failed: The selected .WIM image is not mounted.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			
			if ( !IsSessionOpen )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Add Driver failed: A Session is not open.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			try
			{
				DismApi.AddDriver(dismSession, driverPath, forceUnsigned);
			}
			catch ( DismException ex )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Add Driver failed.");
				Log?.Write(ex);
				Log?.Write(TextLog2.LogLevels.ERROR, DismApi.GetLastErrorMessage());
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Adds every .inf under driverDirectory, subfolders included. A failed driver is logged
		/// and the loop continues. Returns true only when every file was added. Cancellation is
		/// checked after each driver, so the current one always finishes. Drivers already added
		/// stay in the mounted image.
		/// </summary>
		public bool AddDrivers(string driverDirectory, bool forceUnsigned, CancellationToken cancellationToken)
		{
			Log?.StoreIndent();
			Log?.Write("Adding Drivers:");
			Log?.IncreaseIndent();
			Log?.Write();
			Log?.Write($"Driver directory: {driverDirectory}");
			Log?.Write($"Force unsigned drivers: {(forceUnsigned ? "True" : "False")}");
			Log?.Write();

			if ( !WIMSelected )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Adding Drivers failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			if ( !IsMounted )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Adding Drivers failed: The selected .WIM image is not mounted.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			
			if ( !IsSessionOpen )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Adding Drivers failed: A Session is not open.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			DirectoryInfo driverDirectoryInfo = new DirectoryInfo(driverDirectory);

			if ( !driverDirectoryInfo.Exists )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "The provided driver directory does not exist.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			
			bool hadFailures = false;
			int count = 0;

			// A pattern with a three-letter extension also matches longer extensions that start
			// with it. If no file matches, the loop is skipped and the method returns true without
			// any progress report.
			FileInfo[] files = driverDirectoryInfo.GetFiles("*.inf", SearchOption.AllDirectories);

			foreach ( FileInfo driverInfo in files )
			{
				//Add the driver, use forceUnsigned provided
				if ( AddDriver(driverInfo.FullName, forceUnsigned) )
				{
					Log?.Write($"Added:\t{driverInfo.FullName}");
				}
				else
				{
					Log?.Write(TextLog2.LogLevels.ERROR, $"Failed to Add Driver:\t{driverInfo.FullName}");
					hadFailures = true;
				}

				// count is incremented before reporting, so progress runs from 1 to N. For
				// example, the third of 10 files reports 3 / 10.
				ReportProgress(++count, files.Length, false, $"Adding Drivers: {count} / {files.Length}, {driverInfo.Name}");

				if ( cancellationToken.IsCancellationRequested )
				{
					Log?.Write(TextLog2.LogLevels.WARNING, "CANCEL OPERATION REQUESTED: Abandoning Add Driver operations.");
					Log?.RestoreIndent();
					Log?.Write();
					// A cancel returns false even if every driver so far succeeded.
					return false;
				}
			}

			Log?.Write();

			if ( !hadFailures )
			{
				Log?.Write("Added all drivers from the provided path successfully.");
			}
			else
			{
				Log?.Write(TextLog2.LogLevels.WARNING, "One or more drivers from the provided path could not be added.");
			}

			Log?.RestoreIndent();
			Log?.Write();
			return !hadFailures;
		}

		/// <summary>
		///     Removes the provided drivers from the DriverStore.
		/// </summary>
		/// <param name="dismDriverPackageCollection"> The drivers to be removed. </param>
		/// <returns></returns>
		public bool RemoveDrivers(DismDriverPackageCollection dismDriverPackageCollection, CancellationToken cancellationToken)
		{
			Log?.StoreIndent();
			Log?.Write("Removing Drivers:");
			Log?.IncreaseIndent();
			Log?.Write();

			if ( !WIMSelected )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Removing Drivers failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			if ( !IsMounted )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Removing Drivers failed: The selected .WIM image is not mounted.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			
			if ( !IsSessionOpen )
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Removing Drivers failed: A Session is not open.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			//When a remove fails... a few possible causes:
			//  - Could not be removed because it is in use.
			//  - Could not be removed because it cannot be removed.
			//  - Could not be removed because it does not exist.
			
			bool hadFailures = false;
			int count = 0;

			// Drivers are removed by PublishedName. A DismException for one driver is logged and
			// the loop moves on to the next.
			foreach ( DismDriverPackage driverPackage in dismDriverPackageCollection )
			{
				try
				{
					DismApi.RemoveDriver(dismSession, driverPackage.PublishedName);
				}
				catch ( DismException ex )
				{
					Log?.Write(TextLog2.LogLevels.ERROR, $"Failed to Remove Driver: {driverPackage.PublishedName} ({driverPackage.OriginalFileName})");
					Log?.Write(TextLog2.LogLevels.ERROR, ex.Message);
					Log?.Write(TextLog2.LogLevels.ERROR, DismApi.GetLastErrorMessage());
					hadFailures = true;
				}

				// Progress uses the collection's Count, for example 2 / 5 after the second driver.
				ReportProgress(++count, dismDriverPackageCollection.Count, false, $"Removing Drivers: {count} / {dismDriverPackageCollection.Count}, {driverPackage.PublishedName}");

				if ( cancellationToken.IsCancellationRequested )
				{
					Log?.Write(TextLog2.LogLevels.WARNING, "CANCEL OPERATION REQUESTED: Abandoning Remove Driver operations.");
					Log?.RestoreIndent();
					Log?.Write();
					return false;
				}
			}

			if ( !hadFailures )
			{
				Log?.Write("Removed all drivers from the provided path successfully.");
			}
			else
			{
				Log?.Write(TextLog2.LogLevels.WARNING, "Failed to remove one or more drivers from the DriverStore.");
			}

			Log?.RestoreIndent();
			Log?.Write();
			return !hadFailures;
		}
	}
}
