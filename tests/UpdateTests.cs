using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyviNo;
using CyviNo.Cryptography;
using CyviNo.Log;
using CyviNo.Repository;
using Microsoft.WindowsAzure.Storage.Blob;
using Xunit;

namespace CALVENIX.Tests
{
    /// <summary>
    /// RepositoryManager2.Update against Azurite; the containers' addresses reach the program
    /// through its registry settings, as a run on this machine sets them.
    /// </summary>
    public class UpdateTests : IClassFixture<Azurite>
    {
        private readonly Azurite azurite;
        /// <summary>
        /// A singleton shared by every test; the constructor resets what it needs, so state from
        /// earlier tests does not carry over.
        /// </summary>
        private readonly RepositoryManager2 manager = RepositoryManager2.Instance;
        private readonly List<string> messages = new List<string>();
        private CloudBlobContainer calvenix, udbs, driverFiles;

        public UpdateTests(Azurite azurite)
        {
            this.azurite = azurite;
            // Reading Root runs TestEnvironment's static constructor, which sets the registry path
            // before BbRegistry is created on the next line.
            _ = TestEnvironment.Root;
            manager.BbRegistry = new BbRegistry();
            manager.Log = new TextLog2();
            foreach (var label in manager.BbRegistry.GetRepositoryReferences().Keys) manager.Repository_Remove(label);
            string suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            // A random 8-character suffix gives each test instance its own containers, so blobs
            // uploaded by other tests stay out of view.
            manager.BbRegistry.BlobSAS_CALVENIX = azurite.Container("calvenix" + suffix, out calvenix);
            manager.BbRegistry.BlobSAS_DRIVERUDBS = azurite.Container("driverudbs" + suffix, out udbs);
            manager.BbRegistry.BlobSAS_DRIVERFILES = azurite.Container("driverfiles" + suffix, out driverFiles);
            string folder = TestEnvironment.NewFolder();
            string uiuprep = typeof(UIUSMS.DeploymentSettings).Assembly.Location; // a file of version 5.0.0.0
            Azurite.Upload(calvenix, "uiuprep/amd64/uiuprep.exe", uiuprep, "version", "5.0.0.0", "ReleaseChannel", "Stable", "Architecture", "AMD64");
            Azurite.Upload(calvenix, "uiuprep/x86/uiuprep.exe", uiuprep, "version", "5.0.0.0", "ReleaseChannel", "Stable", "Architecture", "X86");
            UploadDatabase(5, 4, "Stable");
            // The driver files the databases list, as TestRepository writes them.
            string files = TestRepository.Create();
            foreach (string file in Directory.GetFiles(Path.Combine(files, "Drivers"), "*", SearchOption.AllDirectories))
                Azurite.Upload(driverFiles, file.Substring(files.Length + 1).Replace(Path.DirectorySeparatorChar, '/'), file);
        }

        /// <summary>A database whose file rows carry the real CRCs of TestRepository's driver files.</summary>
        private void UploadDatabase(int major, int minor, string channel)
        {
            string path = TestUdb.Standard(Path.Combine(TestEnvironment.NewFolder(), $"drivers-{major}.{minor}.udb"), major, minor);
            string files = TestRepository.Create();
            foreach (string file in Directory.GetFiles(Path.Combine(files, "Drivers"), "*", SearchOption.AllDirectories))
                TestUdb.Exec(path, $"UPDATE SupportFiles SET Crc = {BBCRC32.Hash(file)} WHERE Filename = '{Path.GetFileName(file)}'");
            // The blob is named after the file, for example drivers-5.4.udb, and its version and
            // channel are set as metadata.
            Azurite.Upload(udbs, Path.GetFileName(path), path, "version", $"{major}.{minor}", "ReleaseChannel", channel);
        }

        private Repository Analyzed(string label, string path)
        {
            manager.Repository_Add(label, path, "", "");
            var repository = manager.Repositories.Single(r => r.Label == label);
            // Every repository in these tests goes through this call before Update; the tests read
            // Databases, Settings and AccessError after it.
            manager.Analyze(new List<Repository> { repository }, CancellationToken.None);
            return repository;
        }

        private void Update(params Repository[] repositories)
        {
            // Subscribes only for this call and unsubscribes in finally, so the singleton keeps no
            // handler from this instance even if Update throws.
            manager.ProgressChanged += Record;
            try { manager.Update(repositories.ToList(), CancellationToken.None); }
            finally { manager.ProgressChanged -= Record; }
        }

        /// <summary>
        /// The lock allows the event to be raised from another thread.
        /// </summary>
        private void Record(long current, long total, bool indeterminate, string message) { lock (messages) messages.Add(message); }

        private static string[] Tree(string root)
        {
            // Pairs each relative path with its last-write ticks and sorts the list, so a file
            // rewritten with the same content still counts as a change.
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => $"{f.Substring(root.Length + 1)} {File.GetLastWriteTimeUtc(f).Ticks}").OrderBy(f => f).ToArray();
        }

