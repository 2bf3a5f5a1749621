/*
 * Holds the application's single controller, created on first use of Instance, which owns the log,
 * the settings registry, the repository managers, the license key and the DISM session. The
 * constructor configures and starts the log, creates the registry, and wires both repository
 * managers' progress events into ReportProgress, which re-raises them as ProgressChanged. IsBusy
 * and LicenseKey raise PropertyChanged so bound UI can follow them. DISM is initialised lazily on
 * the first successful read of the DISM property. Dispose releases the registry, stops the log
 * thread, and shuts DISM down only if it was initialised.
 */
using CyviNo;
using CyviNo.Repository;
using CyviNo.IO;
using CyviNo.Log;
using Microsoft.Dism;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CALVENIX5;
using System.IO;
using CyviNo.Enumerations;

namespace CALVENIX
{
    public class Controller : CyviNo.Interfaces.IBusy, CyviNo.Interfaces.IReportProgress, INotifyPropertyChanged, IDisposable
    {
        private bool isBusy;
        /// <summary>
        /// Set once cleanup has run, so a later Dispose call does nothing.
        /// </summary>
        private bool disposing;
        private static Controller instance;
        private CyviNo.LicenseKey licenseKey;
        /// <summary>
        /// True only after DismApi.InitializeEx succeeded; DISM reads it to skip re-initialising,
        /// and Dispose reads it to decide whether Shutdown is needed.
        /// </summary>
        private bool dism;

        public event CyviNo.Delegates.ProgressReportDelegate ProgressChanged;
        /// <summary>
        /// Both repository managers are subscribed here in the constructor, so their progress
        /// reaches this event's listeners.
        /// </summary>
        public void ReportProgress(long current, long total, bool indeterminate, string message) { ProgressChanged?.Invoke(current, total, indeterminate, message); }

        // For INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        /// <summary>
        /// The setter raises "IsBusy" on every assignment, even if the value is unchanged, so bound
        /// Enabled properties are re-read.
        /// </summary>
        public bool IsBusy { get { return isBusy; } set { isBusy = value; NotifyPropertyChanged("IsBusy"); } }

        /// <summary>
        /// disposing is true from Dispose() and false from the finalizer; in the second case
        /// managed objects are left alone, but DISM is still shut down.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposing)
            {
                if (disposing)
                {
                    BbRegistry?.Dispose();
                    Log?.StopLogThread();
                }
                if (dism) DismApi.Shutdown();
                this.disposing = true;
            }
        }
        ~Controller() { Dispose(false); }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public RepositoryManager RepositoryManager { get; private set; }
        public RepositoryManager2 RepositoryManager2 { get { return RepositoryManager2.Instance; } }
        public CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// Reading this has a side effect: the first successful read starts DISM logging to
        /// dism.log under ProgramData; a failed attempt leaves the flag false, so the next read
        /// tries again.
        /// </summary>
        public bool DISM
        {
            get
            {
                if (dism) return true;
                try
                {
                    DismApi.InitializeEx(DismLogLevel.LogErrorsWarningsInfo, Path.Combine(CALVENIXPath.ProgramData, "dism.log"));
                    dism = true;
                    return true;
                }
                catch (Exception ex)
                {
                    // Only the inner exceptions are shown, each in its own box; the outer
                    // exception is written to the log below.
                    for (var inner = ex.InnerException; inner != null; inner = inner.InnerException) MessageBox.Show(inner.Message);
                    Log?.Write(TextLog2.LogLevels.ERROR, "Error initializing DISM.");
                    Log?.Write(ex);
                    Log?.Write();
                    dism = false;
                    return false;
                }
            }
        }

        public CyviNo.BbRegistry BbRegistry { get { return CALVENIX5Registry; } }
        public CALVENIX5Registry CALVENIX5Registry { get; private set; }

        public ReleaseChannels ReleaseChannel
        {
            get
            {
                // Development is checked first, so if both flags are set the channel is
                // Development.
                if (BbRegistry.Development) return ReleaseChannels.Development;
                else if (BbRegistry.Beta) return ReleaseChannels.Beta;
                else return ReleaseChannels.Stable;
            }
        }

        public CyviNo.LicenseKey LicenseKey
        {
            // Returns the cached key if one exists, null if the registry holds an empty key, and
            // otherwise builds the key once and caches it.
            get
            {
                // Prevents new LicenseKey from being created unnecessarily
                if (licenseKey != null) return licenseKey;
                else if (string.IsNullOrEmpty(BbRegistry?.LicenseKey)) return null;
                else return licenseKey = new CyviNo.LicenseKey(this.BbRegistry.LicenseKey);
            }
            set
            {
                licenseKey = value;
                // Stores the key's EncryptedKey as the registry string that the getter builds a
                // LicenseKey from.
                this.BbRegistry.LicenseKey = value.EncryptedKey;
                NotifyPropertyChanged("LicenseKey");
            }
        }

        /// <summary>
        /// The password of .imp repository archives (Import), from the program's settings.
        /// </summary>
        public static string IMPPassword { get { return Instance.CALVENIX5Registry.IMPPassword; } }

        public string ExecutionPath { get { return Assembly.GetExecutingAssembly().Location; } }

        public string Version
        {
            get
            {
                // Reads the file version of the executing assembly at ExecutionPath.
                return System.Diagnostics.FileVersionInfo.GetVersionInfo(ExecutionPath).FileVersion;
            }
        }

        /// <summary>
        /// Builds the controller on first access; later calls return that same object.
        /// </summary>
        public static Controller Instance { get { return instance ?? (instance = new Controller()); } }

        public TextLog2 Log { get; private set; } = new TextLog2();

        /// <summary>
        /// Log is set up and started before the header is written, and the registry is created
        /// before RepositoryManager2 receives BbRegistry, which returns that registry.
        /// </summary>
        private Controller()
        {
            Log.LogPath = Path.Combine(CALVENIXPath.ProgramData, "UIUPM.log");
            Log.LogTitle = "UIUPM";
            Log.LogLevel = TextLog2.LogLevels.INFO;
            Log.StartLogThread();
            Log.WriteLogHeader("Universal Imaging Utility Plug-in Manager " + Version);
            CALVENIX5Registry = new CALVENIX5Registry();
            RepositoryManager = new RepositoryManager();
            RepositoryManager.ProgressChanged += ReportProgress;
            RepositoryManager.Log = Log;
            RepositoryManager2.BbRegistry = this.BbRegistry;
            RepositoryManager2.ProgressChanged += ReportProgress;
            RepositoryManager2.Log = Log;
            // If the stored string cannot become a LicenseKey, the exception is swallowed and the
            // field stays null, so later reads retry through the getter.
            try { LicenseKey = new CyviNo.LicenseKey(CALVENIX5Registry.LicenseKey); }
            catch (Exception) { }
        }
    }
}
