using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;

using CyviNo.Delegates;
using CyviNo.Interfaces;
using CyviNo.IO;


namespace CyviNo.UIUDB
{
    public class CALVENIXDatabase : ICancellable, IReportProgress
    {
        /// <summary>
        /// Null until OpenConnection runs and null again after CloseConnection, so every method
        /// that uses the connection depends on OpenConnection having succeeded first.
        /// </summary>
        private SQLiteConnection _sqlConnection;
        /// <summary>
        /// Reused by every statement in the class: each method overwrites CommandText before
        /// executing, so no statement text survives past the next call.
        /// </summary>
        private SQLiteCommand _sqlCmd;
        /// <summary>
        /// Raised only through ReportProgress, with the step, total, indeterminate flag and message
        /// passed through unchanged.
        /// </summary>
        public event ProgressReportDelegate ProgressChanged;
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Returns an empty string rather than a figure when no connection is held, for example
        /// after CloseConnection nulls the field; otherwise it hands the connection's MemoryUsed
        /// byte count to Utilities.CalculateBytesSuffix.
        /// </summary>
        public string MemoryUsed
        {
            get
            {
                var result = string.Empty;
                if (_sqlConnection != null)
                {
                    result = Utilities.CalculateBytesSuffix(_sqlConnection.MemoryUsed);
                }

                return result;
            }
        }

        /// <summary>
        /// Follows the same pattern as MemoryUsed, reading the connection's peak figure instead of
        /// its current one.
        /// </summary>
        public string MemoryHighwater
        {
            get
            {
                var result = string.Empty;
                if (_sqlConnection != null)
                {
                    result = Utilities.CalculateBytesSuffix(_sqlConnection.MemoryHighwater);
                }

                return result;
            }
        }

        /// <summary>
        /// Calls Resources.ExtractLoadSQLite on every construction, before any connection exists,
        /// so it runs ahead of the first SQLite call made through this instance.
        /// </summary>
        public CALVENIXDatabase()
        {
            Resources.ExtractLoadSQLite();
        }