        [Fact]
        public void Update_FetchesNewerComponentsDatabaseAndMissingDriverFilesAndLeavesAnUpToDateRepository()
        {
            // The local database 5.1 is older than the uploaded 5.4. Deleting driver 1's folder
            // leaves both of its files missing.
            string path = TestRepository.Create(1);
            Directory.Delete(Path.Combine(path, "Drivers", "1"), true);
            var repository = Analyzed("Main", path);
            repository.Settings.Updates.ReleaseChannel = Settings.Updating.ReleaseChannels.Stable;
            Update(repository);

            foreach (var copy in new[] { "AMD64", "X86", Path.Combine("Components", "AMD64"), Path.Combine("Components", "X86") })
                Assert.Equal(new Version(5, 0, 0, 0), CyviNo.IO.File.GetFileVersion(Path.Combine(path, copy, "uiuprep.exe")));
            Assert.True(File.Exists(Path.Combine(path, "Repository", "drivers-5.4.udb")));
            Assert.Equal(new Version(5, 4), repository.Databases[0].Version);
            Assert.Equal("[Version]\r\nClass=1\r\n", File.ReadAllText(Path.Combine(path, "Drivers", "1", "driver1.inf")));
            Assert.True(File.Exists(Path.Combine(path, "Drivers", "1", "driver1.sys")));
            Assert.Contains("Updating Repository 'Main' complete.", messages);

            // The 20 ms pause gives any rewritten file a different write time. A second Analyze
            // and Update must then leave every file untouched.
            Thread.Sleep(20);
            string[] before = Tree(path);
            manager.Analyze(new List<Repository> { repository }, CancellationToken.None);
            Update(repository);
            Assert.Equal(before, Tree(path));
        }

        [Fact]
        public void UpdateAll_ReportsAFailingRepositoryAndGoesOn()
        {
            // This folder is never created, so the repository gets an access error and the filter
            // below leaves it out.
            Analyzed("Missing", Path.Combine(TestEnvironment.Root, "no such repository"));
            var failing = Analyzed("Failing", TestRepository.Create(1));
            var repository = Analyzed("Main", TestRepository.Create(1));
            // Deleted after analysis, so this repository passes the filter but fails during
            // Update.
            Directory.Delete(failing.Path, true);

            // As Update All does: the repositories without an access error.
            Update(manager.Repositories.Where(r => string.IsNullOrWhiteSpace(r.AccessError)).ToArray());
            Assert.Contains(messages, m => m.StartsWith("Error updating Repository 'Failing'"));
            Assert.DoesNotContain(messages, m => m.Contains("'Missing'"));
            // Main still receives its database, so one repository's failure does not stop the
            // others.
            Assert.True(File.Exists(Path.Combine(repository.Path, "Repository", "drivers-5.4.udb")));
        }

        [Fact]
        public void Update_RejectsADriverFileWhoseChecksumDoesNotMatch()
        {
            string other = Path.Combine(TestEnvironment.NewFolder(), "tampered.sys");
            File.WriteAllText(other, "tampered");
            // Replaces the driver2.sys blob with content whose CRC differs from the one the
            // database lists.
            Azurite.Upload(driverFiles, "Drivers/2/driver2.sys", other);
            string path = TestRepository.Create(1);
            File.Delete(Path.Combine(path, "Drivers", "2", "driver2.sys"));
            // With both files gone, both are fetched: the .inf matches its CRC and the .sys does
            // not.
            File.Delete(Path.Combine(path, "Drivers", "2", "driver2.inf"));
            var repository = Analyzed("Main", path);

            Update(repository);
            Assert.False(File.Exists(Path.Combine(path, "Drivers", "2", "driver2.sys")));
            Assert.True(File.Exists(Path.Combine(path, "Drivers", "2", "driver2.inf")));
            Assert.Contains(messages, m => m.Contains("CRC mismatch") && m.Contains("driver2.sys"));

            // With validation off, the same download of the changed file is kept.
            repository.Settings.Updates.CRCValidation = false;
            Update(repository);
            Assert.Equal("tampered", File.ReadAllText(Path.Combine(path, "Drivers", "2", "driver2.sys")));
        }

        [Fact]
        public void TheTestChannel_TakesABetaDatabaseThatStableIgnores()
        {
            // A Beta 5.6 database now sits next to the Stable 5.4 one.
            UploadDatabase(5, 6, "Beta");
            var stable = Analyzed("Stable", TestRepository.Create(1));
            stable.Settings.Updates.ReleaseChannel = Settings.Updating.ReleaseChannels.Stable;
            var test = Analyzed("Test", TestRepository.Create(1));
            // The Test channel comes from RELEASECHANNEL=TEST in the Settings.ini that
            // TestRepository writes.
            Assert.Equal(Settings.Updating.ReleaseChannels.Test, test.Settings.Updates.ReleaseChannel);
            Update(stable, test);
            Assert.Equal(new Version(5, 4), stable.Databases[0].Version);
            Assert.Equal(new Version(5, 6), test.Databases[0].Version);
        }

        [Fact]
        public void Update_StopsWhenCancelled()
        {
            var repository = Analyzed("Main", TestRepository.Create(1));
            // The token is already cancelled, so Update throws before the database is downloaded.
            Assert.ThrowsAny<OperationCanceledException>(() => manager.Update(new List<Repository> { repository }, new CancellationToken(true)));
            Assert.False(File.Exists(Path.Combine(repository.Path, "Repository", "drivers-5.4.udb")));
        }
    }
}
