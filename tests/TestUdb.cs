/*
 * Builds SQLite driver databases for tests. Create runs the Schema script and then inserts name,
 * value property pairs. Standard calls Create and adds a fixed set of operating systems, drivers,
 * hardware and support files. Exec and Scalar each open and close their own connection, so no
 * connection stays open between calls. That lets a test change a database made by Standard
 * afterwards, as UpdateTests does when it rewrites CRCs.
 */
using System.IO;
using Mono.Data.Sqlite;

namespace CALVENIX.Tests
{
    /// <summary>
    /// Builds driver databases (*.udb) with the tables and columns that DriverUdb's SQL names, as
    /// the SQL Server Compact replacement stores them (SQLite files).
    /// </summary>
    public static class TestUdb
    {
        /// <summary>
        /// The link tables declare ID as INTEGER PRIMARY KEY, which SQLite fills in by itself; that
        /// is why their inserts in Standard leave ID out.
        /// </summary>
        private const string Schema = @"
CREATE TABLE Properties (Name NVARCHAR(100), Value NVARCHAR(4000));
CREATE TABLE OperatingSystems (ID INT, Major INT, Minor INT, Build INT, ServicePack INT, PlatformArch NVARCHAR(50), Name NVARCHAR(50));
CREATE TABLE Drivers (ID INT, DeviceClass NVARCHAR(100));
CREATE TABLE SupportFiles (ID INT, Filename NVARCHAR(50), Crc BIGINT, Filelength BIGINT, CompressedCrc BIGINT, CompressedFilelength BIGINT, PathFromRepositoryRoot NVARCHAR(100), DatOffset BIGINT);
CREATE TABLE Hardware (ID INT, HwPnpId NVARCHAR(200));
CREATE TABLE DriverOperatingSystems (ID INTEGER PRIMARY KEY, DriverId INT, OsId INT, IsSigned BIT, IsSataPreinstall BIT);
CREATE TABLE DriverOperatingSystemTriggers (ID INTEGER PRIMARY KEY, DriverId INT, OsId INT, TriggerPattern NVARCHAR(200));
CREATE TABLE DriverSupportFiles (ID INTEGER PRIMARY KEY, DriverId INT, SupportFileId INT, IntraDriverPkgPath NVARCHAR(50));
CREATE TABLE DriverHardware (ID INTEGER PRIMARY KEY, DriverId INT, HardwareId INT);
CREATE TABLE PreinstallDrivers (ID INTEGER PRIMARY KEY, OsId INT, DriverId INT, HwPnpId NVARCHAR(200), PreinstallType INT);
CREATE TABLE PreinstallSystemDrivers (ID INTEGER PRIMARY KEY, OsId INT, HwPnpId NVARCHAR(200), InfPath NVARCHAR(200), PreinstallType INT);";

        /// <summary>
        /// An empty database with its properties (name, value pairs).
        /// </summary>
        public static string Create(string path, params string[] properties)
        {
            // Creates the parent folder so a path in a new folder works; SQLite creates the file
            // itself when the connection opens.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Exec(path, Schema);
            // Reads the properties two at a time as name and value, so ("A", "1", "B", "2")
            // inserts two rows. An odd count throws IndexOutOfRangeException on the last name.
            for (int i = 0; i < properties.Length; i += 2)
                Exec(path, $"INSERT INTO Properties VALUES ('{properties[i]}', '{properties[i + 1]}')");
            return path;
        }

        /// <summary>
        /// A database of the given version with Windows 7 x64 (ID 59), 8.1 x64 (65) and 8.1 x86
        /// (64), and three drivers: 1, a storage controller (SCSIAdapter) for 8.1 x64 and x86,
        /// signed; 2, a network adapter (Net) for 8.1 x64, unsigned; 3, a display adapter with no
        /// operating system. Driver n has the files n0 (its .inf) and n1 under Drivers\n\.
        /// </summary>
        public static string Standard(string path, int major, int minor, string label = "Release", bool featureLevel2 = true)
        {
            // Version and feature level are stored as text properties; Standard(p, 5, 4) writes
            // DbVersionMajor "5" and DbVersionMinor "4". DbVersionId is always "7", and
            // featureLevel2 = false writes "1".
            Create(path, "DbVersionMajor", major.ToString(), "DbVersionMinor", minor.ToString(), "DbVersionId", "7", "DbVersionReleaseLabel", label, "DbFeatureLevel", featureLevel2 ? "2" : "1");
            // Driver 3 gets no DriverOperatingSystems row, and only driver 1 is linked to a
            // hardware ID.
            Exec(path, @"
INSERT INTO OperatingSystems VALUES (59, 6, 1, 7601, 1, 'x64', 'Windows 7 64-bit');
INSERT INTO OperatingSystems VALUES (64, 6, 3, 9600, 0, 'x86', 'Windows 8.1 32-bit');
INSERT INTO OperatingSystems VALUES (65, 6, 3, 9600, 0, 'x64', 'Windows 8.1 64-bit');
INSERT INTO Drivers VALUES (1, 'SCSIAdapter');
INSERT INTO Drivers VALUES (2, 'Net');
INSERT INTO Drivers VALUES (3, 'Display');
INSERT INTO DriverOperatingSystems (DriverId, OsId, IsSigned, IsSataPreinstall) VALUES (1, 65, 1, 0);
INSERT INTO DriverOperatingSystems (DriverId, OsId, IsSigned, IsSataPreinstall) VALUES (1, 64, 1, 0);
INSERT INTO DriverOperatingSystems (DriverId, OsId, IsSigned, IsSataPreinstall) VALUES (2, 65, 0, 0);
INSERT INTO Hardware VALUES (1, 'PCI\VEN_8086&DEV_2922');
INSERT INTO DriverHardware (DriverId, HardwareId) VALUES (1, 1);");
            for (int driver = 1; driver <= 3; driver++)
                for (int file = 0; file <= 1; file++)
                {
                    // Driver 2 gives ids 20 (its .inf) and 21 (its .sys). The CRC is 1000 + id, so
                    // driver2.sys gets 1021, with a length of 10.
                    int id = driver * 10 + file;
                    string name = file == 0 ? $"driver{driver}.inf" : $"driver{driver}.sys";
                    // Relative paths such as Drivers\2\driver2.sys match the layout TestRepository
                    // writes. Each file is also linked to its driver in DriverSupportFiles with
                    // the package path 'pkg'.
                    Exec(path, $@"INSERT INTO SupportFiles VALUES ({id}, '{name}', {1000 + id}, 10, 0, 0, 'Drivers\{driver}\{name}', 0);
INSERT INTO DriverSupportFiles (DriverId, SupportFileId, IntraDriverPkgPath) VALUES ({driver}, {id}, 'pkg');");
                }
            return path;
        }

        /// <summary>
        /// One call runs a whole multi-statement text, which Schema and Standard's batch rely on.
        /// </summary>
        public static void Exec(string path, string sql)
        {
            using (var connection = new SqliteConnection($"Data Source={path}"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no rows.
        /// </summary>
        public static object Scalar(string path, string sql)
        {
            using (var connection = new SqliteConnection($"Data Source={path}"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
        }
    }
}
