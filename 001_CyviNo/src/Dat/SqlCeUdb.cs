using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

namespace CyviNo.Dat
{
	/// <summary>
	/// Reports a merge's progress in whole percent, with an optional message.
	/// </summary>
	public delegate void SqlCeUdbProgressDelegate(int percent, string message);

	/// <summary>
	/// CLASS: SqlCeUdb.  A UDB (database) kept in one SQL CE file. Its name/value properties live in
	/// the Properties table (Name, Value).
	/// </summary>
	public abstract class SqlCeUdb : IDisposable
	{
		/// <summary>Details of the last failed operation, set by the derived UDBs.</summary>
		protected string _lastErrorMsg;

		public string Filepath { get; private set; }
		public bool IsTrial { get; private set; }
		protected SqlCeConnection DbConnection { get; private set; }

		protected SqlCeUdb(string filepath, string password, bool isTrial, string udbType)
		{
			Filepath = filepath;
			IsTrial = isTrial;
			DbConnection = new SqlCeConnection(string.Format("Data Source={0};Password={1}", filepath, password));
		}

		/// <summary>
		/// Opens the connection when it is closed or broken.
		/// </summary>
		protected void CheckConnection()
		{
			if (DbConnection.State == ConnectionState.Open)
				return;
			if (DbConnection.State == ConnectionState.Broken)
				DbConnection.Close();
			DbConnection.Open();
		}

		/// <summary>
		/// The value of a UDB property, or null when the property is absent.
		/// </summary>
		protected string GetUdbProperty(string name)
		{
			CheckConnection();
			using (SqlCeCommand cmd = DbConnection.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = "SELECT Value FROM Properties WHERE Name = @name";
				cmd.Parameters.Add(new SqlCeParameter("@name", SqlDbType.NVarChar, 100) { Value = name });
				object value = cmd.ExecuteScalar();
				return (value == null || value is DBNull) ? null : value.ToString();
			}
		}

		/// <summary>
		/// The files that make up this UDB's payloads.
		/// </summary>
		public abstract ICollection<UdbRow> GetFileRows();

		public void Close()
		{
			DbConnection.Close();
		}

		public void Dispose()
		{
			DbConnection.Dispose();
		}
	}
}
