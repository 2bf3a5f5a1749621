/*
 * Runs the WinPE Boot+ screen end to end under xUnit. Each test builds a boot.wim with
 * wimlib-imagex and a repository database, sets options on the shared Controller singleton, and
 * clicks Start on the UI thread. It then waits until the controller is no longer busy and lists
 * image index 1 to check which driver files were added or removed. Progress messages are gathered
 * through a handler that the constructor subscribes and Dispose removes, so each test can assert
 * on the final status text. Failure and cancel tests compare listings taken before and after,
 * showing the image was not changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CALVENIX.Controls.Utilities;
using Xunit;

namespace CALVENIX.Tests
{
    /// <summary>
    /// WinPE Boot+ as a user runs it from its screen, through WIM40Base and the DISM stand-in, on
    /// images made with wimlib-imagex.
    /// </summary>
    public class WinPETests : IDisposable
    {
        /// <summary>
        /// Progress text from every run. Record appends under a lock so reports arriving
        /// concurrently cannot corrupt the list.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        private Controller Controller => Controller.Instance;

        public WinPETests()
        {
            // The value is discarded; only the access to Root matters here.
            _ = TestEnvironment.Root;
            Controller.ProgressChanged += Record;
            // Controller is a process-wide singleton, so these values are reset to keep one test's
            // settings from reaching the next.
            Controller.CALVENIX5Registry.SelectedUDBPath = string.Empty;
            Controller.CALVENIX5Registry.RepositoryAdminDomainUser = string.Empty;
            Controller.CALVENIX5Registry.RepositoryAdminPassword = string.Empty;
        }

        public void Dispose()
        {
            Controller.ProgressChanged -= Record;
            // Ensures no screen from this test stays attached to the shared controller.
            UiDriver.ForgetScreens(Controller);
        }

        private void Record(long current, long total, bool indeterminate, string message) { lock (messages) messages.Add(message); }

        /// <summary>
        /// Runs wimlib-imagex and returns its standard output. Output is read to the end before
        /// WaitForExit so a full pipe cannot stall the child process. A nonzero exit code fails the
        /// calling test.
        /// </summary>
        private static string Wimlib(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("wimlib-imagex", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        /// <summary>A Windows PE image with an inbox driver and one published driver package.</summary>
        private static string Image(int arch, int major, int minor)
        {
            // Builds a folder tree with an inbox INF and one package in FileRepository. A copy of
            // that package's INF is published as oem0.inf. The tree is then captured, with arch,
            // major and minor stored as WINDOWS image properties.
            string folder = TestEnvironment.NewFolder();
            string root = Path.Combine(folder, "image");
            Directory.CreateDirectory(Path.Combine(root, "Windows", "INF"));
            File.WriteAllText(Path.Combine(root, "Windows", "INF", "machine.inf"), "[Version]\r\nClass=System\r\n");
            string package = Directory.CreateDirectory(Path.Combine(root, "Windows", "System32", "DriverStore", "FileRepository", "old.inf_oem0")).FullName;
            File.WriteAllText(Path.Combine(package, "old.inf"), "[Version]\r\nClass=Net\r\n");
            // The tests rely on this published name. After clearing the store, the new driver1
            // package takes oem0 (as Service_AddsTheSignedCriticalDrivers expects). When
            // old.inf_oem0 is kept, it takes oem1.
            File.Copy(Path.Combine(package, "old.inf"), Path.Combine(root, "Windows", "INF", "oem0.inf"));
            string wim = Path.Combine(folder, "boot.wim");
            Wimlib($"capture \"{root}\" \"{wim}\" \"Microsoft Windows PE\" --image-property WINDOWS/ARCH={arch} --image-property WINDOWS/VERSION/MAJOR={major} --image-property WINDOWS/VERSION/MINOR={minor}");
            return wim;
        }

        /// <summary>
        /// A repository whose database lists driver 1 (storage, 8.1 x86 and x64) with a catalog
        /// file, so signed, and driver 2 (network, 8.1 x64) without one.
        /// </summary>
        private static string Repository()
        {
            string path = TestRepository.Create(1);
            File.WriteAllText(Path.Combine(path, "Drivers", "1", "driver1.inf"), "[Version]\r\nClass=SCSIAdapter\r\nCatalogFile=driver1.cat\r\n");
            File.WriteAllText(Path.Combine(path, "Drivers", "1", "driver1.cat"), "catalog");
            // Support file 12 links driver1.cat to driver 1. This link is what gives driver 1 a
            // catalog.
            TestUdb.Exec(Path.Combine(path, "Repository", "drivers-5.1.udb"), @"INSERT INTO SupportFiles VALUES (12, 'driver1.cat', 0, 7, 0, 0, 'Drivers\1\driver1.cat', 0);
INSERT INTO DriverSupportFiles (DriverId, SupportFileId, IntraDriverPkgPath) VALUES (1, 12, 'pkg');");
            return path;
        }

        private string[] Run(string wim, string repository, bool signedDriversOnly, bool clearDriverStore, Action<WinPEBootPlus> whileRunning = null)
        {
            Controller.CALVENIX5Registry.RepositoryPath = repository;
            Controller.CALVENIX5Registry.SignedDriversOnly = signedDriversOnly;
            // Connect errors are swallowed so a bad repository path still reaches the screen,
            // which then reports the failure itself.
            try { Controller.RepositoryManager.Connect(repository, "", ""); } catch (Exception) { }
            UiDriver.OnUiThread(() =>
            {
                using (var window = new Form())
                {
                    var screen = new WinPEBootPlus();
                    window.Controls.Add(screen);
                    window.Show();
                    var start = UiDriver.Find<Button>(screen, "buttonStart");
                    // Start stays disabled until a WIM path is entered.
                    Assert.False(start.Enabled);
                    UiDriver.Find<TextBox>(screen, "textBoxWIMImagePath").Text = wim;
                    Assert.True(start.Enabled);
                    UiDriver.Find<CheckBox>(screen, "checkBoxClearDriverStore").Checked = clearDriverStore;
                    start.PerformClick();
                    whileRunning?.Invoke(screen);
                    // Waits up to 30 seconds. A run that is still busy after that fails the test.
                    Assert.True(UiDriver.WaitFor(() => !Controller.IsBusy, 30000));
                }
            });
            // Servicing must leave no WIM* working folder in the local temp directory, whether it
            // succeeds, fails or is cancelled.
            Assert.Empty(Directory.GetDirectories(CyviNo.IO.CALVENIXPath.AppDataLocalTemp, "WIM*"));
            // Splits the listing of image 1 into trimmed paths, one per line, so tests can match
            // exact entries such as /Windows/INF/oem0.inf.
            return Wimlib($"dir \"{wim}\" 1").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToArray();
        }

        [Fact]
        public void Service_AddsTheSignedCriticalDriversAndClearsTheDriverStore()
        {
            // Store cleared: old.inf_oem0 must be gone, machine.inf kept and oem0.inf reused by
            // driver1. Driver 2, which has no catalog, must not appear.
            string[] files = Run(Image(0, 6, 3), Repository(), signedDriversOnly: true, clearDriverStore: true);
            Assert.Contains("Windows PE Boot+ servicing has completed successfully.", messages);
            Assert.Contains("/Windows/INF/oem0.inf", files);
            Assert.Contains("/Windows/System32/DriverStore/FileRepository/driver1.inf_oem0/driver1.sys", files);
            Assert.Contains("/Windows/INF/machine.inf", files);
            Assert.DoesNotContain("/Windows/System32/DriverStore/FileRepository/old.inf_oem0/old.inf", files);
            Assert.DoesNotContain(files, f => f.Contains("driver2"));
        }

        [Fact]
        public void Service_KeepsTheDriverStoreAndSkipsAnUnsignedDriverWhenSignedOnly()
        {
            string[] files = Run(Image(9, 10, 0), Repository(), signedDriversOnly: true, clearDriverStore: false);
            // The refused unsigned driver fails the run; the signed one is still committed.
            Assert.Contains("Windows PE Boot+ servicing encountered an error and was unable to complete successfully. Please see the log file for details.", messages);
            // Without clearing, the old package stays and driver1 is numbered after it.
            Assert.Contains("/Windows/System32/DriverStore/FileRepository/old.inf_oem0/old.inf", files);
            Assert.Contains("/Windows/System32/DriverStore/FileRepository/driver1.inf_oem1/driver1.inf", files);
            Assert.DoesNotContain(files, f => f.Contains("driver2"));

            // Cleared so the second run's success message is not matched against text left from
            // the first run.
            messages.Clear();
            // With signed-only off, the unsigned driver 2 is added too.
            files = Run(Image(9, 10, 0), Repository(), signedDriversOnly: false, clearDriverStore: true);
            Assert.Contains("Windows PE Boot+ servicing has completed successfully.", messages);
            Assert.Contains(files, f => f.EndsWith("/driver2.sys"));
        }

        [Fact]
        public void Service_AddsNothingToAnUnmappedWindowsVersion()
        {
            // Version 6.0 matches no driver in the repository, so the run succeeds but adds
            // nothing.
            string[] files = Run(Image(9, 6, 0), Repository(), signedDriversOnly: false, clearDriverStore: false);
            Assert.Contains("Windows PE Boot+ servicing has completed successfully.", messages);
            Assert.DoesNotContain(files, f => f.Contains("driver1") || f.Contains("driver2"));
        }

        [Fact]
        public void Service_EndsWithTheCodesMessageWhenTheRepositoryCannotBeReached()
        {
            string wim = Image(9, 10, 0);
            string before = Wimlib($"dir \"{wim}\" 1");
            // A path that does not exist, so the connection fails and the image must stay as it
            // was.
            Run(wim, Path.Combine(TestEnvironment.Root, "no such repository"), signedDriversOnly: false, clearDriverStore: true);
            Assert.Contains("Unable to connect to the Repository (check Repository Manager settings.) WinPE Boot+ cannot add drivers to this .WIM image.", messages);
            Assert.Equal(before, Wimlib($"dir \"{wim}\" 1"));
        }

        [Fact]
        public void Service_EndsWithTheErrorWhenTheDatabaseCannotBeRead()
        {
            string wim = Image(9, 10, 0);
            string before = Wimlib($"dir \"{wim}\" 1");
            string repository = Repository();
            // With the table gone, the database read throws. The screen must report the error and
            // leave the image untouched.
            TestUdb.Exec(Path.Combine(repository, "Repository", "drivers-5.1.udb"), "DROP TABLE DriverSupportFiles");
            Run(wim, repository, signedDriversOnly: false, clearDriverStore: false);
            Assert.Contains(messages, m => m.StartsWith("Error servicing Windows PE Media: "));
            Assert.Equal(before, Wimlib($"dir \"{wim}\" 1"));
        }

        [Fact]
        public void Cancel_StopsTheRunAndLeavesNothingMounted()
        {
            string wim = Image(9, 10, 0);
            string before = Wimlib($"dir \"{wim}\" 1");
            // The user confirms Cancel once the image is being mounted.
            CyviNo.Delegates.ProgressReportDelegate cancel = (c, t, i, m) => { if (m == "Mounting .WIM image") Controller.CancellationTokenSource.Cancel(); };
            Controller.ProgressChanged += cancel;
            // The extra handler is removed in finally so it cannot fire during later tests on the
            // shared controller.
            try { Run(wim, Repository(), signedDriversOnly: false, clearDriverStore: true); }
            finally { Controller.ProgressChanged -= cancel; }
            Assert.Contains("Windows PE Boot+ servicing has been cancelled.", messages);
            // An identical listing shows the cancelled run discarded its changes rather than
            // committing them.
            Assert.Equal(before, Wimlib($"dir \"{wim}\" 1"));
        }
    }
}
