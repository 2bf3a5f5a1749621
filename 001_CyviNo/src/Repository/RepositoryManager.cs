using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyviNo.Dat;
using CyviNo.Delegates;
using CyviNo.Log;
using CyviNo.Network;

namespace CyviNo.Repository
{
    /// <summary>
    /// The repository set in the program's settings, as WinPE Boot+ uses it: connects to it, opens
    /// its driver databases and copies boot-critical drivers out of it.
    /// </summary>
    public class RepositoryManager
    {
        /// <summary>Storage and network controller classes: what Windows PE needs to boot and reach the network.</summary>
        private static readonly string[] winPECriticalDeviceClasses = { "SCSIAdapter", "HDC", "Net" };

        public event ProgressReportDelegate ProgressChanged;
        private void ReportProgress(long currentStep, long totalSteps, bool indeterminate, string message) => ProgressChanged?.Invoke(currentStep, totalSteps, indeterminate, message);

        public TextLog2 Log { get; set; }

        public bool Connected { get; private set; }

        public string Path { get; private set; }

        public List<DriverUdb> UDBs { get; } = new List<DriverUdb>();

        /// <summary>The database of the highest version, or null without databases.</summary>
        public DriverUdb UDBs_GetNewest => UDBs.OrderByDescending(udb => udb.Version).FirstOrDefault();

        /// <summary>
        /// Connects to the repository at path (a UNC path with the credentials); throws when it
        /// cannot be reached.
        /// </summary>
        public void Connect(string path, string domainUser, string password)
        {
            Connected = false;
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("No Repository path is set.");
            if (path.StartsWith("\\"))
                new NetworkConnection(path, domainUser, password);
            if (!System.IO.Directory.Exists(path))
                throw new DirectoryNotFoundException($"The Repository \"{path}\" cannot be reached.");
            Path = path;
            Connected = true;
            Log?.Write($"Connected to Repository \"{path}\".");
        }

        /// <summary>
        /// Opens each driver database in the repository's Repository folder; false when the
        /// repository is not connected or its databases cannot be listed.
        /// </summary>
        public bool UDBs_Analyze()
        {
            foreach (DriverUdb udb in UDBs) udb.Dispose();
            UDBs.Clear();
            if (!Connected) return false;
            try
            {
                var folder = new DirectoryInfo(System.IO.Path.Combine(Path, "Repository"));
                foreach (FileInfo file in folder.GetFiles("*.udb", SearchOption.TopDirectoryOnly).Where(f => !f.Name.Equals("exe.udb", StringComparison.CurrentCultureIgnoreCase)))
                {
                    try { UDBs.Add(new DriverUdb(file.FullName, string.Empty, false)); }
                    catch (Exception ex)
                    {
                        Log?.Write(TextLog2.LogLevels.WARNING, $"Unable to open the Driver Database \"{file.FullName}\".");
                        Log?.Write(ex);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log?.Write(TextLog2.LogLevels.ERROR, "Unable to list the Repository's Driver Databases.");
                Log?.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Copies the files of udb's storage and network controller drivers for osGroups from the
        /// repository into destination, one folder per driver. False when a file is missing.
        /// </summary>
        public bool GetWinPECriticalDeviceDrivers(DriverUdb udb, List<OperatingSystemGroup> osGroups, string destination)
        {
            bool result = true;
            // DriverUdb reads no operating systems as all of them; here none means no drivers.
            var drivers = osGroups.Count == 0 ? new List<DriverUdb.QueryResult>() : udb.GetDriversByClass(winPECriticalDeviceClasses, osGroups);
            int count = 0;
            foreach (var driver in drivers)
            {
                ReportProgress(++count, drivers.Count, false, $"Gathering Windows PE critical drivers... {UI.Misc.FormatProgress(count, drivers.Count)}");
                foreach (var file in udb.GetDriverFileInfo(driver.Id))
                {
                    string source = System.IO.Path.Combine(Path, file.RepositoryPath.Replace('\\', System.IO.Path.DirectorySeparatorChar));
                    string target = System.IO.Path.Combine(destination, driver.Id.ToString(), file.PkgInstallPath.Replace('\\', System.IO.Path.DirectorySeparatorChar));
                    if (!System.IO.File.Exists(source))
                    {
                        Log?.Write(TextLog2.LogLevels.WARNING, $"Driver file missing from the Repository: \"{source}\"");
                        result = false;
                        continue;
                    }
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                    System.IO.File.Copy(source, target, true);
                }
            }
            return result;
        }
    }
}
