/*
 * Tests separate library pieces, each on its own: license key checks, metadata filtering and
 * version choice over CloudBlockBlob references, progress text, settings kept by BbRegistry, the
 * TextLog2 file writer, password-protected parallel zip extraction and a directory tree count. The
 * blob tests build references in memory and send no request. The file-based tests work in fresh
 * folders from TestEnvironment, so runs share no files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyviNo;
using CyviNo.Azure;
using CyviNo.Enumerations;
using CyviNo.Enumerations.Platforms;
using CyviNo.Log;
using Ionic.Zip;
using Microsoft.WindowsAzure.Storage.Blob;
using Xunit;

namespace CALVENIX.Tests
{
    public class LibraryTests
    {
        [Theory]
        [InlineData("", "License Key is empty.")]
        [InlineData("0123456789", "License Key length is not sufficient.")]
        [InlineData("0000000000000000000000000000000000000000", "License Key CRC is invalid.")]
        public void LicenseKey_RefusesBadKeys(string key, string message)
        {
            // Assert.Throws matches the exact type, so each bad key must raise a plain Exception
            // with exactly the expected message: an empty key, a short key, then a key of zeros
            // that fails the CRC.
            Assert.Equal(message, Assert.Throws<Exception>(() => new LicenseKey(key)).Message);
        }

        private static CloudBlockBlob Blob(string name, params string[] metadata)
        {
            // Only a reference is built from the URI. Metadata is set on the local object as name,
            // value pairs.
            var blob = new CloudBlockBlob(new Uri("http://127.0.0.1:10000/devstoreaccount1/calvenix/" + name));
            for (int i = 0; i < metadata.Length; i += 2) blob.Metadata[metadata[i]] = metadata[i + 1];
            return blob;
        }

        [Fact]
        public void BlobManager_FiltersByMetadataAndPicksLatest()
        {
            var manager = new CALVENIXBlobManager();
            // Key and value casing differs between blobs, and the results below show that both are
            // matched regardless of case. stable2 has no Architecture key.
            var dev = Blob("dev", "ReleaseChannel", "Development", "Version", "3.0", "Architecture", "AMD64");
            var beta = Blob("beta", "releasechannel", "beta", "version", "2.0", "architecture", "x86");
            var stable = Blob("stable", "ReleaseChannel", "Stable", "Version", "1.10", "Architecture", "amd64");
            var stable2 = Blob("stable2", "ReleaseChannel", "Stable", "Version", "1.2");
            var blobs = new List<CloudBlockBlob> { dev, beta, stable, stable2 };

            // AMD64 matches dev and stable (AMD64 and amd64). beta is x86 and stable2 has no
            // architecture, so both are left out, and the input order is kept.
            Assert.Equal(new[] { dev, stable }, manager.FilterBlobsByMetadataArchitecture(blobs, Architectures.AMD64));
            Assert.Equal(new[] { beta }, manager.FilterBlobsByMetadataKeyValue(blobs, "ARCHITECTURE", "X86"));
            Assert.Equal(new[] { stable, stable2 }, manager.FilterBlobsByMetadataReleaseChannel(blobs, ReleaseChannels.Stable));
            // A channel also takes blobs of the more stable channels: Beta adds the two Stable
            // blobs, and Development keeps all four.
            Assert.Equal(new[] { beta, stable, stable2 }, manager.FilterBlobsByMetadataReleaseChannel(blobs, ReleaseChannels.Beta));
            Assert.Equal(4, manager.FilterBlobsByMetadataReleaseChannel(blobs, ReleaseChannels.Development).Count);

            // Numeric comparison: 1.10 beats 1.2; ties keep the first; an unversioned first blob loses.
            var stable3 = Blob("stable3", "Version", "1.10");
            // Assert.Same needs the very instance stable, not stable3 with the same version. An
            // empty list gives null, and a version text that does not parse gives a null version
            // instead of an exception.
            Assert.Same(stable, manager.SelectLatestBlobByVersionMetadata(new List<CloudBlockBlob> { Blob("none"), stable2, stable, stable3 }));
            Assert.Null(manager.SelectLatestBlobByVersionMetadata(new List<CloudBlockBlob>()));
            Assert.Null(manager.GetBlobVersion(Blob("bad", "version", "x.y")));
        }

        [Fact]
        public void FormatProgress_ShowsCountTotalAndPercentage()
        {
            // 25% is 1 of 4. The thousands separators assume a culture that groups digits with
            // commas. With a total of 0 the expected text is 1 / 1 (100%), whatever the count.
            Assert.Equal("1 / 4 (25%)", CyviNo.UI.Misc.FormatProgress(1, 4));
            Assert.Equal("1,500 / 3,000 (50%)", CyviNo.UI.Misc.FormatProgress(1500, 3000));
            Assert.Equal("1 / 1 (100%)", CyviNo.UI.Misc.FormatProgress(5, 0));
        }

        [Fact]
        public void BbRegistry_ValuesAreSeenByANewInstance()
        {
            // Reads TestEnvironment.Root only so that it is evaluated before BbRegistry is first
            // built.
            _ = TestEnvironment.Root;
            // Not disposed: under Mono, closing a key closes it for every instance of that path.
            {
                var registry = new BbRegistry();
                var changed = new List<string>();
                // PropertyChanged is expected once per setter, in the order of assignment.
                registry.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                registry.RepositoryPath = @"\\server\share";
                registry.SignedDriversOnly = false;
                registry.Beta = true;
                Assert.Equal(new[] { "RepositoryPath", "SignedDriversOnly", "Beta" }, changed);
            }
            {
                // A fresh instance reads back the stored values. Multithreaded and ProxyAddress
                // are not set in this test, so the defaults are expected for them.
                var registry = new BbRegistry();
                Assert.Equal(@"\\server\share", registry.RepositoryPath);
                Assert.False(registry.SignedDriversOnly);
                Assert.True(registry.Beta);
                Assert.True(registry.Multithreaded);
                Assert.Equal(string.Empty, registry.ProxyAddress);
            }
        }

        [Fact]
        public void TextLog2_WritesLevelsAndIndentsToItsFile()
        {
            string path = Path.Combine(TestEnvironment.NewFolder(), "logs", "test.log");
            // With LogLevel INFO the DEBUG line is dropped. Writing goes between StartLogThread
            // and StopLogThread, and text written after the stop must not appear in the file.
            var log = new TextLog2 { LogPath = path, LogTitle = "Test", LogLevel = TextLog2.LogLevels.INFO };
            log.StartLogThread();
            log.WriteLogHeader("Header");
            log.Write(TextLog2.LogLevels.DEBUG, "hidden");
            // The section header adds one indent level and IncreaseIndent a second, so deep gets
            // two tabs. RestoreIndent returns to the stored one tab for inside, and
            // WriteSectionEnd drops to none for done.
            log.WriteSectionHeader("Section:");
            log.StoreIndent();
            log.IncreaseIndent();
            log.Write(TextLog2.LogLevels.WARNING, "deep");
            log.RestoreIndent();
            log.Write(TextLog2.LogLevels.ERROR, "inside");
            log.WriteSectionEnd("done");
            log.Write(new InvalidOperationException("boom"));
            log.StopLogThread();
            log.Write("after stop");

            string[] lines = File.ReadAllLines(path);
            Assert.Contains(lines, l => l == "Test: Header");
            Assert.DoesNotContain(lines, l => l.Contains("hidden") || l.Contains("after stop"));
            // Level names are padded to eight characters before the tabs: WARNING plus one space,
            // ERROR plus three, INFO plus four.
            Assert.EndsWith("WARNING \t\tdeep", lines.Single(l => l.Contains("deep")));
            Assert.EndsWith("ERROR   \tinside", lines.Single(l => l.Contains("inside")));
            Assert.EndsWith("INFO    done", lines.Single(l => l.Contains("done")));
            // An exception is logged at ERROR as its type name, a colon and its message.
            Assert.Contains(lines, l => l.EndsWith("ERROR   System.InvalidOperationException: boom"));
        }

        [Fact]
        public void ParallelExtract_ExtractsWithPasswordAndFailsOnAWrongOne()
        {
            string folder = TestEnvironment.NewFolder();
            string archive = Path.Combine(folder, "repo.imp");
            // Made with DotNetZip, password "secret": Repository/a.txt ("alpha") and AMD64/b.txt ("beta").
            // A fixed archive, as ZipCrypto's check byte lets 1 in 256 wrong passwords through to the
            // data of a newly made one; this one's header check refuses "wrong" for both entries.
            File.WriteAllBytes(archive, Convert.FromBase64String(
                "UEsDBBQAAQAIAEwrjl0pnP7gFgAAAAgAAAAQACQAUmVwb3NpdG9yeS9hLnR4dAoAIAAAAAAAAQAYAOx8KamLi90B7HwpqYuL3QFw" +
                "Pympi4vdAe9wEVjf9CLP+icUFfOOS2JII/W5wrVQSwMEFAABAAgATCuOXYyuyyQVAAAABwAAAAsAJABBTUQ2NC9iLnR4dAoAIAAA" +
                "AAAAAQAYAOieKamLi90B6J4pqYuL3QHonimpi4vdARMwmCB2/Q9ZGOv4PnQI1tBBDr9tM1BLAQItABQAAQAIAEwrjl0pnP7gFgAA" +
                "AAgAAAAQACQAAAAAAAAAAAAAAAAAAABSZXBvc2l0b3J5L2EudHh0CgAgAAAAAAABABgA7HwpqYuL3QHsfCmpi4vdAXA/KamLi90B" +
                "UEsBAi0AFAABAAgATCuOXYyuyyQVAAAABwAAAAsAJAAAAAAAAAAAAAAAaAAAAEFNRDY0L2IudHh0CgAgAAAAAAABABgA6J4pqYuL" +
                "3QHonimpi4vdAeieKamLi90BUEsFBgAAAAACAAIAvwAAAMoAAAAAAA=="));
            var progress = new List<long>();
            string destination = Path.Combine(folder, "out");
            // The callback can run on several threads, so the list is locked. Its largest count,
            // 2, is one per entry.
            CyviNo.IO.DotNetZip.ParallelExtract(archive, destination, "secret", CancellationToken.None, (c, t, i, m) => { lock (progress) progress.Add(c); });
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(destination, "Repository", "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(destination, "AMD64", "b.txt")));
            Assert.Equal(2, progress.Max());

            // A wrong password raises BadPasswordException. An already cancelled token stops
            // extraction with OperationCanceledException or a subclass, which ThrowsAny allows.
            Assert.Throws<BadPasswordException>(() => CyviNo.IO.DotNetZip.ParallelExtract(archive, Path.Combine(folder, "bad"), "wrong", CancellationToken.None, null));
            Assert.ThrowsAny<OperationCanceledException>(() => CyviNo.IO.DotNetZip.ParallelExtract(archive, Path.Combine(folder, "cancelled"), "secret", new CancellationToken(true), null));
        }

        [Fact]
        public void CountFilesSizeDirectories_CountsTheTree()
        {
            string root = TestEnvironment.NewFolder();
            // The tree is a/b/f1 of 10 bytes and f2 of 5 bytes at the root.
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            File.WriteAllBytes(Path.Combine(root, "a", "b", "f1"), new byte[10]);
            File.WriteAllBytes(Path.Combine(root, "f2"), new byte[5]);

            // Recursive gives two files, two folders (a and b) and 15 bytes. Non-recursive gives
            // only f2, folder a and 5 bytes. The third item is the byte total, and the first two
            // items are equal in both cases.
            Assert.Equal(Tuple.Create(2L, 2L, 15L), CyviNo.IO.Directory.CountFilesSizeDirectories(root, true, null, CancellationToken.None));
            Assert.Equal(Tuple.Create(1L, 1L, 5L), CyviNo.IO.Directory.CountFilesSizeDirectories(root, false, null, CancellationToken.None));
            // An already cancelled token throws before any result is returned.
            Assert.ThrowsAny<OperationCanceledException>(() => CyviNo.IO.Directory.CountFilesSizeDirectories(root, true, null, new CancellationToken(true)));
        }
    }
}
