/*
 * Exercises DriverUdb against small driver databases that TestUdb writes into fresh folders from
 * TestEnvironment, one file per test so no test sees another's changes. Each test opens its file
 * through DriverUdb and checks query results or the DatResultCode of a change. Where rows must be
 * counted, it disposes the DriverUdb first and then reads the file through TestUdb.Scalar. The
 * expected IDs and counts follow from what TestUdb.Standard writes, such as files 10, 11, 20 and
 * 21 of drivers that have an operating system.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyviNo;
using CyviNo.Dat;
using Xunit;

namespace CALVENIX.Tests
{
    public class DriverDatabaseTests
    {
        private static string NewUdb(int major = 5, int minor = 3, bool featureLevel2 = true)
        {
            // The defaults give version 5.3, release label Release and the second feature level,
            // which is the state the success paths below need.
            return TestUdb.Standard(Path.Combine(TestEnvironment.NewFolder(), "drivers.udb"), major, minor, "Release", featureLevel2);
        }

        [Fact]
        public void Version_FromPropertiesOrThePerOSProperties()
        {
            // The empty string and false are passed the same way throughout. Passing true instead,
            // as the trial instances do, makes changes return InvalidOperation.
            using (var udb = new DriverUdb(NewUdb(5, 3), "", false))
            {
                Assert.Equal(new System.Version(5, 3), udb.Version);
                Assert.Equal("Release", udb.ReleaseName);
            }

            // This file has only prefixed version sets and no plain DbVersion keys. The expected
            // 4.9 and Win7 are the Win7x64 set's values; that set is listed first and has the
            // larger Id (3 against 1).
            string path = TestUdb.Create(Path.Combine(TestEnvironment.NewFolder(), "os.udb"),
                "Win7x64_DbVersionId", "3", "Win7x64_DbVersionMajor", "4", "Win7x64_DbVersionMinor", "9", "Win7x64_DbVersionReleaseLabel", "Win7",
                "Win8x64_DbVersionId", "1", "Win8x64_DbVersionMajor", "1", "Win8x64_DbVersionMinor", "1");
            using (var udb = new DriverUdb(path, "", false))
            {
                Assert.Equal(new System.Version(4, 9), udb.Version);
                Assert.Equal("Win7", udb.ReleaseName);
            }
        }

        [Fact]
        public void GetFileRows_ListsOnlyFilesOfDriversWithAnOperatingSystem()
        {
            using (var udb = new DriverUdb(NewUdb(), "", false))
            {
                // Sorted by ID because the order GetFileRows returns is not part of what is
                // checked.
                var rows = udb.GetFileRows().OrderBy(r => r.ID).ToList();
                Assert.Equal(new decimal[] { 10, 11, 20, 21 }, rows.Select(r => r.ID));
                Assert.Equal(@"Drivers\1\driver1.inf", rows[0].PathFromRepositoryRoot);
                Assert.Equal(1010, rows[0].Crc);
                // The download URL joins a forward-slash prefix to the repository path and leaves
                // the path's backslashes as they are.
                Assert.Equal(@"Data/CALVENIX4/driverfiles/Drivers\1\driver1.inf", rows[0].RelativeDownloadUrl);
            }
        }

        [Fact]
        public void GetDriversByClass_FiltersByOSGroupAndGetDriverFileInfoListsTheFiles()
        {
            using (var udb = new DriverUdb(NewUdb(), "", false))
            {
                var classes = new[] { "SCSIAdapter", "Net" };
                // Win 8.1 x64 matches both drivers, x86 only driver 1, and Windows 7 x64 neither.
                // A null group list, used below, applies no operating-system filter, so only the
                // class list decides.
                Assert.Equal(new[] { 1, 2 }, udb.GetDriversByClass(classes, new List<OperatingSystemGroup> { OperatingSystemGroup.Win81X64 }).Select(q => q.Id).OrderBy(i => i));
                var x86 = udb.GetDriversByClass(classes, new List<OperatingSystemGroup> { OperatingSystemGroup.Win81X86 }).Single();
                Assert.Equal(1, x86.Id);
                Assert.Equal("driver1.inf", x86.StringInfo);
                Assert.Empty(udb.GetDriversByClass(classes, new List<OperatingSystemGroup> { OperatingSystemGroup.Win7X64 }));
                Assert.Equal(2, udb.GetDriversByClass(new[] { "Net" }, null).Single().Id);
                Assert.Empty(udb.GetDriversByClass(new[] { "Display" }, null));

                var files = udb.GetDriverFileInfo(1).OrderBy(f => f.SupportFileId).ToList();
                Assert.Equal(new[] { 10, 11 }, files.Select(f => f.SupportFileId));
                // The install path uses the platform's separator, while the repository path keeps
                // its backslashes as stored. An unknown driver ID gives an empty list, not an
                // error.
                Assert.Equal(Path.Combine("pkg", "driver1.inf"), files[0].PkgInstallPath);
                Assert.Equal(@"Drivers\1\driver1.inf", files[0].RepositoryPath);
                Assert.Empty(udb.GetDriverFileInfo(99));
            }
        }

        [Fact]
        public void RemoveUnusedOperatingSystems_KeepsTheInUseOnesAndIsRefusedOnTrialOrLowFeatureLevel()
        {
            string path = NewUdb();
            // The trial flag refuses the change even with an empty list. A file without the second
            // feature level refuses it even when given its own in-use set.
            using (var trial = new DriverUdb(path, "", true))
                Assert.Equal(DatResultCode.InvalidOperation, trial.RemoveUnusedOperatingSystems(new List<OperatingSystemGroup>()));
            using (var low = new DriverUdb(NewUdb(featureLevel2: false), "", false))
                Assert.Equal(DatResultCode.InvalidOperation, low.RemoveUnusedOperatingSystems(low.GetInUseOperatingSystems()));

            using (var udb = new DriverUdb(path, "", false))
            {
                var inUse = udb.GetInUseOperatingSystems();
                Assert.Equal(new[] { "Win8.1", "Win8.1(x64)" }, inUse.Select(o => o.ShortName).OrderBy(n => n));
                Assert.Contains(OperatingSystemGroup.Win81X64, inUse);
                Assert.Equal(DatResultCode.NoError, udb.RemoveUnusedOperatingSystems(inUse));
            }
            // Only the two in-use rows remain, and operating system 59, which no driver uses, is
            // gone. Counts come back as long.
            Assert.Equal(2L, TestUdb.Scalar(path, "SELECT COUNT(*) FROM OperatingSystems"));
            Assert.Equal(0L, TestUdb.Scalar(path, "SELECT COUNT(*) FROM OperatingSystems WHERE ID = 59"));
        }

        [Fact]
        public void Merge_AddsTheMissingRowsOfAnEqualVersionAndRefusesOthers()
        {
            // The target holds only the version properties 5.3, so every row it has afterwards
            // came from merges. A 5.2 source and a trial source are both refused.
            string target = TestUdb.Create(Path.Combine(TestEnvironment.NewFolder(), "target.udb"), "DbVersionMajor", "5", "DbVersionMinor", "3");
            using (var to = new DriverUdb(target, "", false))
            {
                using (var older = new DriverUdb(NewUdb(5, 2), "", false))
                    Assert.Equal(DatResultCode.InvalidOperation, to.Merge(older, null));
                using (var trial = new DriverUdb(NewUdb(5, 3), "", true))
                    Assert.Equal(DatResultCode.InvalidOperation, to.Merge(trial, null));

                string source = NewUdb(5, 3);
                // Gives the source one row in each trigger and preinstall table, so merging of
                // those tables is checked too.
                TestUdb.Exec(source, @"INSERT INTO DriverOperatingSystemTriggers (DriverId, OsId, TriggerPattern) VALUES (1, 65, 'PCI\VEN_8086*');
INSERT INTO PreinstallDrivers (OsId, DriverId, HwPnpId, PreinstallType) VALUES (65, 1, 'PCI\VEN_8086&DEV_2922', 1);
INSERT INTO PreinstallSystemDrivers (OsId, HwPnpId, InfPath, PreinstallType) VALUES (65, 'PCI\CC_0106', 'msahci.inf', 2);");
                var progress = new List<int>();
                using (var from = new DriverUdb(source, "", false))
                {
                    // The callback gets a percentage and a message. Only percentages are kept, and
                    // the last one must be 100.
                    Assert.Equal(DatResultCode.NoError, to.Merge(from, (percent, message) => progress.Add(percent)));
                    // A second merge finds every row present and adds nothing.
                    Assert.Equal(DatResultCode.NoError, to.Merge(from, null));
                }
                Assert.Equal(100, progress.Last());
                // There are four file rows although six support files are copied, because files of
                // drivers with no operating system are not listed.
                Assert.Equal(4, to.GetFileRows().Count);
            }
            // Each entry is table:count. The counts equal one copy of the source, which shows that
            // the second merge added nothing.
            foreach (var table in new[] { "OperatingSystems:3", "Drivers:3", "SupportFiles:6", "Hardware:1", "DriverOperatingSystems:3", "DriverOperatingSystemTriggers:1", "DriverSupportFiles:6", "DriverHardware:1", "PreinstallDrivers:1", "PreinstallSystemDrivers:1" })
            {
                var parts = table.Split(':');
                Assert.Equal(long.Parse(parts[1]), TestUdb.Scalar(target, $"SELECT COUNT(*) FROM {parts[0]}"));
            }
            Assert.Equal("Windows 8.1 64-bit", TestUdb.Scalar(target, "SELECT Name FROM OperatingSystems WHERE ID = 65"));
        }

        [Fact]
        public void AddDriverAndPreinstalls_RefuseDuplicatesAndMissingParents()
        {
            string path = NewUdb();
            using (var udb = new DriverUdb(path, "", false))
            {
                Assert.Equal(DatResultCode.NoError, udb.AddDriver(4, "HDC"));
                Assert.Equal(DatResultCode.InvalidOperation, udb.AddDriver(4, "HDC"));

                // The hardware ID contains a single quote. It is read back intact after the file
                // is closed, so the quote must reach the table as part of the value.
                Assert.Equal(DatResultCode.NoError, udb.AddPreinstall(65, 4, "PCI\\VEN_1'2", 1));
                Assert.Equal(DatResultCode.InvalidOperation, udb.AddPreinstall(65, 4, "PCI\\VEN_1'2", 1));
                // An unknown operating system (99) or driver (99) is refused, and so is an exact
                // repeat.
                Assert.Equal(DatResultCode.InvalidOperation, udb.AddPreinstall(99, 4, "x", 1));
                Assert.Equal(DatResultCode.InvalidOperation, udb.AddPreinstall(65, 99, "x", 1));

                Assert.Equal(DatResultCode.NoError, udb.AddSystemPreinstall(64, "PCI\\CC_0106", "msahci.inf", 2));
                Assert.Equal(DatResultCode.InvalidOperation, udb.AddSystemPreinstall(64, "PCI\\CC_0106", "msahci.inf", 2));
                Assert.Equal(DatResultCode.InvalidOperation, udb.AddSystemPreinstall(99, "PCI\\CC_0106", "msahci.inf", 2));
            }
            Assert.Equal("HDC", TestUdb.Scalar(path, "SELECT DeviceClass FROM Drivers WHERE ID = 4"));
            Assert.Equal("PCI\\VEN_1'2", TestUdb.Scalar(path, "SELECT HwPnpId FROM PreinstallDrivers"));
        }

        [Fact]
        public void AMissingDatabaseFileIsRefused()
        {
            // SqlCeConnection.Open refuses a missing file instead of letting SQLite create an
            // empty one, so the constructor ends in SqlCeException.
            Assert.Throws<System.Data.SqlServerCe.SqlCeException>(() => new DriverUdb(Path.Combine(TestEnvironment.NewFolder(), "none.udb"), "", false));
        }
    }
}
