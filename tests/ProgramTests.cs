/*
 * Drives the program's main window, repository screen, licensing, archive import and console
 * through the shared Controller and RepositoryManager2 singletons. The constructor wires the
 * manager to the Controller's registry and log, drops every stored repository reference, and
 * collects each progress message into a list that the tests poll. Screens are driven on the UI
 * thread through UiDriver; modal boxes are answered by handlers armed just before the click that
 * raises them. Row and Confirm are helpers for picking property-grid rows and for answering
 * confirmation boxes while keeping their text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CALVENIX;
using CALVENIX.Controls;
using CALVENIX.Controls.Utilities;
using CyviNo.Repository;
using Ionic.Zip;
using Xunit;

namespace CALVENIX.Tests
{
    /// <summary>
    /// The program's screens and console, through Controller as the program joins them.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly List<string> messages = new List<string>();

        public ProgramTests()
        {
            // Reading Root forces the test environment to be set up before any singleton is used.
            _ = TestEnvironment.Root;
            // Progress may arrive from worker threads, so the list is locked on every add; tests
            // poll it with WaitFor.
            Controller.Instance.ProgressChanged += (c, t, i, m) => { lock (messages) messages.Add(m); };
            // The screens work on the program's settings, as Controller wires them.
            RepositoryManager2.Instance.BbRegistry = Controller.Instance.BbRegistry;
            RepositoryManager2.Instance.Log = Controller.Instance.Log;
            // Each test starts with no repository references, so counts such as
            // Repositories.Single() are not upset by earlier tests.
            foreach (var label in Controller.Instance.BbRegistry.GetRepositoryReferences().Keys) RepositoryManager2.Instance.Repository_Remove(label);
        }

        public void Dispose()
        {
            // Lets UiDriver release the screens attached to the two singletons once a test ends.
            UiDriver.ForgetScreens(Controller.Instance, RepositoryManager2.Instance);
        }

        private static void WaitFor(Func<bool> done)
        {
            // Fails the test if the condition is still false after 5000 ms.
            Assert.True(UiDriver.WaitFor(done, 5000));
        }

        /// <summary>
        /// Finds the first grid row matching the predicate, searching depth-first from the grid's
        /// root and expanding rows on the way so their children exist.
        /// </summary>
        private static GridItem Row(PropertyGrid grid, Func<GridItem, bool> match)
        {
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null) root = root.Parent;
            IEnumerable<GridItem> All(GridItem item)
            {
                foreach (GridItem child in item.GridItems)
                {
                    yield return child;
                    // Rows whose value is Settings or DiscoveryTool are yielded but not expanded,
                    // so their subtrees are never searched.
                    if (child.Expandable && !(child.Value is Settings) && !(child.Value is DiscoveryTool)) { child.Expanded = true; foreach (var deeper in All(child)) yield return deeper; }
                }
            }
            return All(root).First(match);
        }

        /// <summary>Answers the next message box (Yes) and keeps its text.</summary>
        private static void Confirm(List<string> texts, DialogResult answer = DialogResult.Yes)
        {
            // The answer is set as the box's DialogResult rather than by a button click, and the
            // box text is kept for later asserts.
            UiDriver.OnNextModal(box => { texts.Add(UiDriver.MessageText(box)); box.DialogResult = answer; });
        }

        [Fact]
        public void Start_LoadsTheAssembliesEmbeddedInCyviNo()
        {
            // As Program.Run does before the main window or the console.
            CyviNo.Win32.Kernel32.SetErrorMode(CyviNo.Win32.Kernel32.ErrorModes.SEM_FAILCRITICALERRORS);
            CyviNo.Resources.LoadMicrosoftDismApi();
            CyviNo.Resources.ExtractLoadSQLCE40();
            CyviNo.Resources.LoadWindowsAzureStorage();
            CyviNo.Resources.LoadDotNetZip();
            // Collects the simple names of all loaded assemblies to check that each loader above
            // actually loaded its assembly.
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToList();
            Assert.Contains("Microsoft.Dism", loaded);
            Assert.Contains("System.Data.SqlServerCe", loaded);
            Assert.Contains("Microsoft.WindowsAzure.Storage", loaded);
            Assert.Contains("DotNetZip", loaded);
        }

        [Fact]
        public void MainWindow_OpensWithBothScreensAndShowsProgress()
        {
            UiDriver.OnUiThread(() =>
            {
                using (var main = new CALVENIX.Forms.MainForm())
                {
                    main.Show();
                    var tabs = UiDriver.Find<TabControl>(main, "tabs");
                    Assert.IsType<RepositoryManagementControl2>(tabs.TabPages[0].Controls[0]);
                    Assert.IsType<WinPEBootPlus>(tabs.TabPages[1].Controls[0]);
                    // Step 1 of 4 should show as 1 / 4 = 25 on the status bar's progress bar, with
                    // the message in the status label.
                    Controller.Instance.ReportProgress(1, 4, false, "A step of the test");
                    var status = main.Controls.OfType<StatusStrip>().Single();
                    // The status strip may update asynchronously, so the test waits for the label
                    // text before checking the bar.
                    WaitFor(() => status.Items["statusLabel"].Text == "A step of the test");
                    Assert.Equal(25, ((ToolStripProgressBar)status.Items["progressBar"]).Value);
                }
            });
        }

        [Fact]
        public void Licensing_RefusesAnInvalidKeyWithLicenseKeysError()
        {
            var texts = new List<string>();
            UiDriver.OnUiThread(() =>
            {
                using (var main = new CALVENIX.Forms.MainForm())
                {
                    main.Show();
                    UiDriver.OnNextModal(dialog =>
                    {
                        // A ten-character key, which the license check refuses as too short.
                        UiDriver.Find<TextBox>(dialog, "textBoxLicenseKey").Text = "0123456789";
                        // Armed inside the licensing dialog's handler so it catches the error box
                        // that appears after this dialog returns OK.
                        Confirm(texts, DialogResult.OK);
                        dialog.DialogResult = DialogResult.OK;
                    });
                    ((ToolStripMenuItem)main.MainMenuStrip.Items["menuLicensing"]).PerformClick();
                }
            });
            Assert.Contains(texts, t => t.Contains("License Key length is not sufficient."));
            // The refused key must not have been stored in the registry.
            Assert.NotEqual("0123456789", Controller.Instance.BbRegistry.LicenseKey);
        }

        [Fact]
        public void RepositoryScreen_AddsAnalyzesCleansUpDeletesRemovesAndRefusesUpdatesWithoutAKey()
        {
            // Creates a repository whose files are drivers-5.1.udb to drivers-5.4.udb, as the
            // later file checks show.
            string path = TestRepository.Create(1, 2, 3, 4);
            var texts = new List<string>();
            UiDriver.OnUiThread(() =>
            {
                using (var window = new Form())
                {
                    var screen = new RepositoryManagementControl2();
                    window.Controls.Add(screen);
                    window.Show();
                    var grid = UiDriver.Find<PropertyGrid>(screen, "propertyGrid");
                    // The screen starts with the repository collection row selected.
                    Assert.Equal(typeof(RepositoryCollection), grid.SelectedGridItem.PropertyDescriptor.PropertyType);

                    UiDriver.OnNextModal(dialog =>
                    {
                        UiDriver.Find<TextBox>(dialog, "textBoxLabel").Text = "Main";
                        UiDriver.Find<TextBox>(dialog, "textBoxPath").Text = path;
                        UiDriver.Find<Button>(dialog, "btnOK").PerformClick();
                    });
                    UiDriver.Find<Button>(screen, "btnAddRepository").PerformClick();
                    // Adding through the dialog stores the path as the first value of the "Main"
                    // reference.
                    Assert.Equal(path, Controller.Instance.BbRegistry.GetRepositoryReferences()["Main"][0]);

                    UiDriver.Find<Button>(screen, "btnAnalyzeAll").PerformClick();
                    WaitFor(() => messages.Contains("Analyzing all Repositories complete."));
                    // Waiting for the completion message alone is not enough; the Controller must
                    // also be idle before the next run.
                    WaitFor(() => !Controller.Instance.IsBusy);
                    var repository = RepositoryManager2.Instance.Repositories.Single();
                    Assert.Equal(4, repository.Count_Databases);

                    // Cancel right after the next run starts, before a worker thread takes it up, reaches that run.
                    using (var busy = new ManualResetEventSlim())
                    {
                        int queued = 0, started = 0;
                        // Keeps queuing blocking work items, 20 ms apart, until one fails to
                        // start, meaning every thread-pool worker is busy; the analysis queued
                        // next cannot begin before Cancel is pressed. Setting the event then
                        // releases the workers.
                        do { ThreadPool.QueueUserWorkItem(_ => { Interlocked.Increment(ref started); busy.Wait(); }); queued++; Thread.Sleep(20); } while (Volatile.Read(ref started) == queued);
                        UiDriver.Find<Button>(screen, "btnAnalyzeAll").PerformClick();
                        UiDriver.Find<Button>(screen, "btnCancel").PerformClick();
                        busy.Set();
                    }
                    WaitFor(() => messages.Contains("Analyzing all Repositories cancelled."));
                    WaitFor(() => !Controller.Instance.IsBusy);

                    // Update All needs a valid licence key, and none can be made here.
                    Confirm(texts, DialogResult.OK);
                    // Called directly because no valid key exists here; the confirmation armed
                    // above records the refusal text.
                    screen.btnUpdateAll_Click(null, EventArgs.Empty);
                    Assert.Contains(texts, t => t.Contains("The License Key registered on this PC is invalid or has expired."));

                    grid.SelectedGridItem = Row(grid, g => g.Value is DatabaseCollection);
                    Confirm(texts);
                    UiDriver.Find<Button>(screen, "btnCleanupDatabases").PerformClick();
                    // Cleanup on the databases row leaves the newest three files of the four, so
                    // only drivers-5.1.udb is deleted.
                    Assert.Equal(new[] { "drivers-5.2.udb", "drivers-5.3.udb", "drivers-5.4.udb" }, Directory.GetFiles(Path.Combine(path, "Repository")).Select(Path.GetFileName).OrderBy(n => n));

                    grid.SelectedGridItem = Row(grid, g => g.Label == "drivers-5.3.udb");
                    Confirm(texts);
                    UiDriver.Find<Button>(screen, "btnDelete").PerformClick();
                    Assert.False(File.Exists(Path.Combine(path, "Repository", "drivers-5.3.udb")));

                    grid.SelectedGridItem = Row(grid, g => g.Label == "Main");
                    Confirm(texts);
                    // Removing the repository drops it from the manager and the registry but
                    // leaves its folder on disk.
                    UiDriver.Find<Button>(screen, "btnRemove").PerformClick();
                    Assert.Empty(RepositoryManager2.Instance.Repositories);
                    Assert.False(Controller.Instance.BbRegistry.GetRepositoryReferences().ContainsKey("Main"));
                    Assert.True(Directory.Exists(path));
                }
            });
        }

        [Fact]
        public void Import_ExtractsAnImpArchiveWithThePasswordFromTheSettings()
        {
            // The archive is encrypted with the same password set in the settings, so extraction
            // only works if Controller.IMPPassword reads it from there.
            Controller.Instance.CALVENIX5Registry.IMPPassword = "imp-password-of-the-test";
            string folder = TestEnvironment.NewFolder();
            string archive = Path.Combine(folder, "update.imp");
            using (var zip = new ZipFile { Password = "imp-password-of-the-test" })
            {
                zip.AddEntry("Repository/drivers-5.9.udb", "database");
                zip.Save(archive);
            }
            string repository = TestRepository.Create();
            // Extracts the entry into the repository folder, keeping its relative Repository/
            // path.
            CyviNo.IO.DotNetZip.ParallelExtract(archive, repository, Controller.IMPPassword, CancellationToken.None, Controller.Instance.ReportProgress);
            Assert.Equal("database", File.ReadAllText(Path.Combine(repository, "Repository", "drivers-5.9.udb")));
        }

        [Fact]
        public void Console_UpdatesNothingWithoutAValidKey()
        {
            // A repository with one database exists, so an absent "Analyzing" line shows the
            // console stopped at the key check rather than having nothing to do.
            RepositoryManager2.Instance.Repository_Add("Main", TestRepository.Create(1), "", "");
            var output = new StringWriter();
            var previous = Console.Out;
            // Console output is captured and restored in finally so a failing run does not leave
            // later tests writing into this writer.
            Console.SetOut(output);
            try
            {
                using (var console = new CALVENIXConsole(CALVENIXConsole.CALVENIXConsoleModes.UIUPM))
                    console.Run();
            }
            finally { Console.SetOut(previous); }
            Assert.Contains("The License Key registered on this PC is invalid or has expired. Repositories are not updated.", output.ToString());
            Assert.DoesNotContain("Analyzing", output.ToString());
        }
    }
}
