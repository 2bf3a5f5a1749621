// STAND-IN: a small replacement for SQL Server Compact 4.0 (System.Data.SqlServerCe), which no
// package registry serves. It holds only the members CyviNo.Dat.DriverUdb and SqlCeUdb call, and
// keeps each database as an SQLite file through Mono.Data.Sqlite (Mono's own binding over the
// system's libsqlite3), so it loads under Mono on x86 and Arm.
//
// Where it differs from SQL Server Compact:
// - the file is an SQLite database, not an .sdf; the connection's Password is ignored (no
//   encryption), and files that SQL Server Compact wrote cannot be opened;
// - SQL runs as SQLite's dialect; values come back as the column's declared type (INT as Int32,
//   BIGINT as Int64, BIT as Boolean, NVARCHAR as String); an integer with no declared type
//   (COUNT and other expressions) or declared INTEGER (SQLite's auto-numbered key, standing for
//   an int IDENTITY column) comes back as Int32 when it fits, as SQL Server Compact's int does;
// - TableDirect reads the whole table with SELECT *; an updatable result set reads every row of
//   its query first and deletes the current row by its table's rowid (single-table queries only);
// - errors are SqlCeException with SQLite's error code as NativeError.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public int NativeError { get; }

        public SqlCeException(string message, int nativeError, Exception inner) : base(message, inner)
        {
            NativeError = nativeError;
        }

        internal static SqlCeException From(SqliteException ex)
        {
            return new SqlCeException(ex.Message, (int)ex.ErrorCode, ex);
        }
    }

    public enum ResultSetOptions
    {
        None = 0,
        Updatable = 2,
        Scrollable = 4,
        Sensitive = 8,
        Insensitive = 16
    }

    public sealed class SqlCeConnection : IDisposable
    {
        private readonly SqliteConnection connection;

        public string DataSource { get; }

        /// <summary>
        /// Takes "Data Source=path" and ignores the other keys (Password among them).
        /// </summary>
        public SqlCeConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            DataSource = builder.ContainsKey("Data Source") ? (string)builder["Data Source"] : string.Empty;
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DataSource }.ConnectionString);
        }

        internal SqliteConnection Inner => connection;

        public ConnectionState State => connection.State;

        public void Open()
        {
            // SQLite would create a missing file; SQL Server Compact refuses to open it.
            if (!File.Exists(DataSource))
                throw new SqlCeException($"The database file cannot be found. Check the path to the database. [ Data Source = {DataSource} ]", 25046, null);
            try { connection.Open(); }
            catch (SqliteException ex) { throw SqlCeException.From(ex); }
        }

        public void Close() => connection.Close();

        public SqlCeCommand CreateCommand() => new SqlCeCommand(this);

        public void Dispose() => connection.Dispose();
    }

    public sealed class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, SqlDbType dbType) : this(parameterName, dbType, 0) { }

        public SqlCeParameter(string parameterName, SqlDbType dbType, int size)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
            Size = size;
        }

        public string ParameterName { get; set; }
        public SqlDbType SqlDbType { get; set; }
        public int Size { get; set; }
        public bool IsNullable { get; set; }
        public object Value { get; set; }
    }

    public sealed class SqlCeParameterCollection
    {
        private readonly List<SqlCeParameter> parameters = new List<SqlCeParameter>();

        public SqlCeParameter Add(SqlCeParameter value)
        {
            parameters.Add(value);
            return value;
        }

        public SqlCeParameter this[string parameterName]
        {
            get
            {
                return parameters.Find(p => p.ParameterName == parameterName)
                    ?? throw new IndexOutOfRangeException($"A parameter named '{parameterName}' is not in this collection.");
            }
        }

        internal IEnumerable<SqlCeParameter> Items => parameters;
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqlCeConnection connection;

        internal SqlCeCommand(SqlCeConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        /// <summary>SQLite prepares each statement when it runs; nothing to do here.</summary>
        public void Prepare() { }

        private SqliteCommand Build()
        {
            var command = connection.Inner.CreateCommand();
            command.CommandText = CommandType == CommandType.TableDirect ? $"SELECT * FROM [{CommandText}]" : CommandText;
            foreach (var parameter in Parameters.Items)
                command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value));
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (var command = Build())
            {
                try { return command.ExecuteNonQuery(); }
                catch (SqliteException ex) { throw SqlCeException.From(ex); }
            }
        }

        public object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
                return reader.Read() ? reader[0] : null;
        }

        public SqlCeDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        public SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            var command = Build();
            try { return new SqlCeDataReader(command.ExecuteReader(), command, behavior.HasFlag(CommandBehavior.CloseConnection) ? connection : null); }
            catch (SqliteException ex) { command.Dispose(); throw SqlCeException.From(ex); }
        }

        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            var match = Regex.Match(CommandText, @"\bFROM\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);
            if (CommandType != CommandType.Text || !match.Success)
                throw new SqlCeException("This replacement supports result sets over single-table SELECT statements only.", 0, null);
            var rows = new List<object[]>();
            string select = Regex.Replace(CommandText, @"^\s*SELECT\s+", "SELECT rowid, ", RegexOptions.IgnoreCase);
            var rowCommand = new SqlCeCommand(connection) { CommandText = select };
            using (var reader = rowCommand.ExecuteReader())
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = reader[i];
                    rows.Add(row);
                }
            return new SqlCeResultSet(connection, match.Groups[1].Value, rows);
        }

        public void Dispose() { }
    }

    public class SqlCeDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;
        private readonly SqliteCommand command;
        private readonly SqlCeConnection closeWith;

        internal SqlCeDataReader(SqliteDataReader reader, SqliteCommand command, SqlCeConnection closeWith)
        {
            this.reader = reader;
            this.command = command;
            this.closeWith = closeWith;
        }

        public int FieldCount => reader.FieldCount;

        public bool Read()
        {
            try { return reader.Read(); }
            catch (SqliteException ex) { throw SqlCeException.From(ex); }
        }

        public object this[int ordinal]
        {
            get
            {
                object value = reader.GetValue(ordinal);
                if (value is long l && l >= int.MinValue && l <= int.MaxValue && IsInt32Column(reader.GetDataTypeName(ordinal)))
                    return (int)l;
                return value;
            }
        }

        private static bool IsInt32Column(string declaredType)
        {
            return string.IsNullOrEmpty(declaredType) || declaredType.Equals("INTEGER", StringComparison.OrdinalIgnoreCase);
        }

        public object this[string name] => this[reader.GetOrdinal(name)];

        public int GetInt32(int ordinal) => Convert.ToInt32(this[ordinal]);
        public long GetInt64(int ordinal) => Convert.ToInt64(this[ordinal]);
        public string GetString(int ordinal) => (string)this[ordinal];

        public void Close()
        {
            if (reader.IsClosed) return;
            reader.Close();
            command.Dispose();
            closeWith?.Close();
        }

        public void Dispose() => Close();
    }

    /// <summary>
    /// The rows of a query, read in full; Delete removes the current row from its table. Column 0
    /// of each stored row is the rowid, so the caller's ordinals are shifted by one.
    /// </summary>
    public class SqlCeResultSet : IDisposable
    {
        private readonly SqlCeConnection connection;
        private readonly string table;
        private readonly List<object[]> rows;
        private int current = -1;

        internal SqlCeResultSet(SqlCeConnection connection, string table, List<object[]> rows)
        {
            this.connection = connection;
            this.table = table;
            this.rows = rows;
        }

        public bool Read() => ++current < rows.Count;

        public int GetInt32(int ordinal) => Convert.ToInt32(rows[current][ordinal + 1]);
        public string GetString(int ordinal) => (string)rows[current][ordinal + 1];

        public void Delete()
        {
            var delete = new SqlCeCommand(connection) { CommandText = $"DELETE FROM [{table}] WHERE rowid = @rowid" };
            delete.Parameters.Add(new SqlCeParameter("@rowid", SqlDbType.BigInt) { Value = rows[current][0] });
            delete.ExecuteNonQuery();
        }

        public void Close() { }

        public void Dispose() { }
    }
}
