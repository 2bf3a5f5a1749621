using CyviNo.Azure;
using CyviNo.Delegates;
using CyviNo.Interfaces;
using CyviNo.IO;
using CyviNo.Log;
using CyviNo.Network;
using CyviNo.Threading;
using CyviNo.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace CyviNo.Repository
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Repository : IReportProgress
    {
        // CALVENIX BLOB Manager
        [Browsable(false)]
        public CALVENIXBlobManager UIUBM { get; private set; } = new CALVENIXBlobManager();

        #region Events
        public event ProgressReportDelegate ProgressChanged;
        public void ReportProgress(long currentStep, long totalSteps, bool indeterminate, string message) => ProgressChanged?.Invoke(currentStep, totalSteps, indeterminate, message);
        #endregion

        #region Properties

        #region CALVENIX Repository General Information
        [Browsable(false)]
        public RepositoryManager2 RepositoryManager => RepositoryManager2.Instance;

        [Category("Universal Imaging Utility Repository"),
        DisplayName("\t\t\tAccessible"),
        Description("The Domain User Name being used to access the CALVENIX Repository with read/write access for servicing."),
        TypeConverter(typeof(AccessErrorConverter)),
        ReadOnly(true)]
        public string AccessError { get; private set; }
        [Browsable(false)]
        public string Label { get; set; }
        [Browsable(false)]
        public string Path { get; set; }
        [Browsable(false)]
        private string PathINI { get; set; }
        [Category("Universal Imaging Utility Repository"),
        DisplayName("\t\t\tDomain\\User Name"),
        Description("The Domain\\User Name being used to access the CALVENIX Repository with read/write access for servicing."),
        TypeConverter(typeof(UserNameConverter)),
        ReadOnly(true)]
        public string DomainUser { get; set; }
        [Category("Universal Imaging Utility Repository"),
        DisplayName("\t\t\tPassword"),
        Description("The Password associated with Domain\\User Name being used to access the CALVENIX Repository with read/write access for servicing."),
        TypeConverter(typeof(PasswordConverter)),
        ReadOnly(true)]
        public string Password { get; set; }
        [Browsable(false)]
        public DirectoryInfo DirectoryInfo_Root { get; private set; }
        [Browsable(false)]
        public DirectoryInfo DirectoryInfo_AMD64 { get; private set; }
        [Browsable(false)]
        public DirectoryInfo DirectoryInfo_X86 { get; private set; }
        [Browsable(false)]
        public DirectoryInfo DirectoryInfo_Components { get; private set; }
        [Browsable(false)]
        public DirectoryInfo DirectoryInfo_Components_AMD64 { get; private set; }
        [Browsable(false)]
        public DirectoryInfo DirectoryInfo_Components_X86 { get; private set; }
        [Browsable(false)]
        public DirectoryInfo DirectoryInfo_Custom { get; private set; }
        [Browsable(false)]
        public DirectoryInfo DirectoryInfo_ADKBasicCaptures { get; private set; }
        [Browsable(false)]
        public DirectoryInfo DirectoryInfo_DiscoveryTool { get; private set; }
        [Browsable(false)]
        public DirectoryInfo DirectoryInfo_Repository { get; private set; }
        [Browsable(false)]
        public FileInfo FileInfo_RepositorySettings { get; private set; }
        [Browsable(false)]
        public FileInfo FileInfo_CALVENIXPrep_AMD64 { get; private set; }
        [Browsable(false)]
        public FileInfo FileInfo_CALVENIXPrep_X86 { get; private set; }
        [Browsable(false)]
        public FileInfo FileInfo_CALVENIXPrep_Components_AMD64 { get; private set; }
        [Browsable(false)]
        public FileInfo FileInfo_CALVENIXPrep_Components_X86 { get; private set; }
        [Browsable(false)]
        public Version Version_CALVENIXPrep_AMD64 { get; private set; }
        [Browsable(false)]
        public Version Version_CALVENIXPrep_X86 { get; private set; }
        [Browsable(false)]
        public Version Version_CALVENIXPrep_Components_AMD64 { get; private set; }
        [Browsable(false)]
        public Version Version_CALVENIXPrep_Components_X86 { get; private set; }

        #endregion

        #region Counts and Sizes
        [Category("Universal Imaging Utility Repository"),
        DisplayName("\t\tDatabases"),
        Description("The total number of CALVENIX Driver Databases within this CALVENIX Repository."),
        TypeConverter(typeof(CountConverter)),
        ReadOnly(true)]
        public int Count_Databases => Databases.Count;
        [Category("Universal Imaging Utility Repository"),
        DisplayName("\t\tFiles"),
        Description("The total number of files within this CALVENIX Repository."),
        TypeConverter(typeof(CountConverter)),
        ReadOnly(true)]
        public long Count_RepositoryFiles { get; private set; }
        [Category("Universal Imaging Utility Repository"),
        DisplayName("\t\tDirectories"),
        Description("The total number of directories within this CALVENIX Repository."),
        TypeConverter(typeof(CountConverter)),
        ReadOnly(true)]
        public long Count_RepositoryDirectories { get; private set; }
        [Category("Universal Imaging Utility Repository"),
        DisplayName("\t\tSize"),
        Description("The total size of this CALVENIX Repository."),
        TypeConverter(typeof(SizeConverter)),
        ReadOnly(true)]
        public double Size_Repository { get; private set; }

        // Driver Files Information
        [Category("Universal Imaging Utility Repository"),
        DisplayName("\tFiles (Drivers)"),
        Description("The total number of driver files within this CALVENIX Repository."),
        TypeConverter(typeof(CountConverter)),
        ReadOnly(true)]
        public long Count_DriverFiles { get; private set; }
        [Category("Universal Imaging Utility Repository"),
        DisplayName("\tSize (Drivers)"),
        Description("The total size of the driver files contained within this CALVENIX Repository."),
        TypeConverter(typeof(SizeConverter)),
        ReadOnly(true)]
        public double Size_Drivers { get; private set; }
        #endregion

        #region Settings (/repository/settings.ini)
        [Browsable(false)]
        private TextLog2 Log => RepositoryManager.Log;
        [Category("Universal Imaging Utility Repository"),
        DisplayName("Settings"),
        Description("Settings specific to this CALVENIX Repository and it's management. These settings are stored in the \"Settings.ini\" file in the root of the Repository."),
        TypeConverter(typeof(ExpandableObjectConverter))]
        public Settings Settings { get; private set; } = new Settings();
        #endregion

        #region Discovery Tool (/repository/Discovery/*.uiudt)
        [Category("Universal Imaging Utility Repository"),
        DisplayName("Discovery Tool"),
        Description("Represents the CALVENIX Discovery Tool analyses within this CALVENIX Repository's \"Discovery Tool\" directory. Discovery Tool Analysis files (*.uiudt) can be placed within this directory and used to pare the CALVENIX Repository to only provide driver support for the provided Make/Model(s).")]
        public DiscoveryTool DiscoveryTool { get; private set; } = new DiscoveryTool();
        #endregion

        #region Databases (/_repository/*.ubd)
        [DisplayName("CALVENIX Driver Databases"),
        Description("Represents the CALVENIX Driver Databases that are present within this CALVENIX Repository.")]
        public DatabaseCollection Databases { get; private set; } = new DatabaseCollection();
        #endregion
        #endregion

        #region Methods

        #region Misc
        public override string ToString() => Path;
        #endregion

        #region Accessor
        public void CheckAccessibility()
        {
            Log.WriteSectionHeader("Connecting to Repository:");
            
            if (string.IsNullOrEmpty(Path)) {
                string err_msg = "The provided Repository path is NULL or empty.";
                AccessError = err_msg;
                Log.Write(TextLog2.LogLevels.ERROR, err_msg);
                Log.RestoreIndent();
                return;
            }
            Log.Write($"Path: {Path}");
            Log.Write();

            // Determine Repository's supported path structure.
            if (Path.StartsWith("\\")) {
                // Network UNC Path.
                try {
                    NetworkConnection networkConnection = new NetworkConnection(Path, DomainUser, Password);
                    Log.Write("Network connection to Repository established with network credentials successfully.");
                }
                catch (Win32Exception win32Exception) {
                    string err_msg = $"Error connecting to Repository: {win32Exception.Message} ({win32Exception.NativeErrorCode.ToString()})";
                    AccessError = $"{win32Exception.Message} ({win32Exception.NativeErrorCode.ToString()})";
                    Log.Write(TextLog2.LogLevels.ERROR, err_msg);
                    Log.Write();
                    Log.RestoreIndent();
                    return;
                }
            }
            else {
                // Local, Network, or Removable Drive Path
                DriveInfo driveInfo = null;
                try {
                    driveInfo = new DriveInfo(Path);
                }
                catch (Exception ex) {
                    string err_msg = $"Error connecting to Repository: {ex.Message}";
                    AccessError = ex.Message;
                    Log.Write(TextLog2.LogLevels.ERROR, err_msg);
                    Log.Write();
                    Log.RestoreIndent();
                    return;
                }

                if (driveInfo.DriveType != DriveType.Fixed && driveInfo.DriveType != DriveType.Network && driveInfo.DriveType != DriveType.Removable) {
                    string err_msg = $"The selected drive type is not supported: {driveInfo.DriveType.ToString()}";
                    AccessError = err_msg;
                    Log?.Write(TextLog2.LogLevels.WARNING, err_msg);
                    Log?.Write();
                    Log?.RestoreIndent();
                    return;
                }
            }

            if (!System.IO.Directory.Exists(Path)) {
                string err_msg = $"The provided path does not exist.";
                AccessError = err_msg;
                Log.Write(TextLog2.LogLevels.ERROR, err_msg);
                Log.RestoreIndent();
                return;
            }

            // Test Read/Write permissions on the Repository path.
            try {
                // Create a temporary file, upon any IOException we will assume we are not able to create files within the specified directory.
                using (FileStream fs = System.IO.File.Create(path: System.IO.Path.Combine(Path, System.IO.Path.GetRandomFileName()), bufferSize: 1, options: FileOptions.DeleteOnClose)) { }
                Log.Write("Verified Read/Write permissions.");
            }
            catch (Exception ex) {
                string err_msg = $"Error verifying write permission to Repository: {Path}. Please ensure write permissions are granted.";
                AccessError = err_msg;
                Log.Write(TextLog2.LogLevels.ERROR, $"Error verifying Read/Write permission to the Repository: {ex.Message}");
                Log.Write();
                Log.RestoreIndent();
                return;
            }

            // All access checks are clear, continue to documentation collection
            AccessError = null;
            Log.Write("Path:\t\t" + Path);
            Log.Write("Domain\\User:\t" + DomainUser);
            Log.Write("Password:\t" + new string('•', Password?.Length ?? 0));
            Log.WriteSectionEnd("Connected successfully.");
            return;
        }
        #endregion

        #region CALVENIX Repository Analysis
        public Tuple<long, long, long> Analyze_FileStructure(IProgress<Tuple<long, long, long>> progress, CancellationToken token)
        {            
            CheckAccessibility();
            if (!string.IsNullOrEmpty(AccessError)) return Tuple.Create(0L, 0L, 0L); // If there are access errors for the CALVENIX Repository, do not analyze it.

            // ACCESSED/CHECKED, CONTINUE
            this.DirectoryInfo_Root = new DirectoryInfo(Path);
            // COUNT ALL FILES/DIRECTORIES/TOTAL SIZE
            Tuple<long, long, long> countsSizes = CyviNo.IO.Directory.CountFilesSizeDirectories(this.DirectoryInfo_Root.FullName, true, new Progress<Tuple<long, long, long>>((value) => progress?.Report(value)), token);
            Count_RepositoryFiles = countsSizes.Item1;
            Count_RepositoryDirectories = countsSizes.Item2;
            Size_Repository = countsSizes.Item3;

            Settings_Initialize();

            #region Build Standard CALVENIX Directorie(s) Paths
            this.DirectoryInfo_AMD64 = DirectoryInfo_Root.CreateSubdirectory(@"AMD64");
            this.DirectoryInfo_X86 = DirectoryInfo_Root.CreateSubdirectory(@"X86");
            this.DirectoryInfo_Components = DirectoryInfo_Root.CreateSubdirectory(@"Components");
            this.DirectoryInfo_Components_AMD64 = DirectoryInfo_Components.CreateSubdirectory(@"AMD64");
            this.DirectoryInfo_Components_X86 = DirectoryInfo_Components.CreateSubdirectory(@"X86");
            this.DirectoryInfo_Custom = DirectoryInfo_Root.CreateSubdirectory(@"Custom");
            this.DirectoryInfo_ADKBasicCaptures = DirectoryInfo_Root.CreateSubdirectory(@"ADK Basic Captures");
            this.DirectoryInfo_DiscoveryTool = DirectoryInfo_Root.CreateSubdirectory(@"Discovery Tool");
            this.DirectoryInfo_Repository = DirectoryInfo_Root.CreateSubdirectory(@"Repository");
            this.FileInfo_RepositorySettings = new FileInfo(System.IO.Path.Combine(DirectoryInfo_Root.FullName, "Settings.ini"));
            this.FileInfo_CALVENIXPrep_AMD64 = new FileInfo(System.IO.Path.Combine(DirectoryInfo_AMD64.FullName, "uiuprep.exe"));
            this.FileInfo_CALVENIXPrep_X86 = new FileInfo(System.IO.Path.Combine(DirectoryInfo_X86.FullName, "uiuprep.exe"));
            this.FileInfo_CALVENIXPrep_Components_AMD64 = new FileInfo(System.IO.Path.Combine(DirectoryInfo_Components_AMD64.FullName, "uiuprep.exe"));
            this.FileInfo_CALVENIXPrep_Components_X86 = new FileInfo(System.IO.Path.Combine(DirectoryInfo_Components_X86.FullName, "uiuprep.exe"));

            this.Version_CALVENIXPrep_AMD64 = CyviNo.IO.File.GetFileVersion(this.FileInfo_CALVENIXPrep_AMD64.FullName);
            this.Version_CALVENIXPrep_X86 = CyviNo.IO.File.GetFileVersion(this.FileInfo_CALVENIXPrep_X86.FullName);
            this.Version_CALVENIXPrep_Components_AMD64 = CyviNo.IO.File.GetFileVersion(this.FileInfo_CALVENIXPrep_Components_AMD64.FullName);
            this.Version_CALVENIXPrep_Components_X86 = CyviNo.IO.File.GetFileVersion(this.FileInfo_CALVENIXPrep_Components_X86.FullName);
            #endregion

            // UPDATE DRIVER FILES COUNTS AND SIZE
            countsSizes = CyviNo.IO.Directory.CountFilesSizeDirectories(DirectoryInfo_Repository.FullName, false, new Progress<Tuple<long, long, long>>((value) => progress?.Report(value)), token);
            Count_DriverFiles = countsSizes.Item1;
            Size_Drivers = countsSizes.Item3;
            LogRepositoryDetails();
            return countsSizes;
        }
        public void Analyze_Databases_Metadata()
        {
            if (!string.IsNullOrEmpty(AccessError)) return;
            Databases.Clear();

            // Get the list of Database files.
            List<FileInfo> databaseFilePaths = DirectoryInfo_Repository.GetFiles("*.udb", SearchOption.TopDirectoryOnly).ToList();
            // Remove bad exe.udb file.
            databaseFilePaths.RemoveAll(b => b.Name.Equals("exe.udb", StringComparison.CurrentCultureIgnoreCase));

            // Initialize objects for each Database file.
            foreach (FileInfo databaseFile in databaseFilePaths) {
                Databases.Add(new Database(databaseFile));
            }

            // Analyze Database(s) Metadata
            int count = 0;
            Parallel.ForEach(Databases, new ParallelOptions { MaxDegreeOfParallelism = RepositoryManager2.Instance.BbRegistry.Multithreaded ? -1 : 1 }, (database) => {
                database.Analyze_Metadata();
                ReportProgress(System.Threading.Interlocked.Increment(ref count), Databases.Count, false, "Analyzing Database(s) Metadata... " + Misc.FormatProgress(count, Databases.Count));
            });

            // Sort the Databases collection newest first, so Databases_Cleanup keeps the three latest.
            Databases.Sort((a, b) => Comparer<Version>.Default.Compare(b.Version, a.Version));
        }
        public void Analyze_Databases_Drivers()
        {
            if (!string.IsNullOrEmpty(AccessError)) return;

            // Analyze each Database's contained drivers.
            ParallelProgressManager ppm = new ParallelProgressManager();
            Parallel.ForEach(Databases, new ParallelOptions { MaxDegreeOfParallelism = RepositoryManager2.Instance.BbRegistry.Multithreaded ? -1 : 1 }, (database) => {
                ProgressReportDelegate progressChanged = new ProgressReportDelegate((current, total, indeterminate, msg) => {
                    Tuple<long, long> progress = ppm.SetGetProgress(database.GetHashCode(), current, total);
                    ReportProgress(progress.Item1, progress.Item2, false, "Analyzing Database(s)... " + Misc.FormatProgress(progress.Item1, progress.Item2) + ")");
                });
                database.ProgressChanged += progressChanged;
                database.Analyze_Drivers();
                database.ProgressChanged -= progressChanged;
            });
        }
        #endregion

        #region Database Collection Management
        public void Databases_Remove(Database database)
        {
            if (Databases.Remove(database)) {
                try {
                    database.FileInfo.Delete();
                } catch (Exception ex) {
                    Log?.Write(TextLog2.LogLevels.WARNING, $"Error deleting Database: {database.FileInfo.FullName} from Repository: {this.Path}");
                    Log?.Write(ex);
                }
                Log?.Write($"Removed Database: {database.FileInfo.Name} from Repository: {this.Path} successfully.");
            }
        }
        public void Databases_Cleanup()
        {
            Log?.Write($"Cleaning up Databases in Repository: {this.Path}");
            if (Databases.Count < 4) {
                Log?.Write($"Three or fewer Databases exist in Repository: {this.Path}, there is no clean up to do.");
                return;
            }
            while (Databases.Count > 3)
            {
                Databases_Remove(this.Databases[3]);
            }
        }
        #endregion

        #region Log
        private void LogRepositoryDetails()
        { 
            Log.WriteSectionHeader(this.Label + $" (\"{this.Path}\") Repository Info:");
                Log.Write($"Label:\t\t\t{Label}");
                Log.Write($"Path:\t\t\t{Path}");
                Log.Write($"Accessible:\t\t{(string.IsNullOrEmpty(AccessError) ? "Yes" : $"No ({AccessError})")}");
                
            if (string.IsNullOrEmpty(AccessError)) {
                Log.Write($"Domain\\User Account:\t{(!string.IsNullOrEmpty(DomainUser) ? $"{DomainUser}" : "None")}");
                Log.Write($"Password:\t\t{(!string.IsNullOrEmpty(Password) ? $"{new string('•', Password.Length)}" : "None")}");
                Log.Write($"Files:\t\t\t{Count_RepositoryFiles.ToString("N0")}");
                Log.Write($"Size:\t\t\t{CyviNo.IO.Utilities.CalculateBytesSuffix(Size_Repository)}");
                Log.Write();

                Log.WriteSectionHeader("Settings:");
                Log.Write($"Last Edit: {(!string.IsNullOrEmpty(Settings.LastEditUser) ? $"{Settings.LastEditUser}" : "None")}");
                Log.Write();

                Log.WriteSectionHeader("Supported Platforms:");
                Log.Write($"Windows 8.1-10 AMD64:\t\t{Settings.Platforms.WIN810_AMD64.ToString()}");
                Log.Write($"Windows 8.1-10 X86:\t\t{Settings.Platforms.WIN810_X86.ToString()}");
                Log.WriteSectionEnd();

                Log.WriteSectionHeader("Updating:");
                Log.Write($"Release Channel:\t\t{Settings.Updates.ReleaseChannel.ToString()}");
                Log.Write($"Components:\t\t\t{Settings.Updates.Components.ToString()}");
                Log.Write($"Database:\t\t\t{Settings.Updates.Database.ToString()}");
                Log.Write($"CRC Validation:\t\t\t{Settings.Updates.CRCValidation.ToString()}");
                Log.WriteSectionEnd();
                Log.WriteSectionEnd();
            }
            Log.WriteSectionEnd();
        }
        #endregion

        #region Private Methods
        public void Analyze_DiscoveryToolAnalyses()
        {
            // Clear Discovery Tool Analyses set
            if (!string.IsNullOrEmpty(AccessError)) return;
            DiscoveryTool.Count_Devices = 0;
            DiscoveryTool.UniqueDevices.Clear();
            DiscoveryTool.Analyses.Clear();

            // Parse Discovery Tool Analyses
            int count = 0;
            List<FileInfo> discoveryToolAnalysesFileInfo = DirectoryInfo_DiscoveryTool.GetFiles("*.uiudt", SearchOption.TopDirectoryOnly).ToList();
            foreach (FileInfo analysisFileInfo in discoveryToolAnalysesFileInfo)
            {
                DiscoveryToolAnalysis analysis;
                string[] analysisFileName = analysisFileInfo.Name.Split(new string[] { " - " }, StringSplitOptions.None);
                if (analysisFileName.Length == 3)
                {
                    analysis = new DiscoveryToolAnalysis
                    {
                        Manufacturer = analysisFileName[0],
                        Model = analysisFileName[1],
                        Date = analysisFileName[2]
                    };
                }
                else if (analysisFileName.Length == 2)
                {
                    analysis = new DiscoveryToolAnalysis
                    {
                        Manufacturer = analysisFileName[0],
                        Model = analysisFileName[1]
                    };
                }
                else
                {
                    analysis = new DiscoveryToolAnalysis
                    {
                        Manufacturer = analysisFileName[0]
                    };
                }
                analysis.Manufacturer = analysis.Manufacturer.ToUpper().Trim();
                analysis.Model = analysis.Model.ToUpper().Trim();
                analysis.Date = analysis.Date.Replace(".uiudt", "").ToUpper().Trim();

                // Read and track IDs within the Discovery Tool Analysis file.
                using (StreamReader sReader = new StreamReader(analysisFileInfo.FullName))
                {
                    while (!sReader.EndOfStream)
                    {
                        string line = sReader.ReadLine();
                        if (line.Contains("<HardwareIDs>"))
                        {
                            line = line.Replace("<HardwareIDs>", "")
                                    .Replace("</HardwareIDs>", "")
                                    .Replace("\t", "")
                                    .Replace("amp;", "");

                            analysis.HardwareIDs.Add(line);
                            DiscoveryTool.Count_Devices++;
                            DiscoveryTool.UniqueDevices.Add(line);
                        }
                    }
                }

                DiscoveryTool.Count_Analyses = discoveryToolAnalysesFileInfo.Count;
                DiscoveryTool.Analyses.Add(analysis);
                ReportProgress(Interlocked.Increment(ref count), discoveryToolAnalysesFileInfo.Count, false, "Analyzing Discovery Tool Analyses... " + Misc.FormatProgress(count, discoveryToolAnalysesFileInfo.Count) + ")");
            }
        }
        private void Settings_Initialize()
        {
            // A repeated analysis subscribes once, and reading the file below rewrites nothing.
            this.Settings.PropertyChanged -= Settings_PropertyChanged;
            PathINI = System.IO.Path.Combine(this.DirectoryInfo_Root.FullName, "Settings.ini");
            if (System.IO.File.Exists(PathINI))
            {
                using (StreamReader sr = new StreamReader(PathINI))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();

                        if (line.Contains("LASTEDIT")) { string[] lastEdit = line.Replace("LASTEDIT=", "").Split(new char[] { ',' }); this.Settings.LastEditUser = $"{lastEdit[0]} @ {lastEdit[1]}"; }

                        if (line.Contains("WIN810AMD64")) { this.Settings.Platforms.WIN810_AMD64 = line.Contains("TRUE"); }
                        if (line.Contains("WIN810X86")) { this.Settings.Platforms.WIN810_X86 = line.Contains("TRUE"); }

                        if (line.Contains("RELEASECHANNEL")) { this.Settings.Updates.ReleaseChannel = line.Contains("STABLE") ? Settings.Updating.ReleaseChannels.Stable : Settings.Updating.ReleaseChannels.Test; }
                        if (line.Contains("COMPONENTS")) { this.Settings.Updates.Components = line.Contains("TRUE"); }
                        if (line.Contains("DATABASE")) { this.Settings.Updates.Database = line.Contains("TRUE"); }
                        if (line.Contains("DISCOVERYTOOL")) { this.Settings.Updates.DiscoveryTool = line.Contains("TRUE"); }
                        if (line.Contains("CRCVALIDATION")) { this.Settings.Updates.CRCValidation = line.Contains("TRUE"); }
                    }
                }
            }

            this.Settings.PropertyChanged += Settings_PropertyChanged;
        }
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string user = WindowsIdentity.GetCurrent().Name.ToUpper();
            string datetime = DateTime.Now.ToString();

            this.Settings.LastEditUser = $"{user} @ {datetime}";
            Task.Run(() => {
                using (StreamWriter sw = new StreamWriter(PathINI, false))
                {
                    sw.WriteLine("[Repository Settings]");
                    sw.WriteLine($"LASTEDIT={user},{datetime}");

                    sw.WriteLine();
                    sw.WriteLine("[Supported Platforms]");
                    sw.WriteLine($"WIN810AMD64={this.Settings.Platforms.WIN810_AMD64.ToString().ToUpper()}");
                    sw.WriteLine($"WIN810X86={this.Settings.Platforms.WIN810_X86.ToString().ToUpper()}");
                    sw.WriteLine();
                    sw.WriteLine("[Updating]");
                    sw.WriteLine($"RELEASECHANNEL={this.Settings.Updates.ReleaseChannel.ToString().ToUpper()}");
                    sw.WriteLine($"COMPONENTS={this.Settings.Updates.Components.ToString().ToUpper()}");
                    sw.WriteLine($"DATABASE={this.Settings.Updates.Database.ToString().ToUpper()}");
                    sw.WriteLine($"DISCOVERYTOOL={this.Settings.Updates.DiscoveryTool.ToString().ToUpper()}");
                    sw.WriteLine($"CRCVALIDATION={this.Settings.Updates.CRCValidation.ToString().ToUpper()}");
                }
            });
        }
        #endregion

        #endregion
    }
}
