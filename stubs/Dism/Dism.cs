// STAND-IN: a plain stand-in for the managed DISM API (Microsoft.Dism), which is not served
// anywhere; DISM itself is part of Windows. It holds only the members CALVENIX's Controller,
// WIM/WIM40Base and WinPEBootPlus call, and hands the image work to wimlib-imagex (Debian's
// wimtools):
// - GetImageInfo reads each image's architecture and version from the WIM's XML data;
// - MountImage extracts the image into the mount folder; UnmountImage with commit writes the
//   folder back into that image of the .wim (its XML data kept), without commit discards it;
// - drivers are driver packages in the mounted image's driver store: AddDriver copies the .inf's
//   folder to Windows\System32\DriverStore\FileRepository\<inf>_<n> and publishes the .inf as
//   Windows\INF\oem<n>.inf; a package without a catalog file (CatalogFile= naming a file that is
//   there) is unsigned and refused unless forced. GetDrivers lists the published packages (and,
//   when asked, the other .inf files in Windows\INF as inbox ones); RemoveDriver removes one.
// It does not service Windows itself: no registry, no driver installation, no signature checks
// beyond the catalog file being present.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Microsoft.Dism
{
    public enum DismLogLevel { LogErrors = 0, LogErrorsWarnings = 1, LogErrorsWarningsInfo = 2 }

    public enum DismMountImageOptions { None = 0, Optimize = 1, CheckIntegrity = 2 }

    public enum DismProcessorArchitecture { None = -1, Intel = 0, ARM = 5, IA64 = 6, AMD64 = 9, Neutral = 11, ARM64 = 12 }

    public enum DismDriverSignature { Unknown = 0, Unsigned = 1, Signed = 2 }

    public class DismProgress
    {
        internal DismProgress(int current, int total) { Current = current; Total = total; }
        public int Current { get; }
        public int Total { get; }
    }

    public delegate void DismProgressCallback(DismProgress progress);

    public class DismException : Exception
    {
        public DismException(string message) : base(message) { }
        /// <summary>
        /// Every failure in this stub carries this same fixed error code, whereas the real
        /// DismException reports the code of the specific failure.
        /// </summary>
        public int ErrorCode { get; } = unchecked((int)0x80004005);
    }

    public class DismImageInfo
    {
        public int ImageIndex { get; internal set; }
        public string ImageName { get; internal set; }
        public DismProcessorArchitecture Architecture { get; internal set; }
        public Version ProductVersion { get; internal set; }
    }

    public class DismImageInfoCollection : ReadOnlyCollection<DismImageInfo>
    {
        internal DismImageInfoCollection(IList<DismImageInfo> list) : base(list) { }
    }

    public class DismDriverPackage
    {
        public string PublishedName { get; internal set; }
        public string OriginalFileName { get; internal set; }
        public bool InBox { get; internal set; }
        public string CatalogFile { get; internal set; }
        public string ClassName { get; internal set; }
        public string ClassDescription { get; internal set; }
        public string ProviderName { get; internal set; }
        public bool BootCritical { get; internal set; }
        public DismDriverSignature DriverSignature { get; internal set; }
        public Version Version { get; internal set; }
    }

    public class DismDriverPackageCollection : ReadOnlyCollection<DismDriverPackage>
    {
        internal DismDriverPackageCollection(IList<DismDriverPackage> list) : base(list) { }
    }

    /// <summary>A session on a mounted image.</summary>
    public class DismSession : IDisposable
    {
        internal DismSession(string mountPath) { MountPath = mountPath; }
        internal string MountPath { get; }
        internal bool Closed { get; set; }
        public void Dispose() { Closed = true; }
    }

    public static class DismApi
    {
        private class Mount { public string ImageFile; public int Index; public string[] Entries; }

        private static readonly Dictionary<string, Mount> mounts = new Dictionary<string, Mount>(StringComparer.Ordinal);
        private static string lastError = string.Empty;
        private static bool initialized;

        private static Exception Fail(string message)
        {
            lastError = message;
            return new DismException(message);
        }

        private static void CheckInitialized()
        {
            if (!initialized) throw Fail("The DISM API is not initialized (DismApi.InitializeEx).");
        }

        private static string Wimlib(string arguments, string input = null, Encoding outputEncoding = null)
        {
            var start = new ProcessStartInfo("wimlib-imagex", arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = input != null,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = outputEncoding ?? Encoding.UTF8
            };
            Process process;
            try { process = Process.Start(start); }
            catch (Exception ex) { throw Fail($"wimlib-imagex cannot be run: {ex.Message}"); }
            using (process)
            {
                if (input != null)
                {
                    process.StandardInput.Write(input);
                    process.StandardInput.Close();
                }
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw Fail($"wimlib-imagex {arguments.Split(' ')[0]} failed: {error.Result.Trim()}");
                return output;
            }
        }

        private static string Quote(string path) => "\"" + path.Replace("\"", "\\\"") + "\"";

        private static string FullPath(string path) => Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);

        /// <summary>
        /// The log level and log file path are ignored here, and no log is written. This only
        /// checks that wimlib-imagex can be run; the real API initializes DISM and uses both
        /// arguments for its log.
        /// </summary>
        public static void InitializeEx(DismLogLevel logLevel, string logFilePath)
        {
            Wimlib("--version");
            initialized = true;
        }

        public static void Shutdown()
        {
            initialized = false;
        }

        public static string GetLastErrorMessage() => lastError;

        public static DismImageInfoCollection GetImageInfo(string imageFilePath)
        {
            CheckInitialized();
            if (!File.Exists(imageFilePath)) throw Fail($"The image file \"{imageFilePath}\" does not exist.");
            var xml = new XmlDocument();
            xml.LoadXml(Wimlib($"info {Quote(imageFilePath)} --xml", outputEncoding: Encoding.Unicode).TrimStart('\uFEFF'));
            var images = new List<DismImageInfo>();
            foreach (XmlElement image in xml.SelectNodes("/WIM/IMAGE"))
            {
                int Number(string path) => int.TryParse(image.SelectSingleNode(path)?.InnerText, out int value) ? value : 0;
                images.Add(new DismImageInfo
                {
                    ImageIndex = int.Parse(image.GetAttribute("INDEX")),
                    ImageName = image.SelectSingleNode("NAME")?.InnerText,
                    Architecture = image.SelectSingleNode("WINDOWS/ARCH") == null ? DismProcessorArchitecture.None : (DismProcessorArchitecture)Number("WINDOWS/ARCH"),
                    ProductVersion = new Version(Number("WINDOWS/VERSION/MAJOR"), Number("WINDOWS/VERSION/MINOR"), Number("WINDOWS/VERSION/BUILD"), Number("WINDOWS/VERSION/SPBUILD"))
                });
            }
            return new DismImageInfoCollection(images);
        }

        /// <summary>
        /// The readOnly flag and the mount options are ignored, so a read-only mount can still be
        /// committed. Real DISM honours a read-only mount request. Progress is reported only at the
        /// start and the end, not as the work proceeds.
        /// </summary>
        public static void MountImage(string imageFilePath, string mountPath, int imageIndex, bool readOnly, DismMountImageOptions options, DismProgressCallback progressCallback)
        {
            CheckInitialized();
            string mount = FullPath(mountPath);
            if (mounts.ContainsKey(mount)) throw Fail($"An image is already mounted at \"{mountPath}\".");
            if (!Directory.Exists(mount) || Directory.EnumerateFileSystemEntries(mount).Any()) throw Fail($"The mount folder \"{mountPath}\" must exist and be empty.");
            progressCallback?.Invoke(new DismProgress(0, 100));
            Wimlib($"apply {Quote(imageFilePath)} {imageIndex} {Quote(mount)}");
            mounts[mount] = new Mount { ImageFile = FullPath(imageFilePath), Index = imageIndex, Entries = Directory.EnumerateFileSystemEntries(mount).Select(Path.GetFileName).ToArray() };
            progressCallback?.Invoke(new DismProgress(100, 100));
        }

        /// <summary>
        /// Progress is reported in three fixed steps out of 200. The folder is emptied but kept,
        /// and the mount is forgotten even when commit is false.
        /// </summary>
        public static void UnmountImage(string mountPath, bool commitChanges, DismProgressCallback progressCallback)
        {
            CheckInitialized();
            string path = FullPath(mountPath);
            if (!mounts.TryGetValue(path, out Mount mount)) throw Fail($"No image is mounted at \"{mountPath}\".");
            progressCallback?.Invoke(new DismProgress(0, 200));
            if (commitChanges)
            {
                var commands = new StringBuilder();
                foreach (string entry in mount.Entries) commands.Append($"delete --force --recursive {Quote("/" + entry)}\n");
                commands.Append($"add {Quote(path)} /\n");
                Wimlib($"update {Quote(mount.ImageFile)} {mount.Index}", commands.ToString());
            }
            progressCallback?.Invoke(new DismProgress(100, 200));
            foreach (string entry in Directory.EnumerateDirectories(path)) Directory.Delete(entry, true);
            foreach (string entry in Directory.EnumerateFiles(path)) File.Delete(entry);
            mounts.Remove(path);
            progressCallback?.Invoke(new DismProgress(200, 200));
        }

        public static DismSession OpenOfflineSession(string imagePath)
        {
            CheckInitialized();
            string path = FullPath(imagePath);
            if (!mounts.ContainsKey(path)) throw Fail($"No image is mounted at \"{imagePath}\".");
            return new DismSession(path);
        }

        public static void CloseSession(DismSession session)
        {
            if (session == null || session.Closed) throw Fail("The session is not open.");
            session.Closed = true;
        }

        private static string InfFolder(DismSession session) => Path.Combine(session.MountPath, "Windows", "INF");

        private static string FileRepository(DismSession session) => Path.Combine(session.MountPath, "Windows", "System32", "DriverStore", "FileRepository");

        private static void CheckSession(DismSession session)
        {
            CheckInitialized();
            if (session == null || session.Closed || !mounts.ContainsKey(session.MountPath)) throw Fail("The session is not open.");
        }

        /// <summary>The [Version] entries of an .inf (Class, Provider, CatalogFile, DriverVer...).</summary>
        private static Dictionary<string, string> ReadVersionSection(string inf)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool inVersion = false;
            foreach (string raw in File.ReadAllLines(inf))
            {
                string line = raw.Split(';')[0].Trim();
                if (line.StartsWith("[")) { inVersion = line.Equals("[Version]", StringComparison.OrdinalIgnoreCase); continue; }
                int equals = line.IndexOf('=');
                if (inVersion && equals > 0) values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim().Trim('"');
            }
            return values;
        }

        private static DismDriverPackage Package(string inf, string packageFolder, string publishedName, string originalFileName, bool inBox)
        {
            var version = ReadVersionSection(inf);
            version.TryGetValue("CatalogFile", out string catalog);
            string driverVer = version.TryGetValue("DriverVer", out string ver) ? ver.Split(',').Last().Trim() : null;
            bool signed = !string.IsNullOrEmpty(catalog) && File.Exists(Path.Combine(packageFolder, catalog));
            // BootCritical is always false here, and ClassDescription repeats the Class entry of
            // the .inf. The real API reads both from the driver's data.
            return new DismDriverPackage
            {
                PublishedName = publishedName,
                OriginalFileName = originalFileName,
                InBox = inBox,
                CatalogFile = catalog ?? string.Empty,
                ClassName = version.TryGetValue("Class", out string className) ? className : string.Empty,
                ClassDescription = className ?? string.Empty,
                ProviderName = version.TryGetValue("Provider", out string provider) ? provider : string.Empty,
                BootCritical = false,
                DriverSignature = signed ? DismDriverSignature.Signed : DismDriverSignature.Unsigned,
                Version = Version.TryParse(driverVer, out Version parsed) ? parsed : new Version(0, 0, 0, 0)
            };
        }

        public static DismDriverPackageCollection GetDrivers(DismSession session, bool allDrivers)
        {
            CheckSession(session);
            var packages = new List<DismDriverPackage>();
            if (Directory.Exists(InfFolder(session)))
                foreach (string inf in Directory.GetFiles(InfFolder(session), "*.inf").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    string name = Path.GetFileName(inf);
                    bool published = name.StartsWith("oem", StringComparison.OrdinalIgnoreCase);
                    if (!published && !allDrivers) continue;
                    string folder = published ? Directory.GetDirectories(FileRepository(session), "*_" + Path.GetFileNameWithoutExtension(name)).FirstOrDefault() : null;
                    string original = folder == null ? inf : Directory.GetFiles(folder, "*.inf").First();
                    packages.Add(Package(inf, folder ?? Path.GetDirectoryName(inf), name, original, !published));
                }
            return new DismDriverPackageCollection(packages);
        }

        public static void AddDriver(DismSession session, string driverPath, bool forceUnsigned)
        {
            CheckSession(session);
            if (!File.Exists(driverPath)) throw Fail($"The driver package \"{driverPath}\" does not exist.");
            string source = Path.GetDirectoryName(Path.GetFullPath(driverPath));
            var package = Package(driverPath, source, null, driverPath, false);
            if (package.DriverSignature != DismDriverSignature.Signed && !forceUnsigned)
                throw Fail($"The driver package \"{Path.GetFileName(driverPath)}\" is not signed (it has no catalog file); add it with forceUnsigned.");

            Directory.CreateDirectory(InfFolder(session));
            Directory.CreateDirectory(FileRepository(session));
            int n = 0;
            while (File.Exists(Path.Combine(InfFolder(session), $"oem{n}.inf"))) n++;
            string target = Path.Combine(FileRepository(session), $"{Path.GetFileNameWithoutExtension(driverPath)}.inf_oem{n}");
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            File.Copy(driverPath, Path.Combine(InfFolder(session), $"oem{n}.inf"));
        }

        public static void RemoveDriver(DismSession session, string driverPath)
        {
            CheckSession(session);
            string name = Path.GetFileName(driverPath);
            string inf = Path.Combine(InfFolder(session), name);
            if (!name.StartsWith("oem", StringComparison.OrdinalIgnoreCase) || !File.Exists(inf)) throw Fail($"\"{driverPath}\" is not a published driver package of this image.");
            foreach (string folder in Directory.GetDirectories(FileRepository(session), "*_" + Path.GetFileNameWithoutExtension(name))) Directory.Delete(folder, true);
            File.Delete(inf);
        }
    }
}
