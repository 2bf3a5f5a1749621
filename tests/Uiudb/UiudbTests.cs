/*
 * Builds a UIUDB file from start to end through CALVENIXDatabase, then reads it back over a
 * separate SQLite connection. The calls run in this order: Create, OpenConnection, the AddRow_
 * inserts, GetSupportFiles, AddSupportFileDataFromPath, IndexDatabase, Vacuum and CloseConnection.
 * The file is read only after the connection is closed. The rows are chosen so that one driver's
 * file falls outside the set GetSupportFiles returns, and the test checks that only the remaining
 * files get data blobs.
 */
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CyviNo.UIUDB;
using Xunit;

namespace CALVENIX.Tests
{
    public class UiudbTests
    {
        /// <summary>
        /// Opens its own connection for each query, used only after CloseConnection so every write
        /// is finished.
        /// </summary>
        private static object Scalar(string path, string sql)
        {
            using (var connection = new SQLiteConnection($"Data Source={path}"))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        [Fact]
        public void CALVENIXDatabase_BuildsAUIUDB()
        {
            string folder = TestEnvironment.NewFolder();
            string path = Path.Combine(folder, "test.uiudb");
            // files is the folder holding drv, and the support file paths such as drv/a.sys are
            // relative to it.
            string files = Directory.CreateDirectory(Path.Combine(folder, "files", "drv")).Parent.FullName;
            File.WriteAllBytes(Path.Combine(files, "drv", "a.sys"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(files, "drv", "b.inf"), new byte[] { 4, 5 });
            File.WriteAllBytes(Path.Combine(files, "drv", "c.sys"), new byte[] { 6 });

            var db = new CALVENIXDatabase();
            db.Create(path);
            db.OpenConnection(path);
            // Each AddRow_ call is expected to report 1 affected row. The quotes in the label
            // check that the text comes back unchanged.
            Assert.Equal(1, db.AddRow_UIUDBINFO(2, 7, 5, 3, "Release 'Q4'"));
            // The flag after the date is true for OS 65 and false for OS 59.
            Assert.Equal(1, db.AddRow_DMPOperatingSystem(65, 6, 3, 9600, 0, "Windows 8.1 64-bit", "2020-01-01", true, "x64"));
            Assert.Equal(1, db.AddRow_DMPOperatingSystem(59, 6, 1, 7601, 1, "Windows 7 64-bit", "2020-01-01", false, "x64"));
            db.AddRow_Drivers(1, "1.0", "2020-01-01", "Intel", "SCSIAdapter", "2020-01-01", false, true, 0);
            db.AddRow_Drivers(2, "1.0", "2020-01-01", "Intel", "Net", "2020-01-01", false, true, 0);
            db.AddRow_SupportFile(1, "a.sys", true, 11, 0, 3, 3, @"drv/a.sys", "2020-01-01");
            db.AddRow_SupportFile(2, "b.inf", true, 12, 0, 2, 2, @"drv/b.inf", "2020-01-01");
            db.AddRow_SupportFile(3, "c.sys", true, 13, 0, 1, 1, @"drv/c.sys", "2020-01-01");
            db.AddRow_VersionDriverSupportFile(1, 7, 1, 1, "a.sys", 0, 0, "2020-01-01");
            db.AddRow_VersionDriverSupportFile(2, 7, 1, 2, "b.inf", 0, 0, "2020-01-01");
            // c.sys (file 3) belongs only to driver 2, and driver 2 is linked only to OS 59 below.
            // That is why file 3 is left out of GetSupportFiles.
            db.AddRow_VersionDriverSupportFile(3, 7, 2, 3, "c.sys", 0, 0, "2020-01-01");
            db.AddRow_VersionDriverOperatingSystems(1, 7, 1, 65, "2020-01-01", true, false);
            db.AddRow_VersionDriverOperatingSystems(2, 7, 2, 59, "2020-01-01", true, false);
            db.AddRow_Hardware(1, @"PCI\VEN_8086", "2020-01-01", "Controller");
            db.AddRow_DriverHardware(1, 1, 1, "2020-01-01");
            db.AddRow_PreInstallDrivers(1, 7, 1, 1, 65, 1, "2020-01-01");
            db.AddRow_PreInstallSystemDrivers(1, 7, 65, @"PCI\CC_0106", "HDC", "Microsoft", "AHCI", "msahci.inf", 2, "2020-01-01");
            db.AddRow_VersionDriverOperatingSystemTriggers(1, 7, 1, 65, @"PCI\VEN_8086*", "2020-01-01", true);
            db.AddRow_VersionDriverOperatingSystemVirtualHardware(1, 7, 1, 65, 3, "2020-01-01", true);

            // Only files of drivers for a supported operating system.
            Assert.Equal(new decimal[] { 1, 2 }, db.GetSupportFiles().Select(f => f.id).OrderBy(i => i));
            // Reads each listed file's bytes from below files; exactly the two listed files are
            // expected to gain a blob.
            Assert.True(db.AddSupportFileDataFromPath(files));
            db.IndexDatabase();
            db.Vacuum();
            db.CloseConnection();

            Assert.Equal("Release 'Q4'", Scalar(path, "SELECT ReleaseLabel FROM UIUDBINFO"));
            Assert.Equal(2L, Scalar(path, "SELECT COUNT(*) FROM SupportFileData"));
            Assert.Equal(new byte[] { 1, 2, 3 }, Scalar(path, "SELECT Data FROM SupportFileData WHERE SupportFileID = 1"));
            Assert.Equal(new byte[] { 4, 5 }, Scalar(path, "SELECT Data FROM SupportFileData WHERE SupportFileID = 2"));
            // Counts every index in sqlite_master, including any SQLite creates automatically for
            // table constraints.
            Assert.Equal(4L, Scalar(path, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'index'"));
        }
    }
}
