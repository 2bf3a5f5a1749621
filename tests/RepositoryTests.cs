/*
 * Tests the repository layer directly: adding and removing references, analyzing repository
 * folders, reading and writing Settings.ini, cleaning up database files, the property-grid view,
 * and the older RepositoryManager connection path. Every test takes the shared RepositoryManager2
 * through the Manager property, which gives it a fresh registry, a log and no references, then
 * adds repositories built by TestRepository.Create. In these tests, Create(n, ...) makes a file
 * drivers-5.n.udb for each number, and Analyze fills each repository's databases, counts, settings
 * and discovery data from its folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CyviNo;
using CyviNo.Log;
using CyviNo.Repository;
using Xunit;

namespace CALVENIX.Tests
{
    /// <summary>
    /// RepositoryManager2 is one shared instance, so its tests run one after another in this class.
    /// </summary>
    public class RepositoryTests
    {
        private static RepositoryManager2 Manager
        {
            get
            {
                // Reading Root forces the test environment to be set up before the registry is
                // opened.
                _ = TestEnvironment.Root;
                var manager = RepositoryManager2.Instance;
                // Under Mono, closing any key of a path closes it for every instance, so each test opens its own.
                manager.BbRegistry = new BbRegistry();
                // Keeps an existing log so that repeated accesses do not replace it.
                manager.Log = manager.Log ?? new TextLog2();
                // Each test starts with no stored references, whatever earlier tests left behind.
                foreach (var label in manager.BbRegistry.GetRepositoryReferences().Keys) manager.Repository_Remove(label);
                return manager;
            }
        }

        private static Repository Add(RepositoryManager2 manager, string label, string path)
        {
            // Every repository added here gets the same domain user and password, which the
            // round-trip test reads back.
            manager.Repository_Add(label, path, "DOMAIN\\admin", "secret");
            return manager.Repositories.Single(r => r.Label == label);
        }

        [Fact]
        public void AddRepositoryForm_AddsAReferenceFoundAgainAfterInitializeAndRemoveDropsOnlyTheReference()
        {
            var manager = Manager;
            string path = TestRepository.Create();
            UiDriver.OnUiThread(() =>
            {
                using (var form = new AddRepositoryForm())
                {
                    form.Show();
                    form.Controls.Find("textBoxLabel", true)[0].Text = "Main";
                    form.Controls.Find("textBoxPath", true)[0].Text = path;
                    form.Controls.Find("textBoxDomainUser", true)[0].Text = "DOMAIN\\admin";
                    form.Controls.Find("textBoxPassword", true)[0].Text = "secret";
                    ((Button)form.Controls.Find("btnOK", true)[0]).PerformClick();
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }
            });

            // Clearing the in-memory list and calling Initialize makes the manager rebuild it from
            // the registry, so the assert checks what was stored, credentials included.
            manager.Repositories.Clear();
            manager.Initialize();
            var repository = manager.Repositories.Single();
            Assert.Equal(new[] { "Main", path, "DOMAIN\\admin", "secret" }, new[] { repository.Label, repository.Path, repository.DomainUser, repository.Password });

            manager.Repository_Remove("Main");
            manager.Initialize();
            Assert.Empty(manager.Repositories);
            // Removing the reference must not delete the repository's files.
            Assert.True(Directory.Exists(Path.Combine(path, "Repository")));
        }

        [Fact]
        public void AReferenceWithoutCredentials_IsAnalyzedAfterInitialize()
        {
            var manager = Manager;
            // Written straight into the registry with empty credentials, bypassing Repository_Add.
            manager.BbRegistry.SetRepositoryReference("Attic", TestRepository.Create(1), string.Empty, string.Empty);
            manager.Initialize();
            var repository = manager.Repositories.Single();
            manager.Analyze(new List<Repository> { repository }, CancellationToken.None);

            Assert.Null(repository.AccessError);
            Assert.Equal(1, repository.Count_Databases);

            // A repository made without any password at all.
            var bare = new Repository { Label = "Bare", Path = TestRepository.Create() };
            // A repository built in code with no Password set at all must still pass the access
            // check.
            bare.CheckAccessibility();
            Assert.Null(bare.AccessError);
        }

        [Fact]
        public void Analyze_ReadsRepositoriesAndSkipsAnInaccessibleOne()
        {
            var manager = Manager;
            var repository = Add(manager, "Main", TestRepository.Create(1, 3, 2));
            var missing = Add(manager, "Missing", Path.Combine(TestEnvironment.Root, "no such folder"));
            var messages = new List<string>();
            ProgressReportHandler handler = (c, t, i, m) => { lock (messages) messages.Add(m); };
            // The local delegate type differs from the event's type, so its Invoke method group is
            // converted; removing with handler.Invoke works because the two delegates share target
            // and method.
            manager.ProgressChanged += handler.Invoke;
            manager.Analyze(new List<Repository>(manager.Repositories), CancellationToken.None);
            manager.ProgressChanged -= handler.Invoke;

            Assert.Null(repository.AccessError);
            // The missing folder gets an access error and no databases, while the other repository
            // is still analyzed.
            Assert.Equal("The provided path does not exist.", missing.AccessError);
            Assert.Equal(0, missing.Count_Databases);
            // Created as 1, 3, 2, the databases come back newest first: 5.3, 5.2, 5.1.
            Assert.Equal(new[] { new Version(5, 3), new Version(5, 2), new Version(5, 1) }, repository.Databases.Select(d => d.Version));
            Assert.Equal("Win8.1, Win8.1(x64)", repository.Databases[0].OperatingSystems);
            Assert.Equal(4, repository.Databases[0].Count_DriverFiles);
            // The expected total is the sum 3 + 6 + 2 = 11.
            Assert.Equal(3 + 6 + 2, repository.Count_RepositoryFiles);
            Assert.Equal(3, repository.Count_DriverFiles);
            Assert.True(repository.Size_Repository > 0);
            Assert.Equal("DOMAIN\\ADMIN @ 1/2/2024 10:00:00 AM", repository.Settings.LastEditUser);
            Assert.True(repository.Settings.Platforms.WIN810_AMD64);
            Assert.False(repository.Settings.Platforms.WIN810_X86);
            Assert.Equal(Settings.Updating.ReleaseChannels.Test, repository.Settings.Updates.ReleaseChannel);
            Assert.True(repository.Settings.Updates.CRCValidation);
            Assert.Equal(3, repository.DiscoveryTool.Count_Devices);
            Assert.Equal(2, repository.DiscoveryTool.UniqueDevices.Count);
            Assert.Equal("LATITUDE 7490", repository.DiscoveryTool.Analyses.Single().Model);
            // Metadata progress counts the three databases, ending at "3 / 3".
            Assert.Contains(messages, m => m.StartsWith("Analyzing Database(s) Metadata... 3 / 3"));
        }

        private delegate void ProgressReportHandler(long current, long total, bool indeterminate, string message);

        [Fact]
        public void EditingASetting_RewritesSettingsIni()
        {
            var manager = Manager;
            var repository = Add(manager, "Main", TestRepository.Create());
            manager.Analyze(new List<Repository> { repository }, CancellationToken.None);
            repository.Settings.Updates.ReleaseChannel = Settings.Updating.ReleaseChannels.Stable;

            string ini = Path.Combine(repository.Path, "Settings.ini");
            // The file may be rewritten after the property setter returns, so the test polls up to
            // 100 × 50 ms = 5 s for the new line.
            for (int i = 0; i < 100 && !File.ReadAllText(ini).Contains("RELEASECHANNEL=STABLE"); i++) Thread.Sleep(50);
            string[] lines = File.ReadAllLines(ini);
            Assert.Contains("RELEASECHANNEL=STABLE", lines);
            Assert.Contains("WIN810AMD64=TRUE", lines);
            Assert.Contains("CRCVALIDATION=TRUE", lines);
            // Rewriting replaces the fixture's last-edit entry, so its original line must be gone.
            Assert.DoesNotContain("LASTEDIT=DOMAIN\\ADMIN,1/2/2024 10:00:00 AM", lines);
        }

        [Fact]
        public void AnalyzingAgain_ReadsAnEditedSettingsIniWithoutRewritingIt()
        {
            var manager = Manager;
            var repository = Add(manager, "Main", TestRepository.Create());
            manager.Analyze(new List<Repository> { repository }, CancellationToken.None);
            string ini = Path.Combine(repository.Path, "Settings.ini");
            // Flips one platform flag by editing the file outside the program.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("WIN810X86=FALSE", "WIN810X86=TRUE"));
            manager.Analyze(new List<Repository> { repository }, CancellationToken.None);

            Assert.True(repository.Settings.Platforms.WIN810_X86);
            // The last-edit entry is unchanged, showing the second Analyze read the file without
            // writing it back.
            Assert.Equal("DOMAIN\\ADMIN @ 1/2/2024 10:00:00 AM", repository.Settings.LastEditUser);
        }

        [Fact]
        public void CleanupAndDelete_RemoveDatabaseFiles()
        {
            var manager = Manager;
            // Five databases, 5.1 to 5.5, created out of order.
            var repository = Add(manager, "Main", TestRepository.Create(4, 1, 5, 2, 3));
            manager.Analyze(new List<Repository> { repository }, CancellationToken.None);

            repository.Databases_Cleanup();
            // Cleanup keeps the three newest versions, deleting 5.1 and 5.2.
            Assert.Equal(new[] { "drivers-5.3.udb", "drivers-5.4.udb", "drivers-5.5.udb" }, Directory.GetFiles(Path.Combine(repository.Path, "Repository")).Select(Path.GetFileName).OrderBy(n => n));

            // Removing a single database deletes its file and updates Count_Databases.
            repository.Databases_Remove(repository.Databases.Single(d => d.Version == new Version(5, 4)));
            Assert.Equal(new[] { "drivers-5.3.udb", "drivers-5.5.udb" }, Directory.GetFiles(Path.Combine(repository.Path, "Repository")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(2, repository.Count_Databases);
        }

        [Fact]
        public void Analyze_StopsWhenCancelled()
        {
            var manager = Manager;
            var repository = Add(manager, "Main", TestRepository.Create(1));
            // An already-cancelled token makes Analyze throw before any database is read.
            Assert.ThrowsAny<OperationCanceledException>(() => manager.Analyze(new List<Repository> { repository }, new CancellationToken(true)));
            Assert.Empty(repository.Databases);
        }

        [Fact]
        public void TheGrid_ShowsRepositoriesAndTheirDatabasesAsTheScreenReadsThem()
        {
            var manager = Manager;
            var repository = Add(manager, "Main", TestRepository.Create(1, 2));
            manager.Analyze(new List<Repository> { repository }, CancellationToken.None);
            UiDriver.OnUiThread(() =>
            {
                using (var form = new Form())
                {
                    var grid = new PropertyGrid { Dock = DockStyle.Fill };
                    form.Controls.Add(grid);
                    form.Show();
                    grid.SelectedObject = manager;
                    // As RepositoryManagementControl2.OnLoad selects and expands it.
                    var repositories = grid.SelectedGridItem.Parent.GridItems[1];
                    Assert.Equal(typeof(RepositoryCollection), repositories.PropertyDescriptor.PropertyType);
                    repositories.Expanded = true;
                    var repositoryRow = repositories.GridItems.Cast<GridItem>().Single();
                    Assert.Equal("Main", repositoryRow.Label);
                    Assert.Same(repository, repositoryRow.Value);
                    Assert.Equal(typeof(Repository), repositoryRow.PropertyDescriptor.PropertyType);

                    var databases = repositoryRow.GridItems.Cast<GridItem>().Single(g => g.PropertyDescriptor?.PropertyType == typeof(DatabaseCollection));
                    // Each grid level's parent row carries the owning object, so a database row
                    // leads back to its repository two levels up.
                    Assert.Same(repository, databases.Parent.Value);
                    var databaseRow = databases.GridItems.Cast<GridItem>().Single(g => g.Label == "drivers-5.2.udb");
                    // With databases ordered newest first, 5.2 is at index 0 of the two made from
                    // 1 and 2.
                    Assert.Same(repository.Databases[0], databaseRow.Value);
                    Assert.Equal(typeof(Database), databaseRow.PropertyDescriptor.PropertyType);
                    Assert.Same(repository, databaseRow.Parent.Parent.Value);
                }
            });
        }

        [Fact]
        public void RepositoryManager_ConnectsOpensDatabasesAndCopiesTheCriticalDrivers()
        {
            var manager = new RepositoryManager();
            // Connecting to a folder that does not exist throws, and the manager stays
            // disconnected with nothing to analyze.
            Assert.ThrowsAny<Exception>(() => manager.Connect(Path.Combine(TestEnvironment.Root, "none"), "", ""));
            Assert.False(manager.Connected);
            Assert.False(manager.UDBs_Analyze());

            string path = TestRepository.Create(1, 3);
            manager.Connect(path, "", "");
            Assert.True(manager.UDBs_Analyze());
            Assert.Equal(2, manager.UDBs.Count);
            Assert.Equal(new Version(5, 3), manager.UDBs_GetNewest.Version);

            string destination = TestEnvironment.NewFolder();
            Assert.True(manager.GetWinPECriticalDeviceDrivers(manager.UDBs_GetNewest, new List<OperatingSystemGroup> { OperatingSystemGroup.Win81X86 }, destination));
            // Paths are compared relative to the destination; Substring drops the destination
            // folder and its separator.
            Assert.Equal(new[] { Path.Combine("1", "pkg", "driver1.inf"), Path.Combine("1", "pkg", "driver1.sys") },
                Directory.GetFiles(destination, "*", SearchOption.AllDirectories).Select(f => f.Substring(destination.Length + 1)).OrderBy(f => f));
            // Each opened database is closed so its files are released after the test.
            foreach (var udb in manager.UDBs) udb.Close();
        }
    }
}
