/*
 * Lets the user pick a Windows PE .wim file and adds drivers from a CALVENIX driver database to it
 * through DISM. Start runs ServiceWinPE on a worker task. That method reads the image's info,
 * connects to the repository and picks a driver database. It then fetches drivers for the OS group
 * derived from the image into a temp folder, mounts the image, can clear its existing drivers,
 * adds the fetched ones and unmounts. The Controller singleton holds the shared busy flag,
 * cancellation source, progress reporting and log, and setting IsBusy enables or disables the
 * panel's controls through Controller_PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Threading;
using System.IO;

using CyviNo;
using Microsoft.Dism;
using CyviNo.Dat;

namespace CALVENIX.Controls.Utilities
{
    public partial class WinPEBootPlus : UserControl
    {
        /// <summary>
        /// Every access goes through the shared singleton, so busy state, the cancellation source
        /// and the log are the same objects other parts of the program see.
        /// </summary>
        public Controller Controller => Controller.Instance;

        /// <summary>
        /// Holds the controls that are switched off while a run is busy. It is filled once, in
        /// OnLoad, and never includes buttonCancel.
        /// </summary>
        private List<Control> FormControls { get; set; }

        /// <summary>
        /// FormControls starts empty here and is filled in OnLoad, so Controller_PropertyChanged
        /// has a non-null list to walk even before the control loads.
        /// </summary>
        public WinPEBootPlus()
        {
            InitializeComponent();

            Dock = DockStyle.Fill;

            FormControls = new List<Control>();
        }

        /// <summary>
        /// Only the direct children of ctrl are collected; the walk is not recursive. buttonCancel
        /// is left out because its enabled state is always the opposite of the others' and is set
        /// separately.
        /// </summary>
        private void GatherControls(Control ctrl)
        {
            foreach (Control c in ctrl.Controls)
            {
                if (!ReferenceEquals(c, buttonCancel))
                {
                    FormControls.Add(c);
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Subscribed before any run can start, so the first IsBusy change from
            // buttonStart_Click already toggles the controls.
            Controller.PropertyChanged += Controller_PropertyChanged;

            GatherControls(panel);

            // Runs the path check once with the empty starting text, which leaves Start disabled
            // until a valid .wim path is entered. The handler does not read its arguments, so null
            // is accepted.
            textBoxWIMImagePath_TextChanged(this, null);

            checkBoxClearDriverStore.Checked = true;
        }

        /// <summary>
        /// Reacts only to IsBusy changes. While busy, every gathered control is disabled and Cancel
        /// is enabled; when idle, the reverse. Start is re-enabled here regardless of whether the
        /// path is still valid.
        /// </summary>
        private void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsBusy"))
            {
                if (Controller.IsBusy == true)
                {
                    foreach (Control c in FormControls)
                    {
                        c.Enabled = false;
                    }

                    buttonCancel.Enabled = true;
                }
                else
                {
                    foreach (Control c in FormControls)
                    {
                        c.Enabled = true;
                    }

                    buttonCancel.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Sets IsBusy first so the form locks before work begins. The servicing work runs on a
        /// pool thread through Task.Run, and the finally block always unlocks the form, whether the
        /// run succeeded, failed or was cancelled.
        /// </summary>
        private async void buttonStart_Click(object sender, EventArgs e)
        {
            Controller.IsBusy = true;
            buttonCancel.Enabled = true;
            // A new source is made for every run, so a cancel from an earlier run does not carry
            // over. It is assigned before the run starts, so buttonCancel_Click always reaches it.
            Controller.CancellationTokenSource = new CancellationTokenSource();

            try
            {
                await Task.Run(() =>
                {
                    // When the DISM flag on Controller is false, nothing is serviced and only a
                    // failure message is reported.
                    if (Controller.DISM == true)
                    {
                        ServiceWinPE();
                    }
                    else
                    {
                        Controller.ReportProgress(0, 0, false, "Failed to initialize DISM.");
                    }
                });
            }
            catch (Exception ex)
            {
                // Reached for exceptions that escape ServiceWinPE, such as anything other than a
                // DismException from GetImageInfo. Mount points are cleaned before the error is
                // reported so no image is left mounted.
                global::CALVENIX.Classes.CALVENIX.CleanupMountpoints();
                Controller.ReportProgress(0, 0, false, $"Error servicing Windows PE Media: {ex.Message}");
            }
            finally
            {
                buttonCancel.Enabled = false;
                Controller.IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the first WIM&lt;n&gt; folder under the app's local temp path that does not yet
        /// exist; for example, if WIM0 and WIM1 exist, it returns WIM2. The folder is not created
        /// here; the CreateSubdirectory calls that follow create it.
        /// </summary>
        private DirectoryInfo GetTempWIMDI()
        {
            DirectoryInfo di;
            int i = 0;
            do
            {
                di = new DirectoryInfo(Path.Combine(CyviNo.IO.CALVENIXPath.AppDataLocalTemp, string.Format("WIM{0}", i++)));
            }
            while (di.Exists);

            return di;
        }

        private void ServiceWinPE()
        {
            Controller.ReportProgress(0, 0, true, "Servicing Windows PE Media");
            Controller.Log?.Write("Windows PE Boot+:");
            // The indent raised here is lowered on the cancel paths and at the WIM40Base failure.
            // Other exits leave it as it is or call RestoreIndent.
            Controller.Log?.IncreaseIndent();
            Controller.Log?.Write();

            Controller.Log?.Write("Image to service:\t" + textBoxWIMImagePath.Text);
            Controller.Log?.Write("Clear DriverStore:\t" + (checkBoxClearDriverStore.Checked ? "True" : "False"));
            Controller.Log?.Write();

            WIM.WIM40Base wim = null;

            DirectoryInfo tempDir = null;

            // At this first check nothing has been created yet and wim is still null, which is why
            // the null-conditional dispose is used.
            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Cancel Requested: Please wait while temporary files are cleaned up.");
                wim?.Dispose();
                global::CALVENIX.Classes.CALVENIX.CleanupMountpoints();
                Controller.ReportProgress(0, 0, false, "Windows PE Boot+ servicing has been cancelled.");
                Controller.Log?.DecreaseIndent();
                return;
            }

            bool result;
            try
            {
                // Progress events from the WIM wrapper are forwarded to the shared ReportProgress,
                // so its mount and driver steps show up in the same progress display.
                wim = new WIM.WIM40Base(Controller.Log, null);
                wim.ProgressChanged += Controller.ReportProgress;
            }
            catch (Exception ex)
            {
                Controller.ReportProgress(0, 0, false, string.Format("Error servicing Windows PE Media: WIM40Base could not be initialized. {0}", ex.Message));
                Controller.Log?.Write(CyviNo.Log.TextLog2.LogLevels.ERROR, "Error servicing Windows PE Media: WIM40Base could not be initialized.");
                Controller.Log?.Write(ex);
                Controller.Log?.DecreaseIndent();
                return;
            }

            result = true;

            DismImageInfoCollection images;
            try
            {
                // Reads the image's metadata straight from the file without mounting it. Only
                // DismException is handled here; other exceptions reach the catch in
                // buttonStart_Click.
                images = DismApi.GetImageInfo(textBoxWIMImagePath.Text);
            }
            catch (DismException dex)
            {
                Controller.Log?.Write(CyviNo.Log.TextLog2.LogLevels.ERROR, "Error retrieving .WIM image info. Windows PE Boot+ servicing cannot continue.");
                Controller.Log?.Write(CyviNo.Log.TextLog2.LogLevels.ERROR, dex.Message);
                Controller.Log?.Write();
                wim.Dispose();
                global::CALVENIX.Classes.CALVENIX.CleanupMountpoints();
                Controller.ReportProgress(0, 0, false, "Windows PE Boot+ servicing failed: Error retrieving .WIM image info.");
                Controller.Log?.RestoreIndent();
                return;
            }

            // Each run gets its own folder, so the Mount and Drivers subfolders never collide with
            // those of an earlier run that was not cleaned up.
            tempDir = GetTempWIMDI();

            DirectoryInfo mountDI = tempDir.CreateSubdirectory("Mount");
            DirectoryInfo driversDI = tempDir.CreateSubdirectory("Drivers");

            // Connect to the CALVENIX repository
            if (!Controller.RepositoryManager.Connected)
            {
                try
                {
                    // A connection is only attempted when none exists, using the repository path
                    // and admin credentials from the registry settings. On failure, wim is
                    // disposed and the temp folder is removed before returning.
                    Controller.RepositoryManager.Connect(Controller.CALVENIX5Registry.RepositoryPath,
                        Controller.CALVENIX5Registry.RepositoryAdminDomainUser, Controller.CALVENIX5Registry.RepositoryAdminPassword);
                }
                catch (Exception ex)
                {
                    Controller.ReportProgress(0, 0, false, "Unable to connect to the Repository (check Repository Manager settings.) WinPE Boot+ cannot add drivers to this .WIM image.");
                    Controller.Log?.Write(CyviNo.Log.TextLog2.LogLevels.WARNING, "Unable to connect to the Repository. WinPE Boot+ cannot add drivers to this .WIM image. Aborting.");
                    Controller.Log?.Write(ex);
                    Controller.Log?.Write();
                    wim.Dispose();
                    tempDir.Delete(true);
                    return;
                }
            }

            // Analyze all the integrated CALVENIX Driver Databases
            if (!Controller.RepositoryManager.UDBs_Analyze() || Controller.RepositoryManager.UDBs.Count < 1)
            {
                // Reached when analysis fails or finds no databases. Nothing is mounted yet, so
                // disposing wim and removing tempDir is all the cleanup required.
                Controller.ReportProgress(0, 0, false, "Unable to connect to locate any valid CALVENIX Driver Databases within the Repository. WinPE Boot+ cannot add drivers to this .WIM image.");
                Controller.Log?.Write(CyviNo.Log.TextLog2.LogLevels.WARNING, "Unable to connect to locate any valid CALVENIX Driver Databases within the Repository. WinPE Boot+ cannot add drivers to this .WIM image. Aborting.");
                Controller.Log?.Write();
                wim.Dispose();
                tempDir.Delete(true);
                return;
            }

            List<OperatingSystemGroup> osGroups = new List<OperatingSystemGroup>();

            // Only the first image in the .wim is examined. Intel means 32-bit; any other
            // architecture is treated as 64-bit.
            bool is32bit = images.FirstOrDefault().Architecture == DismProcessorArchitecture.Intel;

            int major = images.FirstOrDefault().ProductVersion.Major;
            int minor = images.FirstOrDefault().ProductVersion.Minor;

            // The image's product version picks the OS group. For example, 6.1 on Intel gives
            // Win7X86, and 6.3 on a non-Intel architecture gives Win81X64. Any major version other
            // than 6 or 10, or a 6.x minor outside 1–3, leaves osGroups empty.
            if (major == 6)
            {
                if (minor == 1)
                {
                    if (is32bit == true)
                    {
                        osGroups.Add(CyviNo.OperatingSystemGroup.Win7X86);
                    }
                    else
                    {
                        osGroups.Add(CyviNo.OperatingSystemGroup.Win7X64);
                    }
                }
                else if (minor == 2)
                {
                    if (is32bit == true)
                    {
                        osGroups.Add(CyviNo.OperatingSystemGroup.Win8X86);
                    }
                    else
                    {
                        osGroups.Add(CyviNo.OperatingSystemGroup.Win8X64);
                    }
                }
                else if (minor == 3)
                {
                    if (is32bit == true)
                    {
                        osGroups.Add(CyviNo.OperatingSystemGroup.Win81X86);
                    }
                    else
                    {
                        osGroups.Add(CyviNo.OperatingSystemGroup.Win81X64);
                    }
                }
            }
            else if (major == 10)
            {
                if (is32bit == true)
                {
                    osGroups.Add(CyviNo.OperatingSystemGroup.Win81X86);
                }
                else
                {
                    osGroups.Add(CyviNo.OperatingSystemGroup.Win81X64);
                }
            }

            DriverUdb udb = null;
            if (string.IsNullOrEmpty(Controller.CALVENIX5Registry.SelectedUDBPath) == true)
            {
                // always use the latest UDB
                udb = Controller.RepositoryManager.UDBs_GetNewest;
            }
            else
            {
                // use the database that was selected on the Deployment Settings tab
                foreach (DriverUdb driverUdb in Controller.RepositoryManager.UDBs)
                {
                    // The path match ignores case. The loop has no break, so if several databases
                    // share the path, the last one listed is used.
                    if (string.Equals(driverUdb.Filepath, Controller.CALVENIX5Registry.SelectedUDBPath, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        udb = driverUdb;
                    }
                }

                if (udb == null)
                {
                    Controller.Log?.Write(CyviNo.Log.TextLog2.LogLevels.WARNING, "Unable to locate the Deployment Settings' selected database: " + Controller.CALVENIX5Registry.SelectedUDBPath);
                    Controller.Log?.Write(CyviNo.Log.TextLog2.LogLevels.WARNING, "Defaulting to use the latest available database.");
                    udb = Controller.RepositoryManager.UDBs_GetNewest;
                }
            }

            Controller.Log?.Write("Selected Driver Database:");
            Controller.Log?.IncreaseIndent();
            Controller.Log?.Write();
            Controller.Log?.Write("Label:\t\t" + udb.ReleaseName);
            Controller.Log?.Write("Path:\t\t" + udb.Filepath);
            Controller.Log?.Write("Version:\t" + udb.Version.ToString());
            Controller.Log?.DecreaseIndent();
            Controller.Log?.Write();

            // Drivers for osGroups are written into the Drivers folder. This assignment, not an
            // &=, sets the starting value that the later steps combine into.
            result = Controller.RepositoryManager.GetWinPECriticalDeviceDrivers(udb, osGroups, driversDI.FullName);
            // The database is closed as soon as its drivers are fetched, since nothing after this
            // reads from it.
            udb.Close();

            // This cancel check repeats after each step from here on. From this point wim exists
            // and an image may be mounted under mountDI, so each exit disposes wim before calling
            // CleanupMountpoints. Each step's result is kept, so one failed step fails the run.
            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Cancel Requested: Please wait while temporary files are cleaned up.");
                wim.Dispose();
                global::CALVENIX.Classes.CALVENIX.CleanupMountpoints();
                Controller.ReportProgress(0, 0, false, "Windows PE Boot+ servicing has been cancelled.");
                Controller.Log?.DecreaseIndent();
                return;
            }

            // Binds the chosen .wim to the Mount folder. Later steps run even if this returns
            // false; a failure shows only in the final result.
            result &= wim.SelectWIM(textBoxWIMImagePath.Text, mountDI.FullName);

            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Cancel Requested: Please wait while temporary files are cleaned up.");
                wim.Dispose();
                global::CALVENIX.Classes.CALVENIX.CleanupMountpoints();
                Controller.ReportProgress(0, 0, false, "Windows PE Boot+ servicing has been cancelled.");
                Controller.Log?.DecreaseIndent();
                return;
            }

            result &= wim.Mount();

            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Cancel Requested: Please wait while temporary files are cleaned up.");
                wim.Dispose();
                global::CALVENIX.Classes.CALVENIX.CleanupMountpoints();
                Controller.ReportProgress(0, 0, false, "Windows PE Boot+ servicing has been cancelled.");
                Controller.Log?.DecreaseIndent();
                return;
            }

            result &= wim.OpenSession();

            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Cancel Requested: Please wait while temporary files are cleaned up.");
                wim.Dispose();
                global::CALVENIX.Classes.CALVENIX.CleanupMountpoints();
                Controller.ReportProgress(0, 0, false, "Windows PE Boot+ servicing has been cancelled.");
                Controller.Log?.DecreaseIndent();
                return;
            }

            // The outcome of fetching and removing the existing drivers is not folded into result.
            // Removal also receives the cancellation token, so it can stop partway.
            if (checkBoxClearDriverStore.Checked == true)
            {
                Controller.ReportProgress(0, 0, true, "Retrieving DriverStore drivers...");
                DismDriverPackageCollection originalDrivers = null;
                // GetDrivers fills originalDrivers through the ref argument, and that list is what
                // RemoveDrivers gets.
                wim.GetDrivers(false, ref originalDrivers);

                Controller.ReportProgress(0, 0, true, "Clearing DriverStore drivers...");
                wim.RemoveDrivers(originalDrivers, Controller.CancellationTokenSource.Token);
            }

            // The second argument is true exactly when the SignedDriversOnly setting is false.
            result &= wim.AddDrivers(driversDI.FullName, !Controller.CALVENIX5Registry.SignedDriversOnly, Controller.CancellationTokenSource.Token);

            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Cancel Requested: Please wait while temporary files are cleaned up.");
                wim.Dispose();
                global::CALVENIX.Classes.CALVENIX.CleanupMountpoints();
                Controller.ReportProgress(0, 0, false, "Windows PE Boot+ servicing has been cancelled.");
                Controller.Log?.DecreaseIndent();
                return;
            }

            result &= wim.CloseSession();

            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Cancel Requested: Please wait while temporary files are cleaned up.");
                wim.Dispose();
                global::CALVENIX.Classes.CALVENIX.CleanupMountpoints();
                Controller.ReportProgress(0, 0, false, "Windows PE Boot+ servicing has been cancelled.");
                Controller.Log?.DecreaseIndent();
                return;
            }

            // Unmount is still attempted when earlier steps returned false, so the image is never
            // left mounted just because one step failed.
            result &= wim.Unmount(true);

            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Cancel Requested: Please wait while temporary files are cleaned up.");
                wim.Dispose();
                global::CALVENIX.Classes.CALVENIX.CleanupMountpoints();
                Controller.ReportProgress(0, 0, false, "Windows PE Boot+ servicing has been cancelled.");
                Controller.Log?.DecreaseIndent();
                return;
            }

            // A successful run and a failed run both end with the same dispose-then-cleanup order
            // used on the cancel paths.
            wim.Dispose();

            global::CALVENIX.Classes.CALVENIX.CleanupMountpoints();

            // The user sees a single success or failure message; the log holds the per-step
            // details behind a false result.
            if (result == true)
            {
                Controller.ReportProgress(1, 1, false, "Windows PE Boot+ servicing has completed successfully.");
                Controller.Log?.Write("Windows PE Boot+ servicing completed successfully.");
            }
            else
            {
                Controller.ReportProgress(1, 1, false, "Windows PE Boot+ servicing encountered an error and was unable to complete successfully. Please see the log file for details.");
                Controller.Log?.Write("Windows PE Boot+ servicing failed.");
            }
            Controller.Log?.Write();
        }

        /// <summary>
        /// Start is enabled only when the path names an existing file whose extension is ".wim",
        /// in any case.
        /// </summary>
        private void textBoxWIMImagePath_TextChanged(object sender, EventArgs e)
        {
            // The file must exist before its extension is checked. A missing file, or one with any
            // other extension, disables Start.
            if (File.Exists(textBoxWIMImagePath.Text))
            {
                if (new FileInfo(textBoxWIMImagePath.Text).Extension.Equals(".wim", StringComparison.OrdinalIgnoreCase))
                {
                    buttonStart.Enabled = true;
                }
                else
                {
                    buttonStart.Enabled = false;
                }
            }
            else
            {
                buttonStart.Enabled = false;
            }
        }

        /// <summary>
        /// The filter only offers .wim files. Setting the text fires TextChanged, which checks the
        /// path again and enables Start.
        /// </summary>
        private void buttonBrowseWIMImagePath_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.AddExtension = true;
            ofd.DefaultExt = ".wim";
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            ofd.Title = "Windows PE Image (.WIM)";
            ofd.ValidateNames = true;
            ofd.Multiselect = false;
            ofd.Filter = "WIM Images (.wim)|*.wim";

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                textBoxWIMImagePath.Text = ofd.FileName;
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Button2 (Cancel) is the default, so pressing Enter keeps the run going. Confirming
            // only requests cancellation; ServiceWinPE sees it at its next check or through the
            // token passed to the driver steps.
            if (MessageBox.Show("Cancelling Windows PE Boot+ will stop the servicing process as soon as possible, and all changes will be lost.\n\nAre you sure you'd like to continue?", "Cancel Windows PE Boot+", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.OK)
            {
                Controller?.CancellationTokenSource?.Cancel();
            }
        }
    }
}