        /// <summary>
        /// The finalizer closes a still open connection so the SQLite file handle is released even
        /// when the caller never calls CloseConnection. Progress is not reported from the
        /// finalizer thread.
        /// </summary>
        ~CALVENIXDatabase()
        {
            // Clearing the event makes both ReportProgress calls inside CloseConnection do nothing
            // here, because ReportProgress invokes only a non-null delegate.
            ProgressChanged = null;
            if (_sqlConnection != null && _sqlConnection.State != System.Data.ConnectionState.Closed)
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Turns off fsync on writes and keeps the rollback journal in memory; both settings belong
        /// to this connection only, so they must be applied again after each OpenConnection. There
        /// is no connection check, so calling this before OpenConnection fails on the null _sqlCmd.
        /// </summary>
        public void PragmaMemoryMode()
        {
            _sqlCmd.CommandText = "PRAGMA synchronous = OFF";
            _sqlCmd.ExecuteNonQuery();

            _sqlCmd.CommandText = "PRAGMA journal_mode = MEMORY";
            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// If the file cannot be created, the failure is reported and rethrown wrapped, and nothing
        /// after it runs. No table declares a FOREIGN KEY, so the order of the CreateTable calls
        /// below carries no dependency. No indexes are made here; IndexDatabase builds them later
        /// on an open connection.
        /// </summary>
        public void Create(string uiudbPath)
        {
            try
            {
                SQLiteConnection.CreateFile(uiudbPath);
            }
            catch (Exception e)
            {
                ReportProgress(0, 0, false, "Failed to create new UIUDB.");
                throw new Exception($"Failed to create new UIUDB at \"{e.Message}\": ", e);
            }

            ReportProgress(0, 0, false, "Created new UIUDB.");

            // Open connection to newly created UIUDB
            try
            {
                // Throws if this instance already has an open connection, which leaves the newly
                // created file without tables.
                OpenConnection(uiudbPath);
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to create new UIUDB: {e.Message}", e);
            }

            // Begin create tables
            CreateTable_UIUDBINFO();
            CreateTable_SupportFileData();
            CreateTable_OperatingSystems();
            CreateTable_Drivers();
            CreateTable_SupportFiles();
            CreateTable_Hardware();
            CreateTable_VersionDriverOperatingSystems();
            CreateTable_VersionDriverOperatingSystemTriggers();
            CreateTable_VersionDriverOperatingSystemVirtualHardware();
            CreateTable_VersionDriverSupportFiles();
            CreateTable_DriverHardware();
            CreateTable_PreinstallDrivers();
            CreateTable_PreinstallSystemDrivers();

            // Because the connection is closed at the end, the caller gets back a closed instance
            // and must call OpenConnection before adding rows.
            CloseConnection();
        }

        /// <summary>
        /// Refuses to replace an open connection; a closed or null one is simply overwritten by the
        /// new one.
        /// </summary>
        public void OpenConnection(string uiudbPath)
        {
            if (_sqlConnection != null && _sqlConnection.State == System.Data.ConnectionState.Open)
            {
                throw new Exception("Failed to open new UIUDB connection: Connection is already open.");
            }

            ReportProgress(0, 0, true, "Opening connection to UIUDB...");
            try
            {
                // Version=3 in a System.Data.SQLite connection string selects the SQLite 3 file
                // format.
                _sqlConnection = new SQLiteConnection($"Data Source={uiudbPath};Version=3");
                _sqlConnection.Open();
                // The command is bound to this connection once and reused by all later statements
                // until CloseConnection disposes it.
                _sqlCmd = new SQLiteCommand(_sqlConnection);
                // Reporting 1 of 1 with indeterminate off tells listeners that the opening step
                // finished.
                ReportProgress(1, 1, false, "Opened connection to UIUDB.");
            }
            catch (Exception e)
            {
                ReportProgress(0, 0, false, "Failed to open UIUDB connection.");
                throw new Exception($"Failed to open new UIUDB connection: " + e.Message, e);
            }
        }

        /// <summary>
        /// Does nothing when there is no connection or it is already closed, so repeated calls and
        /// the finalizer's call are no-ops.
        /// </summary>
        public void CloseConnection()
        {
            if (_sqlConnection != null && _sqlConnection.State != System.Data.ConnectionState.Closed)
            {
                ReportProgress(1, 1, false, "Closing UIUDB connection...");
                _sqlConnection.Close();
                _sqlCmd.Dispose();
                _sqlConnection.Dispose();
                // Nulling both fields lets a later OpenConnection build fresh objects and makes
                // MemoryUsed and MemoryHighwater return empty strings.
                _sqlCmd = null;
                _sqlConnection = null;
                ReportProgress(1, 1, false, "Closed UIUDB connection.");
            }
        }

        /// <summary>
        /// Starts the transaction with plain SQL on the shared command rather than with a
        /// transaction object, so every later AddRow_ call on the same command joins it until
        /// CommitTransaction or RollbackTransaction. SQLite raises an error on a second BEGIN while
        /// a transaction is still open.
        /// </summary>
        public void BeginTransaction()
        {
            // The null check must come first, because reading State on a null field would throw a
            // NullReferenceException instead of this message.
            if (_sqlConnection == null)
            {
                throw new Exception($"Error Beginning Transaction: SQL Connection is NULL.");
            }
            if (_sqlConnection.State != System.Data.ConnectionState.Open)
            {
                throw new Exception("Error Beginning Transaction: SQL Connection is closed.");
            }

            _sqlCmd.CommandText = $"BEGIN";
            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Ends the transaction opened by BeginTransaction and makes its rows permanent; with no
        /// open transaction, SQLite reports an error from ExecuteNonQuery.
        /// </summary>
        public void CommitTransaction()
        {
            if (_sqlConnection == null)
            {
                throw new Exception($"Error Committing Transaction: SQL Connection is NULL.");
            }
            if (_sqlConnection.State != System.Data.ConnectionState.Open)
            {
                throw new Exception("Error Committing Transaction: SQL Connection is closed.");
            }

            ReportProgress(0, 0, true, "Committing Database Transaction(s)...");
            _sqlCmd.CommandText = $"COMMIT";
            _sqlCmd.ExecuteNonQuery();
            ReportProgress(0, 0, false, "Committal complete.");
        }

        /// <summary>
        /// Discards every row written since BeginTransaction, after the same connection checks that
        /// CommitTransaction makes.
        /// </summary>
        public void RollbackTransaction()
        {
            if (_sqlConnection == null)
            {
                throw new Exception($"Error Rolling Back Transaction: SQL Connection is NULL.");
            }
            if (_sqlConnection.State != System.Data.ConnectionState.Open)
            {
                throw new Exception("Error Rolling Back Transaction: SQL Connection is closed.");
            }

            ReportProgress(0, 0, true, "Rolling Back Database Transaction(s)...");
            _sqlCmd.CommandText = $"ROLLBACK";
            _sqlCmd.ExecuteNonQuery();
            ReportProgress(0, 0, false, "Rollback complete.");
        }

        /// <summary>
        /// Rebuilds the database file to drop unused pages; SQLite refuses VACUUM inside an open
        /// transaction, so it belongs after CommitTransaction.
        /// </summary>
        public void Vacuum()
        {
            if (_sqlConnection == null)
            {
                throw new Exception($"Error Vacuuming Database: SQL Connection is NULL.");
            }
            if (_sqlConnection.State != System.Data.ConnectionState.Open)
            {
                throw new Exception("Error Vacuuming Database: SQL Connection is closed.");
            }

            ReportProgress(0, 0, true, "Vacuuming Database...");
            _sqlCmd.CommandText = $"VACUUM";
            _sqlCmd.ExecuteNonQuery();
            ReportProgress(0, 0, false, "Vacuum complete.");
        }

        /// <summary>
        /// Doubles each single quote so the value can sit between the quotes of a SQL string
        /// literal; for example, it's becomes it''s, which SQLite reads back as it's. Null becomes
        /// an empty string, so a null argument is stored as '' rather than NULL and passes NOT NULL
        /// columns.
        /// </summary>
        public string SanitizeString(string data)
        {
            if (data == null)
                return String.Empty;

            return data.Replace("'", "''");
        }

        /// <summary>
        /// Returns ExecuteNonQuery's affected-row count, which is 1 for a successful insert; a
        /// constraint failure throws instead. Decimal arguments are interpolated into the SQL text,
        /// so a revision of 3 appears as the literal 3.
        /// </summary>
        public int AddRow_UIUDBINFO(decimal uiudbRevision, 
                                    decimal DbVersionID, 
                                    decimal DbVersionMajor,
                                    decimal DbVersionMinor, 
                                    string ReleaseLabel)
        {
            _sqlCmd.CommandText = $"INSERT INTO UIUDBINFO " +
                $"(UIUDBRevision, DbVersionID, DbVersionMajor, DbVersionMinor, ReleaseLabel) " +
                $"VALUES ({uiudbRevision}, {DbVersionID}, {DbVersionMajor}, {DbVersionMinor}, '{SanitizeString(ReleaseLabel)}')";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Booleans are written as 1 or 0, so IsSupported true stores 1, the value GetSupportFiles
        /// filters on. ID is the table's INTEGER PRIMARY KEY, so reusing an ID throws a constraint
        /// error.
        /// </summary>
        public int AddRow_DMPOperatingSystem(decimal ID, 
                                                int Major, 
                                                int Minor, 
                                                int Build, 
                                                int ServicePack, 
                                                string Name, 
                                                string CreateDate, 
                                                bool IsSupported, 
                                                string Platform)
        {
            _sqlCmd.CommandText = $"INSERT INTO DMPOperatingSystems " +
                $"(ID, Major, Minor, Build, ServicePack, Name, CreateDate, IsSupported, Platform) " +
                $"VALUES " +
                $"({ID}, {Major}, {Minor}, {Build}, {ServicePack}, '{SanitizeString(Name)}', '{SanitizeString(CreateDate)}', {(IsSupported ? 1 : 0)}, '{SanitizeString(Platform)}')";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Each row ties a driver to an operating system; GetSupportFiles joins through this
        /// table's DriverID and OperatingSystemID, so a driver with no row for a supported system
        /// contributes no support files.
        /// </summary>
        public int AddRow_VersionDriverOperatingSystems(decimal ID, 
                                                        decimal VersionID, 
                                                        decimal DriverID, 
                                                        decimal OperatingSystemID, 
                                                        string CreateDate, 
                                                        bool IsSigned, 
                                                        bool SataPreinstallActive)
        {
            _sqlCmd.CommandText = $"INSERT INTO VersionDriverOperatingSystems" +
                $"(ID, VersionID, DriverID, OperatingSystemID, CreateDate, IsSigned, SataPreinstallActive) " +
                $"VALUES ({ID}, {VersionID}, {DriverID}, {OperatingSystemID}, '{SanitizeString(CreateDate)}', {(IsSigned ? 1 : 0)}, {(SataPreinstallActive ? 1 : 0)})";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// LinkedDriverID is NOT NULL in the schema and is always written as a number, while the
        /// Inf text columns receive empty strings for null arguments.
        /// </summary>
        public int AddRow_Drivers(decimal ID, 
                                string InfVersion, 
                                string InfDate, 
                                string InfProvider, 
                                string InfDeviceClass, 
                                string LastModifiedDate, 
                                bool NeedsPCIIDE, 
                                bool IsCyviNoSignedDriver, 
                                decimal LinkedDriverID)
        {
            _sqlCmd.CommandText = $"INSERT INTO Drivers" +
                $"(ID, InfVersion, InfDate, InfProvider, InfDeviceClass, LastModifiedDate, NeedsPCIIDE, IsCyviNoSignedDriver, LinkedDriverID) " +
                $"VALUES " +
                $"({ID}, '{SanitizeString(InfVersion)}', '{SanitizeString(InfDate)}', " +
                $"'{SanitizeString(InfProvider)}', '{SanitizeString(InfDeviceClass)}', '{SanitizeString(LastModifiedDate)}', " +
                $"{(NeedsPCIIDE ? 1 : 0)}, {(IsCyviNoSignedDriver ? 1 : 0)}, {LinkedDriverID})";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// DriverHardware has no primary key, so inserting the same ID more than once does not
        /// raise an error.
        /// </summary>
        public int AddRow_DriverHardware(decimal ID, 
                                            decimal DriverID, 
                                            decimal HardwareID, 
                                            string CreateDate)
        {
            _sqlCmd.CommandText = $"INSERT INTO DriverHardware" +
                $"(ID, DriverID, HardwareID, CreateDate) " +
                $"VALUES ({ID}, {DriverID}, {HardwareID}, '{SanitizeString(CreateDate)}')";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// HWID uses NOCASE collation, so later comparisons against it ignore ASCII letter case.
        /// </summary>
        public int AddRow_Hardware(decimal ID, 
                                    string HWID, 
                                    string CreateDate, 
                                    string Description)
        {
            _sqlCmd.CommandText = $"INSERT INTO Hardware" +
                $"(ID, HWID, CreateDate, Description) " +
                $"VALUES ({ID}, '{SanitizeString(HWID)}', '{SanitizeString(CreateDate)}', '{SanitizeString(Description)}')";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The table is created as PreinstallDrivers; SQLite matches table names without regard to
        /// case, so this insert finds it.
        /// </summary>
        public int AddRow_PreInstallDrivers(decimal ID, 
                                            decimal VersionID, 
                                            decimal DriverID, 
                                            decimal HardwareID, 
                                            decimal OperatingSystemID, 
                                            decimal PreInstallType, 
                                            string CreateDate)
        {
            _sqlCmd.CommandText = $"INSERT INTO PreInstallDrivers" +
                $"(ID, VersionID, DriverID, HardwareID, OperatingSystemID, PreInstallType, CreateDate) " +
                $"VALUES ({ID}, {VersionID}, {DriverID}, {HardwareID}, {OperatingSystemID}, {PreInstallType}, '{SanitizeString(CreateDate)}')";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Every text column in this table is NOT NULL; null strings still succeed because
        /// SanitizeString turns them into empty text.
        /// </summary>
        public int AddRow_PreInstallSystemDrivers(decimal ID, 
                                                    decimal VersionID, 
                                                    decimal OperatingSystemID,
                                                    string HWID, 
                                                    string DeviceClass, 
                                                    string Provider, 
                                                    string Description, 
                                                    string SystemInf,
                                                    decimal PreInstallType, 
                                                    string CreateDate)
        {
            _sqlCmd.CommandText = $"INSERT INTO PreInstallSystemDrivers" +
                $"(ID, VersionID, OperatingSystemID, HWID, DeviceClass, Provider, Description, SystemInf, PreInstallType, CreateDate) " +
                $"VALUES ({ID}, {VersionID}, {OperatingSystemID}, '{SanitizeString(HWID)}', '{SanitizeString(DeviceClass)}', " +
                $"'{SanitizeString(Provider)}', '{SanitizeString(Description)}', '{SanitizeString(SystemInf)}', {PreInstallType}, '{SanitizeString(CreateDate)}')";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// OperatingSystemID is written as a quoted string such as '12'; the column's INTEGER
        /// affinity makes SQLite store it as the integer 12, the same form the other tables use.
        /// </summary>
        public int AddRow_VersionDriverOperatingSystemTriggers(decimal ID, 
                                                                decimal VersionID, 
                                                                decimal DriverID, 
                                                                decimal OperatingSystemID, 
                                                                string TriggerPattern, 
                                                                string CreateDate, 
                                                                bool IsActive)
        {
            _sqlCmd.CommandText = $"INSERT INTO VersionDriverOperatingSystemTriggers" +
                $"(ID, VersionID, DriverID, OperatingSystemID, TriggerPattern, CreateDate, IsActive) " +
                $"VALUES ({ID}, {VersionID}, {DriverID}, '{SanitizeString(OperatingSystemID.ToString())}', " +
                $"'{SanitizeString(TriggerPattern)}', '{SanitizeString(CreateDate)}', {(IsActive?1:0)})";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// VirtualHwId names the column that was created as VirtualHwID; SQLite column names are
        /// case-insensitive, so the two match.
        /// </summary>
        public int AddRow_VersionDriverOperatingSystemVirtualHardware(decimal ID, 
                                                                        decimal VersionID, 
                                                                        decimal DriverID, 
                                                                        decimal OperatingSystemID, 
                                                                        decimal VirtualHwId, 
                                                                        string CreateDate, 
                                                                        bool IsActive)
        {
            _sqlCmd.CommandText = $"INSERT INTO VersionDriverOperatingSystemVirtualHardware" +
                $"(ID, VersionID, DriverID, OperatingSystemID, VirtualHwId, CreateDate, IsActive) " +
                $"VALUES ({ID}, {VersionID}, {DriverID}, {OperatingSystemID}, {VirtualHwId}, '{SanitizeString(CreateDate)}', {(IsActive?1:0)})";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// SupportFileID is the link GetSupportFiles follows from a driver to its SupportFiles row.
        /// </summary>
        public int AddRow_VersionDriverSupportFile(decimal ID, 
                                                    decimal VersionID, 
                                                    decimal DriverID, 
                                                    decimal SupportFileID, 
                                                    string FilePath, 
                                                    decimal SupportFileType, 
                                                    decimal SupportFileAttributes, 
                                                    string CreateDate)
        {
            _sqlCmd.CommandText = $"INSERT INTO VersionDriverSupportFiles" +
                $"(ID, VersionID, DriverID, SupportFileID, FilePath, SupportFileType, SupportFileAttributes, CreateDate) " +
                $"VALUES ({ID}, {VersionID}, {DriverID}, {SupportFileID}, '{SanitizeString(FilePath)}', " +
                $"{SupportFileType}, {SupportFileAttributes}, '{SanitizeString(CreateDate)}')";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The CRC and length arguments are long, which fits SQLite's 64-bit INTEGER storage;
        /// DigitalSignatureStatus is stored as 1 or 0.
        /// </summary>
        public int AddRow_SupportFile(decimal ID, 
                                        string FileName, 
                                        bool DigitalSignatureStatus, 
                                        long CRC, 
                                        long CompressedCRC, 
                                        long FileLength, 
                                        long CompressedFileLength, 
                                        string RelativeFilePath, 
                                        string CreateDate)
        {
            _sqlCmd.CommandText = $"INSERT INTO SupportFiles" +
                $"(ID, FileName, DigitalSignatureStatus, CRC, CompressedCRC, FileLength, CompressedFileLength, RelativeFilePath, CreateDate) " +
                $"VALUES ({ID}, '{SanitizeString(FileName)}', {(DigitalSignatureStatus?1:0)}, {CRC}, {CompressedCRC}, {FileLength}, " +
                $"{CompressedFileLength}, '{SanitizeString(RelativeFilePath)}', '{SanitizeString(CreateDate)}')";

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The ref parameter passes the caller's array variable, and the method only reads from it,
        /// so the bytes are stored exactly as given.
        /// </summary>
        public int AddRow_SupportFileData(decimal SupportFileID, ref byte[] data)
        {
            _sqlCmd.CommandText = $"INSERT INTO SupportFileData" +
                $"(SupportFileID, Data) " +
                $"VALUES (@SupportFileID, @Data)";

            // The command object is shared, so the previous row's parameters (and its data) are
            // cleared first; every other statement this class runs uses only inline text and no
            // named parameters.
            _sqlCmd.Parameters.Clear();
            // SupportFileID is the primary key of SupportFileData, so adding data for the same
            // file twice throws a constraint error.
            _sqlCmd.Parameters.Add("@SupportFileID", System.Data.DbType.Int32, 16).Value = SupportFileID;
            // The blob parameter's size is set to the array length, so the whole array is bound.
            _sqlCmd.Parameters.Add("@Data", System.Data.DbType.Binary, data.Length).Value = data;

            return _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Holds version information and has no primary key, so nothing limits the table to a
        /// single row.
        /// </summary>
        private void CreateTable_UIUDBINFO()
        {
            _sqlCmd.CommandText = $"CREATE TABLE UIUDBINFO(" +
                $"UIUDBRevision INTEGER NOT NULL, " +
                $"DbVersionID INTEGER NOT NULL, " +
                $"DbVersionMajor INTEGER NOT NULL, " +
                $"DbVersionMinor INTEGER NOT NULL, " +
                $"ReleaseLabel TEXT(100) NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Stores each support file's bytes keyed by its SupportFiles ID, separate from the
        /// metadata that GetSupportFiles reads.
        /// </summary>
        private void CreateTable_SupportFileData()
        {
            _sqlCmd.CommandText = $"CREATE TABLE SupportFileData (" +
                $"SupportFileID INTEGER PRIMARY KEY, " +
                $"Data BLOB NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Created under the name DMPOperatingSystems, which is the name AddRow_DMPOperatingSystem
        /// and GetSupportFiles use; SQLite does not enforce the TEXT(50) lengths.
        /// </summary>
        private void CreateTable_OperatingSystems()
        {
            _sqlCmd.CommandText = $"CREATE TABLE DMPOperatingSystems (" +
                $"ID INTEGER PRIMARY KEY, " +
                $"Major INTEGER NOT NULL, " +
                $"Minor INTEGER NOT NULL, " +
                $"Build INTEGER NOT NULL, " +
                $"ServicePack INTEGER NOT NULL, " +
                $"Name TEXT(50) NOT NULL, " +
                $"CreateDate TEXT(50) NOT NULL, " +
                $"IsSupported INTEGER NOT NULL, " +
                $"Platform TEXT(50) NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// In SQLite, ID INTEGER PRIMARY KEY makes ID the rowid, so lookups by ID go straight to
        /// the row and duplicate IDs are rejected.
        /// </summary>
        private void CreateTable_Drivers()
        {
            _sqlCmd.CommandText = $"CREATE TABLE Drivers (" +
                $"ID INTEGER PRIMARY KEY, " +
                $"InfVersion TEXT(20), " +
                $"InfDate TEXT(20), " +
                $"InfProvider TEXT(50), " +
                $"InfDeviceClass TEXT(50), " +
                $"LastModifiedDate TEXT(50) NOT NULL, " +
                $"NeedsPCIIDE INTEGER NOT NULL, " +
                $"IsCyviNoSignedDriver INTEGER NOT NULL, " +
                $"LinkedDriverID INTEGER NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// CompressedCRC and CompressedFileLength are the only nullable numeric columns here,
        /// although AddRow_SupportFile always supplies values for them.
        /// </summary>
        private void CreateTable_SupportFiles()
        {
            _sqlCmd.CommandText = $"CREATE TABLE SupportFiles (" +
                $"ID INTEGER PRIMARY KEY, " +
                $"FileName TEXT(75) NOT NULL, " +
                $"DigitalSignatureStatus INTEGER NOT NULL, " +
                $"CRC INTEGER NOT NULL, " +
                $"CompressedCRC INTEGER, " +
                $"FileLength INTEGER NOT NULL, " +
                $"CompressedFileLength INTEGER, " +
                $"RelativeFilePath TEXT(200) NOT NULL, " +
                $"CreateDate TEXT(50) NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The NOCASE collation on HWID carries over to IndexHardware, so case-insensitive HWID
        /// lookups can use that index.
        /// </summary>
        private void CreateTable_Hardware()
        {
            _sqlCmd.CommandText = $"CREATE TABLE Hardware (" +
                $"ID INTEGER PRIMARY KEY, " +
                $"HWID TEXT(200) NOT NULL COLLATE NOCASE, " +
                $"CreateDate TEXT(50) NOT NULL, " +
                $"Description TEXT(200)" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// IndexDatabase later builds IndexVDOS over this table's OperatingSystemID and then
        /// DriverID.
        /// </summary>
        private void CreateTable_VersionDriverOperatingSystems()
        {
            _sqlCmd.CommandText = $"CREATE TABLE VersionDriverOperatingSystems (" +
                $"ID INTEGER PRIMARY KEY, " +
                $"VersionID INTEGER NOT NULL, " +
                $"DriverID INTEGER NOT NULL, " +
                $"OperatingSystemID INTEGER NOT NULL, " +
                $"CreateDate TEXT(50) NOT NULL, " +
                $"IsSigned INTEGER NOT NULL, " +
                $"SataPreinstallActive INTEGER NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// TriggerPattern uses NOCASE collation, so comparisons against stored patterns ignore
        /// ASCII letter case.
        /// </summary>
        private void CreateTable_VersionDriverOperatingSystemTriggers()
        {
            _sqlCmd.CommandText = $"CREATE TABLE VersionDriverOperatingSystemTriggers (" +
                $"ID INTEGER PRIMARY KEY, " +
                $"VersionID INTEGER NOT NULL, " +
                $"DriverID INTEGER NOT NULL, " +
                $"OperatingSystemID INTEGER NOT NULL, " +
                $"TriggerPattern TEXT(100) NOT NULL COLLATE NOCASE, " +
                $"CreateDate TEXT(50) NOT NULL, " +
                $"IsActive INTEGER NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Same shape as VersionDriverOperatingSystems, with a VirtualHwID column in place of the
        /// signing flags.
        /// </summary>
        private void CreateTable_VersionDriverOperatingSystemVirtualHardware()
        {
            _sqlCmd.CommandText = $"CREATE TABLE VersionDriverOperatingSystemVirtualHardware (" +
                $"ID INTEGER PRIMARY KEY, " +
                $"VersionID INTEGER NOT NULL, " +
                $"DriverID INTEGER NOT NULL, " +
                $"OperatingSystemID INTEGER NOT NULL, " +
                $"VirtualHwID INTEGER NOT NULL, " +
                $"CreateDate TEXT(50) NOT NULL, " +
                $"IsActive INTEGER NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// FilePath is the only nullable column; AddRow_VersionDriverSupportFile writes an empty
        /// string for a null path.
        /// </summary>
        private void CreateTable_VersionDriverSupportFiles()
        {
            _sqlCmd.CommandText = $"CREATE TABLE VersionDriverSupportFiles (" +
                $"ID INTEGER PRIMARY KEY, " +
                $"VersionID INTEGER NOT NULL, " +
                $"DriverID INTEGER NOT NULL, " +
                $"SupportFileID INTEGER NOT NULL, " +
                $"FilePath TEXT(255), " +
                $"SupportFileType INTEGER NOT NULL, " +
                $"SupportFileAttributes INTEGER NOT NULL, " +
                $"CreateDate TEXT(50) NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Unlike most tables, ID here is only NOT NULL rather than a primary key, so duplicate IDs
        /// are accepted.
        /// </summary>
        private void CreateTable_DriverHardware()
        {
            _sqlCmd.CommandText = $"CREATE TABLE DriverHardware (" +
                $"ID INTEGER NOT NULL, " +
                $"DriverID INTEGER NOT NULL, " +
                $"HardwareID INTEGER NOT NULL, " +
                $"CreateDate TEXT(50) NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// ID is NOT NULL but not a primary key, so repeated IDs are stored without error.
        /// </summary>
        private void CreateTable_PreinstallDrivers()
        {
            _sqlCmd.CommandText = $"CREATE TABLE PreinstallDrivers (" +
                $"ID INTEGER NOT NULL, " +
                $"VersionID INTEGER NOT NULL, " +
                $"DriverID INTEGER NOT NULL, " +
                $"HardwareID INTEGER NOT NULL, " +
                $"OperatingSystemID INTEGER NOT NULL, " +
                $"PreInstallType INTEGER NOT NULL, " +
                $"CreateDate TEXT(50) NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// ID carries no primary key here either, and every column is NOT NULL.
        /// </summary>
        private void CreateTable_PreinstallSystemDrivers()
        {
            _sqlCmd.CommandText = $"CREATE TABLE PreinstallSystemDrivers (" +
                $"ID INTEGER NOT NULL, " +
                $"VersionID INTEGER NOT NULL, " +
                $"OperatingSystemID INTEGER NOT NULL, " +
                $"HWID TEXT(200) NOT NULL, " +
                $"DeviceClass TEXT(50) NOT NULL, " +
                $"Provider TEXT(50) NOT NULL, " +
                $"Description TEXT(200) NOT NULL, " +
                $"SystemInf TEXT(100) NOT NULL, " +
                $"PreInstallType INTEGER NOT NULL, " +
                $"CreateDate TEXT(50) NOT NULL" +
                $")";

            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates the indexes used by the driver, hardware and support file lookups.
        /// </summary>
        public void IndexDatabase()
        {
            // CREATE INDEX is used without IF NOT EXISTS, so running IndexDatabase a second time
            // on the same file throws at this first statement.
            _sqlCmd.CommandText = $"CREATE INDEX IndexDH ON DriverHardware (HardwareID)";
            _sqlCmd.ExecuteNonQuery();

            _sqlCmd.CommandText = $"CREATE INDEX IndexHardware ON Hardware (HWID)";
            _sqlCmd.ExecuteNonQuery();

            // With this column order the index serves lookups by OperatingSystemID alone, as well
            // as by OperatingSystemID together with DriverID.
            _sqlCmd.CommandText = $"CREATE INDEX IndexVDOS ON VersionDriverOperatingSystems (OperatingSystemID, DriverID)";
            _sqlCmd.ExecuteNonQuery();

            _sqlCmd.CommandText = $"CREATE INDEX IndexVDSF ON VersionDriverSupportFiles (DriverID, SupportFileID)";
            _sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// One result row of GetSupportFiles: the support file's ID, its compressed length and its
        /// path relative to the folder that AddSupportFileDataFromPath reads from.
        /// </summary>
        public struct SupportFileInfo
        {
            public decimal id;
            public int compressedFileLength;
            public string relativeFilePath;
        }

        /// <summary>
        /// Returns each support file reachable from a driver that has an entry for a supported
        /// operating system; files linked only to unsupported systems are left out.
        /// </summary>
        public List<SupportFileInfo> GetSupportFiles()
        {
            ReportProgress(0, 0, true, "Querying Support Files...");

            var list = new List<SupportFileInfo>();

            // DISTINCT collapses the duplicates the joins produce: support file 7, used by driver
            // 3 that is listed for two supported systems, yields two joined rows but only one
            // result.
            _sqlCmd.CommandText =
                         "SELECT DISTINCT "
                            + "SupportFiles.ID, "
                            + "SupportFiles.CompressedFileLength, "
                            + "SupportFiles.RelativeFilePath "
                        + "FROM SupportFiles "
                        + "INNER JOIN VersionDriverSupportFiles "
                            + "ON VersionDriverSupportFiles.SupportFileID = SupportFiles.ID "
                        + "INNER JOIN VersionDriverOperatingSystems "
                            + "ON VersionDriverOperatingSystems.DriverID = VersionDriverSupportFiles.DriverID "
                        + "INNER JOIN DMPOperatingSystems "
                            + "ON DMPOperatingSystems.ID = VersionDriverOperatingSystems.OperatingSystemID "
                        + "WHERE DMPOperatingSystems.IsSupported = 1";

            using (var reader = _sqlCmd.ExecuteReader())
            {
                // When nothing matches, the method returns an empty list, never null.
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        list.Add(new SupportFileInfo
                        {
                            id = reader.GetDecimal(0),
                            compressedFileLength = reader.GetInt32(1),
                            relativeFilePath = reader.GetString(2)
                        });
                    }
                }
                reader.Close();
            }

            // An empty message with indeterminate off tells listeners that the query step is over.
            ReportProgress(0, 0, false, string.Empty);
            return list;
        }

        /// <summary>
        /// Requires an open connection and no open transaction, since the method issues BEGIN
        /// itself. The return value is true whenever the method returns; a read or insert failure
        /// surfaces as an exception instead.
        /// </summary>
        public bool AddSupportFileDataFromPath(string path)
        {
            ReportProgress(0, 0, true, "Adding Support File Data from: " + path);
            var result = true;
            // The query runs to completion and its reader is closed before the transaction starts,
            // so the inserts below have the shared command to themselves.
            var supportFiles = GetSupportFiles();
            int c = 0;
            int count = supportFiles.Count();
            // Applies faster, less durable writes before the bulk insert; the settings stay on the
            // connection afterwards.
            PragmaMemoryMode();
            BeginTransaction();
            foreach (var item in supportFiles)
            {
                // Reads the whole file into memory before inserting it, so peak memory use tracks
                // the largest single file.
                var data = System.IO.File.ReadAllBytes(Path.Combine(path, item.relativeFilePath));
                AddRow_SupportFileData(item.id, ref data);
                // The pre-increment makes the first report 1 of count and the last count of count,
                // so three files report 1/3, 2/3 and 3/3.
                ReportProgress(++c, count, false, "Adding Support File Data...");
            }
            // All the inserted rows become visible together at this commit.
            CommitTransaction();

            return result;
        }

        /// <summary>
        /// Invokes subscribers synchronously on the calling thread and does nothing when there are
        /// none. Most callers here pass 0, 0, true to begin an indeterminate step and 0, 0, false
        /// to end it.
        /// </summary>
        public void ReportProgress(long currentStep, long totalSteps, bool indeterminate, string message)
        {
            ProgressChanged?.Invoke(currentStep, totalSteps, indeterminate, message);
        }

    }
}
