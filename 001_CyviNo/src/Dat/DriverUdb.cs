/*
 * Wraps a SQL Server Compact driver database. At construction it reads the version and the
 * download base from the properties table. It then lists the support files and operating systems
 * that drivers actually use, finds drivers by device class, and can drop unused operating systems
 * or merge another UDB of the same version into this one. Lookups build SQL text with quoted
 * values passed through EscapeSqlLiteral, while merges stream each source table with TableDirect
 * readers into prepared, parameterized INSERTs. Merge copies parent tables before link tables,
 * because the Add helpers used for triggers and preinstalls refuse rows whose driver or OS is
 * missing. Failures surface as a DatResultCode with text left in the shared _lastErrorMsg, as a
 * null result or as a DatException, depending on the method.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Collections.Generic;

namespace CyviNo.Dat
{
	/// <summary>
	/// CLASS: DriverUdb.  Derives SqlCeUdb and implements UDB for drivers (U4 Style).
	/// </summary>
	public class DriverUdb : SqlCeUdb
	{
		#region C O N S T A N T S

		/// <summary>
		/// Order in which GetAnyOsVersionIdentifier tries OS-specific prefixes. The first prefix
		/// whose "&lt;prefix&gt;_DbVersionId" property exists supplies the version, so earlier
		/// entries win when several are present.
		/// </summary>
		private static readonly string[] osVersionPrefixes = { _propXPx86, _propVistax86, _prop7x86, _prop7x64, _prop8x86, _prop8x64 };
		/// <summary>
		/// Row names in the UDB properties table read through GetUdbProperty. The version names are
		/// also combined with an OS prefix and an underscore, e.g. "Win7x64_DbVersionMajor".
		/// </summary>
		private const string _cPropVersionMajor = "DbVersionMajor";
		private const string _cPropVersionMinor = "DbVersionMinor";
		private const string _cPropVersionId = "DbVersionId";
		private const string _cPropVersionReleaseLabel = "DbVersionReleaseLabel";
		private const string _cPropFeatureLevel = "DbFeatureLevel";
		/// <summary>
		/// Property holding the prefix that GetAllFileRows puts in front of every
		/// PathFromRepositoryRoot. When it is missing or empty, the constructor falls back to
		/// _cDefaultDownloadUrlBase.
		/// </summary>
		private const string _cPropBaseDownloadPath = "BaseDownloadPath";
		/// <summary>
		/// OS prefixes listed in osVersionPrefixes; with the underscore separator they form
		/// property names such as "WinXPx86_DbVersionId".
		/// </summary>
		private const string _propXPx86 = "WinXPx86";
		private const string _propVistax86 = "WinVistax86";
		private const string _prop7x86 = "Win7x86";
		private const string _prop7x64 = "Win7x64";
		private const string _prop8x86 = "Win8x86";
		private const string _prop8x64 = "Win8x64";
		/// <summary>
		/// Fallback download base. It already ends with '/', so the constructor's slash check
		/// leaves it unchanged.
		/// </summary>
		private const string _cDefaultDownloadUrlBase = "Data/CALVENIX4/driverfiles/";
		#endregion


		#region F I E L D S

		/// <summary>
		/// Set once in the constructor and always ending with '/', so joining it with a
		/// repository-relative path needs no separator check.
		/// </summary>
		private string _downloadUrlBase;
		/// <summary>
		/// Converted from _vz in the constructor. Merge compares it to decide whether two UDBs can
		/// be merged.
		/// </summary>
		private Version _version;
		/// <summary>
		/// Full version record, including ID and release label, from which _version is converted.
		/// </summary>
		private VersionIdentifierZ _vz;
		#endregion

		#region P R O P E R T I E S

		public Version Version { get { return _version; } }
		/// <summary>
		/// The generic version path sets the label to at least an empty string. The OS-specific
		/// path assigns it only when the matching label property exists.
		/// </summary>
		public string ReleaseName { get { return _vz.ReleaseLabel; } }

		#endregion

		#region C O N S T R U C T O R S

		/// <summary>
		/// Resolves the download base and version once. Both stay fixed for the life of the object,
		/// so property rows changed in the database later are not reflected here.
		/// </summary>
		public DriverUdb(string filepath, string password, bool isTrial) : 
			base(filepath, password, isTrial, "driver")
		{
			// Called before the property reads below so they run against a checked connection.
			CheckConnection();

			// Retrieve BASE download URL from the UDB properties
			string pathBase = GetUdbProperty(_cPropBaseDownloadPath);
			// Null and empty both fall back to the default. A stored value such as "files/v2"
			// becomes "files/v2/" after the slash check below.
			if (string.IsNullOrEmpty(pathBase))
				_downloadUrlBase = _cDefaultDownloadUrlBase;
			else
				_downloadUrlBase = pathBase;

			// Always ensure url ends with a '/'
			if (!_downloadUrlBase.EndsWith("/"))
				_downloadUrlBase += "/";

			// The version may come from OS-specific properties when the generic ones give 0.0; see
			// GetVersionIdentifier.
			_vz = GetVersionIdentifier();
			_version = (Version)_vz;
		}

		#endregion

		#region M E T H O D S

		#region protected / private methods

		/// <summary>
		/// Reads the generic DbVersion* properties into a new record. A missing property leaves
		/// that field at its default, and an unparsable one yields 0 because TryParse sets its out
		/// value to zero on failure. Example: DbVersionMajor "3" with DbVersionMinor missing gives
		/// 3.0 and is kept. If both are missing but Win7x86_DbVersionId exists, the Win7x86 values
		/// are used instead.
		/// </summary>
		VersionIdentifierZ GetVersionIdentifier()
		{
			VersionIdentifierZ vid = new VersionIdentifierZ();

			// Retrieve ID
			string verId = GetUdbProperty(_cPropVersionId);
			if (verId != null)
			{
				decimal d;
				decimal.TryParse(verId, out d);
				vid.ID = d;
			}

			// Retrieve Major
			verId = GetUdbProperty(_cPropVersionMajor);
			if (verId != null)
			{
				int i;
				int.TryParse(verId, out i);
				vid.Major = i;
			}

			// Retrieve Minor
			verId = GetUdbProperty(_cPropVersionMinor);
			if (verId != null)
			{
				int i;
				int.TryParse(verId, out i);
				vid.Minor = i;
			}

			// Initialize the Release Label to an empty string
			vid.ReleaseLabel = string.Empty;

			// The label is preset to empty, so this generic path never yields a null label even
			// when the property is missing.
			verId = GetUdbProperty(_cPropVersionReleaseLabel);
			if (verId != null)
			{
				vid.ReleaseLabel = verId;
			}
			
			// Try OS specific versions if we still don't have a version.
			if (vid.Major == 0 && vid.Minor == 0)
			{
				// Reached when Major and Minor are both 0, whether missing, unparsable or stored
				// as "0". The whole record is replaced, so any generic ID or label read above is
				// discarded.
				vid = GetAnyOsVersionIdentifier();
			}

			return vid;
		}

		/// <summary>
		/// Returns the first OS-specific record in osVersionPrefixes order. When no prefix has an
		/// ID property it returns an empty default record, so callers never receive null.
		/// </summary>
		VersionIdentifierZ GetAnyOsVersionIdentifier()
		{
			foreach (string prefix in osVersionPrefixes)
			{
				VersionIdentifierZ vid = GetVersionIdentifierByOS(prefix);
				// Null means this prefix has no ID property; the loop moves on to the next prefix.
				if (vid != null)
					return vid;
			}
			return new VersionIdentifierZ();
		}

		/// <summary>
		/// Builds a record from "&lt;osPrefix&gt;_&lt;name&gt;" properties. The ID property decides
		/// whether the prefix counts at all; without it null is returned. Major, Minor and the
		/// label are optional and stay at their defaults when missing, and unparsable numbers
		/// become 0.
		/// </summary>
		VersionIdentifierZ GetVersionIdentifierByOS(string osPrefix)
		{
			VersionIdentifierZ vid = new VersionIdentifierZ();

			// Attempt to load values from the UDB properties table.
			#region Load D B V E R S I O N V A L U E S

			// Retrieve ID
			string verId = GetUdbProperty(string.Format("{0}_{1}", osPrefix, _cPropVersionId));
			if (verId != null)
			{
				decimal d;
				decimal.TryParse(verId, out d);
				vid.ID = d;
			}
			else // If we've not got a value, abort trying.
				return null;

			// Retrieve Major
			verId = GetUdbProperty(string.Format("{0}_{1}", osPrefix, _cPropVersionMajor));
			if (verId != null)
			{
				int i;
				int.TryParse(verId, out i);
				vid.Major = i;
			}

			// Retrieve Minor
			verId = GetUdbProperty(string.Format("{0}_{1}", osPrefix, _cPropVersionMinor));
			if (verId != null)
			{
				int i;
				int.TryParse(verId, out i);
				vid.Minor = i;
			}

			// Retrieve optional Release Label
			verId = GetUdbProperty(string.Format("{0}_{1}", osPrefix, _cPropVersionReleaseLabel));
			if (verId != null)
			{
				vid.ReleaseLabel = verId;
			}

			#endregion

			return vid;
		}

		/// <summary>
		/// Gets a value indicating feature level of this UDB.  The UDB Feature Level indicates 
		/// what functionality is allowed with this kind of database.  For instance, this determines 
		/// if the this UDB (database) can, if the designated operation is supported, use 
		/// columns/tables/etc that may NOT be in all UDB versions, but are in this UDB features set.
		/// </summary>
		/// <value>The 'Current' feature level of this UDB.  If the feature level is not in the UDB, this value is always 0.</value>
		/// <remarks>
		/// Feature                    Feature Level
		/// ====================       ===============
		/// RemoveUnusedOperatingSystem[s]        2
		/// 
		/// </remarks>
		int FeatureLevel
		{
			// Read fresh from the properties table on every access, so
			// RemoveUnusedOperatingSystems re-reads it each time it considers a deletion. A
			// missing or unparsable value gives 0.
			get
			{
				int i = 0;
				string value = GetUdbProperty(_cPropFeatureLevel);
				if (value != null)
				{
					int.TryParse(value, out i);
				}
				return i;
			}
		}

		/// <summary>
		/// Doubles single quotes so the value can be placed inside a quoted SQL string literal.
		/// </summary>
		static string EscapeSqlLiteral(string value)
		{
			// Example: it's becomes it''s. A null input stays null, and string.Format renders a
			// null argument as an empty string, so a null value ends up as '' in the built SQL.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Reads every SupportFiles row, in ascending ID order, into UdbRow objects. It also fills
		/// RelativeDownloadUrl as _downloadUrlBase plus PathFromRepositoryRoot. Database errors are
		/// not caught here; GetFileRows catches SqlCeException around its call.
		/// </summary>
		List<UdbRow> GetAllFileRows()
		{
			List<UdbRow> rows = null;
			SqlCeCommand cmd = null;
			SqlCeDataReader dr = null;

			try
			{
				CheckConnection();
				cmd = DbConnection.CreateCommand();
				cmd.CommandType = CommandType.Text;
				// The row count only sizes the list up front. TrimExcess later releases unused
				// capacity if fewer rows are read.
				string cmdStr = "SELECT COUNT(ID) FROM SupportFiles";
				cmd.CommandText = cmdStr;

				object rowCountObj = cmd.ExecuteScalar();
				// A null scalar makes the method return null without running the main query.
				if (rowCountObj == null)
					return null;

				// COUNT is unboxed as int. With an empty table the list starts at capacity 0 and
				// an empty list is returned.
				rows = new List<UdbRow>((int)rowCountObj);
				// The column order here fixes the ordinal indexes used by the typed getters below,
				// so the two must change together.
				string queryTemplate = "SELECT ID, Filename, Crc, Filelength, CompressedCrc, CompressedFilelength, PathFromRepositoryRoot, DatOffset FROM SupportFiles ORDER BY ID ASC";
				cmd.CommandText = queryTemplate;
				dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					// Example URL: a base of "base/" and a path of "a/b.sys" give "base/a/b.sys".
					// The typed getters expect non-null values of those types in each column.
					UdbRow info = new UdbRow()
					{
						ID = dr.GetInt32(0),
						FileName = dr.GetString(1),
						Crc = dr.GetInt64(2),
						FileLength = dr.GetInt64(3),
						CompressedCrc = dr.GetInt64(4),
						CompressedFileLength = dr.GetInt64(5),
						PathFromRepositoryRoot = dr.GetString(6),
						RelativeDownloadUrl = _downloadUrlBase + dr.GetString(6),
						Offset = dr.GetInt64(7)
					};
					rows.Add(info);
				}
				rows.TrimExcess();
			}
			finally
			{
				// The reader is closed before its command is disposed. This runs on normal return
				// and on exception alike.
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
				}
				if (cmd != null)
					cmd.Dispose();
			}
			return rows;
		}

		#endregion

		#region public / override methods

		/// <summary>
		/// Gets the set of files that make up driver payloads in this UDB, for every operating system
		/// that has drivers in it.
		/// </summary>
		/// <returns></returns>
		/// <remarks>The query conducted for drivers queries the file ID from DriverSupportFiles joined with O.S. from DriverOperatingSystems for all possible values.
		/// This will return all file IDs in all UDB O.S.</remarks>
		public override ICollection<UdbRow> GetFileRows()
		{
			List<UdbRow> rows = null;
			List<int> idList = null;
			SqlCeCommand cmd = null;
			SqlCeDataReader dr = null;

			try
			{
				// Get list of IN USE installer driver files.
				idList = new List<int>(10000);
				CheckConnection();
				cmd = DbConnection.CreateCommand();
				cmd.CommandType = CommandType.Text;
				// DISTINCT returns each support file ID once, even when several drivers share it.
				// The inner join keeps only files of drivers that have at least one
				// DriverOperatingSystems row.
				string cmdStr = "SELECT DISTINCT (d.SupportFileId) FROM DriverSupportFiles AS d INNER JOIN DriverOperatingSystems AS o ON (o.DriverId = d.DriverId)";
				cmd.CommandText = cmdStr;
				dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					idList.Add(dr.GetInt32(0));
				}

				// Get ALL file rows from UDB.
				// Then query against the in-use file list (above).
				var query = from u in GetAllFileRows()
								join s in idList on u.ID equals (decimal)s
								select u;
				// The join keeps file rows whose ID is in idList, in the ascending ID order of
				// GetAllFileRows, since a LINQ join preserves the outer order. Each int ID is cast
				// to decimal to match u.ID. Because idList is distinct, no file row appears twice.
				rows = query.ToList<UdbRow>();
			}
			catch (SqlCeException db)
			{
				// On a SQL CE failure the details go to _lastErrorMsg and null is returned.
				// Callers therefore must tell null (error) apart from an empty collection (no
				// files in use).
				StringBuilder sb = new StringBuilder(500);
				sb.AppendLine("SQL CE Error reading file rows.");
				sb.Append(db.ToString());
				_lastErrorMsg = sb.ToString();
				rows = null;
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
				}
				if (cmd != null)
					cmd.Dispose();
			}
			return rows;
		}

		/// <summary>
		/// Counts DriverOperatingSystems rows linked to an OperatingSystems row with this major,
		/// minor and platform string, and reports whether any exist. The platform string is
		/// compared as stored, after quote escaping. A null scalar and a SQL CE error both return
		/// false, and the error also sets _lastErrorMsg, so false can mean no drivers or a failed
		/// query.
		/// </summary>
		bool OsHasDrivers(int osMajor, int osMinor, string osPlatformStr)
		{
			SqlCeCommand cmd = null;
			object returnedObj = null;

			try
			{
				cmd = DbConnection.CreateCommand();
				StringBuilder query = new StringBuilder(string.Format("SELECT Count(t1.DriverId) FROM DriverOperatingSystems as t1 INNER JOIN OperatingSystems as t2 ON t1.OsId = t2.ID WHERE (t2.Major = {0}) AND (t2.Minor = {1}) AND (t2.PlatformArch = '{2}') ", osMajor, osMinor, EscapeSqlLiteral(osPlatformStr)));
				cmd.CommandText = query.ToString();
				returnedObj = cmd.ExecuteScalar();
				if (returnedObj == null)
					return false;
				return (int)returnedObj > 0;

			}
			catch (SqlCeException sql)
			{
				StringBuilder sb = new StringBuilder(500);
				sb.AppendFormat("UDB O.S. existence query failed (SQL Native Error = {0})", sql.NativeError);
				sb.AppendLine();
				sb.AppendLine(sql.ToString());
				_lastErrorMsg = sb.ToString();
				return false;
			}
			finally
			{
				if (cmd != null)
					cmd.Dispose();
			}
		}

		/// <summary>
		/// Walks each distinct (Major, Minor, PlatformArch) in OperatingSystems and keeps those
		/// that OsHasDrivers accepts. Each kept triple is mapped to its group from
		/// OperatingSystemGroup.GetAllOSGroups; triples with no matching group are dropped
		/// silently. Exceptions are not caught here.
		/// </summary>
		public List<OperatingSystemGroup> GetInUseOperatingSystems()
		{
			List<OperatingSystemGroup> inUseList = new List<OperatingSystemGroup>();
			List<OperatingSystemGroup> allOsList = OperatingSystemGroup.GetAllOSGroups();

			CheckConnection();
			SqlCeCommand cmd = null;
			SqlCeDataReader dr = null;
			try
			{
				cmd = DbConnection.CreateCommand();
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = "SELECT DISTINCT Major, Minor, PlatformArch FROM OperatingSystems";
				dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					int major = (int)dr["Major"];
					int minor = (int)dr["Minor"];
					string pStr = (string)dr["PlatformArch"];
					// Runs a separate count query for each row while this reader is still open.
					if (OsHasDrivers(major, minor, pStr))
					{
						// The stored platform string is converted with OS.PlatformTypeFromString
						// before comparing with the group's Platform. Only the first matching
						// group is added.
						var filter = from o in allOsList
										 where ((o.Major == major) && (o.Minor == minor) &&
														(o.Platform == OS.PlatformTypeFromString(pStr)))
										 select o;
						var osGrp = filter.FirstOrDefault();
						if (osGrp != null)
							inUseList.Add(osGrp);
					}
				}
				return inUseList;
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (cmd != null)
					cmd.Dispose();
			}
		}

		/// <summary>
		/// Removes the operating systems that are not in the given in-use list.
		/// WARNING: Performing this method creates a non-installable UDB.
		/// This UDB can be merged with another as a supplement to provide O.S. set coverage.
		/// NOTE: To use this operation, the UDB must have a Feature Level of 2 or higher,
		/// and it is not allowed on a Trial UDB.
		/// </summary>
		/// <returns></returns>
		public DatResultCode RemoveUnusedOperatingSystems(List<OperatingSystemGroup> inUseOsList)
		{
			if (IsTrial)
			{
				_lastErrorMsg = "The RemoveUnusedOperatingSystems operation is not allowed on a Trial UDB.";
				return DatResultCode.InvalidOperation;
			}
			SqlCeCommand cmd = null;
			SqlCeResultSet rs = null;
			try
			{
				CheckConnection();
				cmd = DbConnection.CreateCommand();
				cmd.CommandText = "SELECT ID, Major, Minor, PlatformArch FROM OperatingSystems";
				// An updatable result set lets rs.Delete remove the current row in place while the
				// loop keeps reading.
				rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
				while (rs.Read())
				{
					int major = rs.GetInt32(1);
					int minor = rs.GetInt32(2);
					OS.PlatformType platType = CyviNo.OS.PlatformTypeFromString(rs.GetString(3));
					// An OS is kept when any entry in inUseOsList has the same major, minor and
					// platform type.
					var query = from o in inUseOsList
									where (o.Major == major) && (o.Minor == minor) && (o.Platform == platType)
									select o;
					OperatingSystemGroup grp = query.FirstOrDefault();
					if (grp == null)
					{
						// The feature level is checked only when a row is about to be deleted. If
						// every OS is in the list, NoError is returned at any level. With an
						// unchanged level below 2, the first unlisted OS ends the method before
						// any row is deleted.
						if (FeatureLevel < 2)
						{
							_lastErrorMsg = string.Format("This UDB cannot support the RemoveUnusedOperatingSystems operation. Contact CALVENIX Support. Feature Level = {0}", FeatureLevel);
							return DatResultCode.InvalidOperation;
						}
						// This O.S. is not in the in-use list.  Delete it.
						rs.Delete();
					}
				}
				// Only OperatingSystems rows are deleted here; link tables such as
				// DriverOperatingSystems are not touched by this method.
				return DatResultCode.NoError;
			}
			finally
			{
				if (rs != null)
					rs.Close();
				if (cmd != null)
					cmd.Dispose();
			}
		}

		/// <summary>
		/// Converts an OS.PlatformType value into a database string that will match what the UDB data was created with.
		/// </summary>
		/// <param name="pt">Value to convert to string</param>
		/// <returns>Database string representing the platform type</returns>
		static string PlatformTypeToDbString(OS.PlatformType pt)
		{
			// These strings must equal the PlatformArch values stored in OperatingSystems, because
			// GetDriversByClass compares them literally. Any other platform yields "unknown",
			// which matches only rows stored with that text.
			switch (pt)
			{
				case OS.PlatformType.IA64:
					return "ia64";
				case OS.PlatformType.X64:
					return "x64";
				case OS.PlatformType.X86:
					return "x86";
				default:
					return "unknown";
			}
		}

		/// <summary>
		/// Unions single-class results into a HashSet, so each distinct (Id, StringInfo) appears
		/// once. A null class list returns an empty set, and a null or empty OS list queries each
		/// class with no OS filter. Example: class "Net" queried for OS A and OS B, both returning
		/// driver 7 with "x.inf", gives one result.
		/// </summary>
		public ICollection<QueryResult> GetDriversByClass(IEnumerable<string> deviceClasses, ICollection<OperatingSystemGroup> osList)
		{
			HashSet<QueryResult> qrSet = new HashSet<DriverUdb.QueryResult>();
			if (deviceClasses == null)
				return qrSet;
			if ((osList == null) || (osList.Count < 1))
			{
				foreach (string devClass in deviceClasses)
				{
					qrSet.UnionWith(GetDriversByClass(devClass, null));
				}
			}
			else
			{
				foreach (string devClass in deviceClasses)
				{
					foreach (OperatingSystemGroup os in osList)
					{
						qrSet.UnionWith(GetDriversByClass(devClass, os));
					}
				}
			}
			return qrSet;
		}
		/// <summary>
		/// Returns distinct IDs of drivers with this DeviceClass that have at least one
		/// DriverOperatingSystems row, optionally limited to one OS by major, minor and platform. A
		/// null or empty class returns an empty list. With an OS the text ends like "WHERE (o.Major
		/// = 6) AND (o.Minor = 1) AND (o.PlatformArch = 'x64') AND  (d.DeviceClass = 'Net')".
		/// </summary>
		public ICollection<QueryResult> GetDriversByClass(string deviceClass, OperatingSystemGroup os)
		{
			SqlCeCommand cmd = null;
			SqlCeDataReader dr = null;
			List<QueryResult> qResults = new List<QueryResult>();
			if (string.IsNullOrEmpty(deviceClass))
				return qResults;
			StringBuilder query = new StringBuilder(500);
			query.Append("SELECT DISTINCT d.ID From Drivers AS d ");
			query.Append("INNER JOIN DriverOperatingSystems AS dos ON dos.DriverId = d.ID ");
			if (os != null)
			{
				query.Append("INNER JOIN OperatingSystems AS o ON o.ID = dos.OsId ");
				query.AppendFormat("WHERE (o.Major = {0}) AND (o.Minor = {1}) AND (o.PlatformArch = '{2}') ", os.Major, os.Minor, PlatformTypeToDbString(os.Platform));
				query.Append("AND ");
			}
			else
			{
				query.Append("WHERE ");
			}
			query.AppendFormat(" (d.DeviceClass = '{0}')", EscapeSqlLiteral(deviceClass));
			try
			{
				CheckConnection();
				cmd = DbConnection.CreateCommand();
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = query.ToString();
				dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					// StringInfo starts empty, so drivers without an INF still compare equal
					// across calls in the HashSet union.
					qResults.Add(new QueryResult() { Id = dr.GetInt32(0), StringInfo = string.Empty });
				}
				// StringInfo is set to the first support file of the driver whose name ends in
				// ".inf". It stays empty when the driver has no such file. The same command object
				// is reused for each lookup, after the previous reader is closed.
				foreach (QueryResult qr in qResults)
				{
					dr.Close();
					query.Clear();
					query.Append("SELECT s.Filename FROM SupportFiles as s ");
					query.Append("INNER JOIN DriverSupportFiles as ds ON ds.SupportFileId = s.ID ");
					// qr.Id is an int, so it is placed in the text unquoted.
					query.AppendFormat("WHERE (ds.DriverId = {0}) AND (s.Filename LIKE '%.inf')", qr.Id);
					cmd.CommandText = query.ToString();
					dr = cmd.ExecuteReader();
					if (dr.Read())
					{
						qr.StringInfo = dr.GetString(0);
					}
				}
				return qResults;
			}
			catch (SqlCeException sql)
			{
				// SQL CE errors are thrown as DatException with the original exception kept as the
				// inner exception, unlike the null or result-code reporting elsewhere.
				throw new DatException(string.Format("SQL CE error querying drivers for device class '{0}'", deviceClass), sql);
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (cmd != null)
					cmd.Dispose();
			}
		}

		/// <summary>
		/// The hash uses Id only, while Equals also compares StringInfo, so equal objects always
		/// share a hash. Two results for one driver with different INF names stay distinct in a
		/// HashSet. GetDriversByClass fills StringInfo before the objects reach a HashSet, so their
		/// hash does not change while they are stored there.
		/// </summary>
		public class QueryResult
		{
			public int Id;
			public string StringInfo;
			public override int GetHashCode()
			{
				return Id;
			}
			public override bool Equals(object obj)
			{
				QueryResult qr = obj as QueryResult;
				if (qr == null)
					return false;
				return (this.Id == qr.Id) && (this.StringInfo == qr.StringInfo);
			}
		}

		/// <summary>
		/// One support file of a driver as returned by GetDriverFileInfo. PkgInstallPath joins the
		/// in-package folder with the file name.
		/// </summary>
		public class DriverFileInfo
		{
			public int DriverId;
			public int SupportFileId;
			public string PkgInstallPath;
			public string RepositoryPath;
			public long Crc;
		}

		/// <summary>
		/// Joins DriverSupportFiles to SupportFiles for one driver and returns one entry per link
		/// row, or an empty list when there are none. Path.Combine turns "amd64" and "net.sys" into
		/// "amd64\net.sys" on Windows, and an empty folder gives just "net.sys". SQL CE errors are
		/// rethrown as DatException naming the driver ID.
		/// </summary>
		public ICollection<DriverFileInfo> GetDriverFileInfo(int driverId)
		{
			var rows = new List<DriverFileInfo>();
			
			CheckConnection();
			SqlCeCommand cmd = null;
			SqlCeDataReader dr = null;
			StringBuilder sqlPre80 = new StringBuilder(250);
			sqlPre80.Append("SELECT f.SupportFileId, f.IntraDriverPkgPath, s.Filename, ");
			sqlPre80.Append("s.Crc, s.PathFromRepositoryRoot FROM DriverSupportFiles AS f ");
			sqlPre80.Append("INNER JOIN SupportFiles AS s ON s.ID = f.SupportFileId ");
			sqlPre80.AppendFormat("WHERE f.DriverId = {0}", driverId);

			try
			{
				cmd = DbConnection.CreateCommand();
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = sqlPre80.ToString();
				dr = cmd.ExecuteReader(CommandBehavior.SingleResult);
				while (dr.Read())
				{
					var row = new DriverFileInfo()
					{
						DriverId = driverId,
						SupportFileId = dr.GetInt32(0),
						PkgInstallPath = Path.Combine(dr.GetString(1), dr.GetString(2)),
						Crc = dr.GetInt64(3),
						RepositoryPath = dr.GetString(4)
					};
					rows.Add(row);
				}
			}
			catch (SqlCeException sql)
			{
				throw new DatException("SQL CE Error querying for driver files. Driver ID: " + driverId.ToString(), sql);
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
				}
				if (cmd != null)
					cmd.Dispose();
			}
			return rows;
		}

		/// <summary>
		/// Copies new rows from fromUdb into this UDB table by table; both must have equal Version
		/// and neither may be a trial. Parent tables are merged before link tables, so AddTrigger
		/// and AddPreinstall find the drivers and OSes they check for. The first step that returns
		/// an error ends the merge with that code. Rows inserted by earlier steps are not removed
		/// by this method.
		/// </summary>
		public DatResultCode Merge(DriverUdb fromUdb, SqlCeUdbProgressDelegate progCallback)
		{
			if (!this.Version.Equals(fromUdb.Version))
			{
				_lastErrorMsg = string.Format("Invalid Operation, can only perform this operation on identical version UDBs. this:{0}, that:{1}", this.Version.ToString(), fromUdb.Version.ToString());
				return DatResultCode.InvalidOperation;
			}
			if (IsTrial || fromUdb.IsTrial)
			{
				_lastErrorMsg = "Invalid Operation, cannot perform an Upgrade/Merge on or from a Trial UDB.";
				return DatResultCode.InvalidOperation;
			}

			DatResultCode result = DatResultCode.NoError;
			// Progress is reported after each of the ten steps as 100 * completed / 10, giving 10,
			// 20 and so on up to 100. The second callback argument is always null.
			int tableCount = 10;
			int tablesCompleted = 0;

			// Merge OperatingSystems FROM this.  Add all NEW rows.
			result = MergeTableOperatingSystems(fromUdb);
			if (result != DatResultCode.NoError)
				return result;
			tablesCompleted++;
			if (progCallback != null)
				progCallback((100 * tablesCompleted / tableCount), null);

			// Merge Drivers FROM this.  Add all NEW rows.
			result = MergeTableDrivers(fromUdb);
			if (result != DatResultCode.NoError)
				return result;
			tablesCompleted++;
			if (progCallback != null)
				progCallback((100 * tablesCompleted / tableCount), null);

			// Merge SupportFiles FROM this.  Add all NEW rows.
			result = MergeTableSupportFiles(fromUdb);
			if (result != DatResultCode.NoError)
				return result;
			tablesCompleted++;
			if (progCallback != null)
				progCallback((100 * tablesCompleted / tableCount), null);

			// Merge Hardware FROM this.  Add all NEW rows.
			result = MergeTableHardware(fromUdb);
			if (result != DatResultCode.NoError)
				return result;
			tablesCompleted++;
			if (progCallback != null)
				progCallback((100 * tablesCompleted / tableCount), null);

			// Merge DriverOperatingSystems FROM this.  Add all NEW rows.
			result = MergeTableDriverOperatingSystems(fromUdb);
			if (result != DatResultCode.NoError)
				return result;
			tablesCompleted++;
			if (progCallback != null)
				progCallback((100 * tablesCompleted / tableCount), null);

			// Merge DriverOperatingSystemTriggers FROM this.  Add all NEW rows.
			result = MergeTableDriverOsTriggers(fromUdb);
			if (result != DatResultCode.NoError)
				return result;
			tablesCompleted++;
			if (progCallback != null)
				progCallback((100 * tablesCompleted / tableCount), null);

			// Merge DriverSupporrtFiles FROM this.  Add all NEW rows.
			result = MergeTableDriverSupportFiles(fromUdb);
			if (result != DatResultCode.NoError)
				return result;
			tablesCompleted++;
			if (progCallback != null)
				progCallback((100 * tablesCompleted / tableCount), null);

			// Merge DriverHardware FROM this.  Add all NEW rows.
			result = MergeTableDriverHardware(fromUdb);
			if (result != DatResultCode.NoError)
				return result;
			tablesCompleted++;
			if (progCallback != null)
				progCallback((100 * tablesCompleted / tableCount), null);

			// Merge PreinstallDrivers FROM this.  Add all NEW rows.
			result = MergeTablePreinstallDrivers(fromUdb);
			if (result != DatResultCode.NoError)
				return result;
			tablesCompleted++;
			if (progCallback != null)
				progCallback((100 * tablesCompleted / tableCount), null);

			// Merge PreinstallSystemDrivers FROM this.  Add all NEW rows.
			result = MergeTablePreinstallSystemDrivers(fromUdb);
			if (result != DatResultCode.NoError)
				return result;
			tablesCompleted++;
			if (progCallback != null)
				progCallback((100 * tablesCompleted / tableCount), null);

			return result;
		}


		/// <summary>
		/// Streams the source OperatingSystems table and inserts each row whose ID is not yet
		/// present here. The ID is copied as is, so link rows merged later refer to the same OS
		/// IDs. An insert that affects other than exactly one row ends the step with
		/// InvalidOperation.
		/// </summary>
		DatResultCode MergeTableOperatingSystems(DriverUdb fromUdb)
		{
			fromUdb.CheckConnection();
			CheckConnection();

			SqlCeCommand fromCmd = null, cmd = null;
			SqlCeDataReader dr = null;
			try
			{
				fromCmd = fromUdb.DbConnection.CreateCommand();
				fromCmd.CommandText = "OperatingSystems";
				fromCmd.CommandType = CommandType.TableDirect;
				// CloseConnection makes closing this reader in the finally block also close the
				// source UDB's connection. Each merge step calls fromUdb.CheckConnection() before
				// reading.
				dr = fromCmd.ExecuteReader(CommandBehavior.CloseConnection);

				cmd = this.DbConnection.CreateCommand();
				cmd.CommandText = "INSERT INTO OperatingSystems (ID, Major, Minor, Build, ServicePack, PlatformArch, Name) VALUES (@id, @major, @minor, @build, @sp, @arch, @name)";
				SqlCeParameter pID = new System.Data.SqlServerCe.SqlCeParameter("@id", SqlDbType.Int);
				pID.IsNullable = false;
				cmd.Parameters.Add(pID);
				SqlCeParameter pMajor = new System.Data.SqlServerCe.SqlCeParameter("@major", SqlDbType.Int);
				pMajor.IsNullable = false;
				cmd.Parameters.Add(pMajor);
				SqlCeParameter pMinor = new System.Data.SqlServerCe.SqlCeParameter("@minor", SqlDbType.Int);
				pMinor.IsNullable = false;
				cmd.Parameters.Add(pMinor);
				SqlCeParameter pBuild = new System.Data.SqlServerCe.SqlCeParameter("@build", SqlDbType.Int);
				pBuild.IsNullable = false;
				cmd.Parameters.Add(pBuild);
				SqlCeParameter pSp = new System.Data.SqlServerCe.SqlCeParameter("@sp", SqlDbType.Int);
				pSp.IsNullable = false;
				cmd.Parameters.Add(pSp);
				SqlCeParameter pArch = new System.Data.SqlServerCe.SqlCeParameter("@arch", SqlDbType.NVarChar, 50);
				pArch.IsNullable = false;
				cmd.Parameters.Add(pArch);
				SqlCeParameter pName = new System.Data.SqlServerCe.SqlCeParameter("@name", SqlDbType.NVarChar, 50);
				pName.IsNullable = false;
				cmd.Parameters.Add(pName);
				// The insert is prepared once and reused with new parameter values for every row.
				cmd.Prepare();
				List<OperatingSystemGroup> installableOs = GetInUseOperatingSystems();

				while (dr.Read())
				{
					int id = (int)dr["ID"];
					// Duplicates are judged by ID only; an existing row with the same ID but
					// different values is left as it is.
					if (OsExists(id))
						continue;	// We've already got this O.S., skip it.

					cmd.Parameters["@id"].Value = dr["ID"];
					cmd.Parameters["@major"].Value = dr["Major"];
					cmd.Parameters["@minor"].Value = dr["Minor"];
					cmd.Parameters["@build"].Value = dr["Build"];
					cmd.Parameters["@sp"].Value = dr["ServicePack"];
					cmd.Parameters["@arch"].Value = dr["PlatformArch"];
					cmd.Parameters["@name"].Value = dr["Name"];
					if (cmd.ExecuteNonQuery() != 1)
					{
						_lastErrorMsg = string.Format("SQL CE INSERT failed on table OperatingSystems for O.S. {0}", dr["Name"]);
						return DatResultCode.InvalidOperation;
					}
					Debug.WriteLine(string.Format("New O.S. inserted into tableOperatingSystems from fromUdb. {0}", dr["Name"]));
				}
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (fromCmd != null)
					fromCmd.Dispose();
				if (cmd != null)
					cmd.Dispose();
			}
			return DatResultCode.NoError;
		}
		/// <summary>
		/// Copies each source driver through AddDriver, which refuses IDs already present. Refusals
		/// are not treated as errors, so the step returns NoError unless an exception is thrown.
		/// Only ID and DeviceClass are copied.
		/// </summary>
		DatResultCode MergeTableDrivers(DriverUdb fromUdb)
		{
			fromUdb.CheckConnection();
			CheckConnection();

			SqlCeCommand fromCmd = null;

			SqlCeCommand cmd = null;
			SqlCeDataReader dr = null;
			try
			{
				fromCmd = fromUdb.DbConnection.CreateCommand();
				fromCmd.CommandText = "Drivers";
				fromCmd.CommandType = CommandType.TableDirect;
				dr = fromCmd.ExecuteReader(CommandBehavior.CloseConnection);
				int recordCount = 0;
				int addedCount = 0;

				while (dr.Read())
				{
					++recordCount;

					int id = (int)dr["ID"];

					// A refused duplicate still overwrites _lastErrorMsg with AddDriver's message.
					if (AddDriver(id, (string)dr["DeviceClass"]) == DatResultCode.NoError)
					{
						++addedCount;
					}
				}
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (fromCmd != null)
					fromCmd.Dispose();
				if (cmd != null)
					cmd.Dispose();
			}
			return DatResultCode.NoError;
		}
		/// <summary>
		/// Inserts each (DriverId, OsId) pair not already present here, copying IsSigned and
		/// IsSataPreinstall. An existing pair keeps its own flags.
		/// </summary>
		DatResultCode MergeTableDriverOperatingSystems(DriverUdb fromUdb)
		{
			fromUdb.CheckConnection();
			CheckConnection();

			SqlCeCommand fromCmd = null;
			SqlCeCommand toCmd = null;
			SqlCeDataReader dr = null;
			try
			{
				fromCmd = fromUdb.DbConnection.CreateCommand();
				fromCmd.CommandText = "DriverOperatingSystems";
				fromCmd.CommandType = CommandType.TableDirect;
				dr = fromCmd.ExecuteReader(CommandBehavior.CloseConnection);
				toCmd = this.DbConnection.CreateCommand();
				toCmd.CommandText = "INSERT INTO DriverOperatingSystems (DriverId, OsId, IsSigned, IsSataPreinstall) VALUES (@driverid, @osid, @signed, @preinstall)";
				SqlCeParameter pDriverId = new System.Data.SqlServerCe.SqlCeParameter("@driverid", SqlDbType.Int);
				pDriverId.IsNullable = false;
				toCmd.Parameters.Add(pDriverId);
				SqlCeParameter pOsId = new System.Data.SqlServerCe.SqlCeParameter("@osid", SqlDbType.Int);
				pOsId.IsNullable = false;
				toCmd.Parameters.Add(pOsId);
				SqlCeParameter pSigned = new System.Data.SqlServerCe.SqlCeParameter("@signed", SqlDbType.Bit);
				pSigned.IsNullable = false;
				toCmd.Parameters.Add(pSigned);
				SqlCeParameter pPreinstall = new System.Data.SqlServerCe.SqlCeParameter("@preinstall", SqlDbType.Bit);
				pPreinstall.IsNullable = false;
				toCmd.Parameters.Add(pPreinstall);
				toCmd.Prepare();
				int recordCount = 0;
				int addedCount = 0;

				while (dr.Read())
				{
					++recordCount;

					int driverId = (int)dr["DriverId"];
					int osId = (int)dr["OsId"];

					// QueryTableForExistance returns the ID of a matching row or -1; a result of 1
					// or more is treated as present.
					if (QueryTableForExistance("DriverOperatingSystems", string.Format("WHERE (DriverId = {0}) AND (OsId = {1})", driverId, osId)) >= 1)
						continue;	// We've already got this item, skip it.

					toCmd.Parameters["@driverid"].Value = driverId;
					toCmd.Parameters["@osid"].Value = osId;
					toCmd.Parameters["@signed"].Value = dr["IsSigned"];
					toCmd.Parameters["@preinstall"].Value = dr["IsSataPreinstall"];

					if (toCmd.ExecuteNonQuery() != 1)
					{
						_lastErrorMsg = string.Format("SQL CE INSERT failed on table Drivers for DriverID {0}", dr["ID"]);
						return DatResultCode.InvalidOperation;
					}
					++addedCount;
				}
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (fromCmd != null)
					fromCmd.Dispose();
				if (toCmd != null)
					toCmd.Dispose();
			}
			return DatResultCode.NoError;
		}
		/// <summary>
		/// Adds triggers through AddTrigger, which checks the driver, the OS and duplicates. Any
		/// refusal or failed insert replaces _lastErrorMsg with a message naming the row, and the
		/// loop goes on. The step therefore returns NoError, and after a merge _lastErrorMsg may
		/// describe a skipped duplicate.
		/// </summary>
		DatResultCode MergeTableDriverOsTriggers(DriverUdb fromUdb)
		{
			fromUdb.CheckConnection();
			CheckConnection();

			SqlCeCommand fromCmd = null;
			SqlCeCommand toCmd = null;
			SqlCeDataReader dr = null;
			try
			{
				fromCmd = fromUdb.DbConnection.CreateCommand();
				fromCmd.CommandText = "DriverOperatingSystemTriggers";
				fromCmd.CommandType = CommandType.TableDirect;
				dr = fromCmd.ExecuteReader(CommandBehavior.CloseConnection);

				int recordCount = 0;
				int addedCount = 0;
				while (dr.Read())
				{
					++recordCount;

					int driverId = (int)dr["DriverId"];
					int osId = (int)dr["OsId"];
					string trigPattern = (string)dr["TriggerPattern"];

					// this managed AddTrigger checks for dups and will not add the same trigger twice.
					if (AddTrigger(driverId, osId, trigPattern) == DatResultCode.NoError)
						++addedCount;
					else
					{
						_lastErrorMsg = string.Format("SQL CE INSERT failed on table DriverOperatingSystemTriggers for DriverID {0}, OsID {1}, Pattern {2}", driverId, osId, trigPattern);
						continue;
					}
				}
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (fromCmd != null)
					fromCmd.Dispose();
				if (toCmd != null)
					toCmd.Dispose();
			}
			return DatResultCode.NoError;
		}

		/// <summary>
		/// Copies system preinstall rows through AddSystemPreinstall. That method requires the OS
		/// to exist and refuses exact (OsId, HwPnpId, InfPath, PreinstallType) duplicates. Refusals
		/// leave its message in _lastErrorMsg and do not fail the step.
		/// </summary>
		DatResultCode MergeTablePreinstallSystemDrivers(DriverUdb fromUdb)
		{
			fromUdb.CheckConnection();
			CheckConnection();

			SqlCeCommand fromCmd = null;
			SqlCeCommand toCmd = null;
			SqlCeDataReader dr = null;
			try
			{
				fromCmd = fromUdb.DbConnection.CreateCommand();
				fromCmd.CommandText = "PreinstallSystemDrivers";
				fromCmd.CommandType = CommandType.TableDirect;
				dr = fromCmd.ExecuteReader(CommandBehavior.CloseConnection);

				int recordCount = 0;
				int addedCount = 0;
				while (dr.Read())
				{
					++recordCount;

					int osId = (int)dr["OsId"];
					string hwPnp = (string)dr["HwPnpId"];
					string infPath = (string)dr["InfPath"];
					int preType = (int)dr["PreinstallType"];

					// this managed Add-Preinstall call checks for dups and will not add the same preinstall twice.
					if (AddSystemPreinstall(osId, hwPnp, infPath, preType) == DatResultCode.NoError)
						++addedCount;
				}
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (fromCmd != null)
					fromCmd.Dispose();
				if (toCmd != null)
					toCmd.Dispose();
			}
			return DatResultCode.NoError;
		}

		/// <summary>
		/// True when PreinstallDrivers already has a row with this driver, OS, hardware ID and
		/// type; ExecuteScalar yields null only when no row matches.
		/// </summary>
		protected bool PreinstallExists(int driverId, int osId, string hwPnp, int preinstallType)
		{
			using (SqlCeCommand cmd = DbConnection.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				string template = "SELECT ID FROM PreinstallDrivers WHERE (DriverId = {0}) AND (OsId = {1}) AND (HwPnpId = '{2}') AND (PreinstallType = {3})";
				string query = string.Format(template, driverId, osId, EscapeSqlLiteral(hwPnp), preinstallType);
				cmd.CommandText = query;
				return (null != cmd.ExecuteScalar());
			}
		}

		/// <summary>
		/// Copies driver preinstall rows through AddPreinstall, which requires both the OS and the
		/// driver to exist, so Merge runs this after those tables. Duplicates and other refusals
		/// are skipped without failing the step.
		/// </summary>
		DatResultCode MergeTablePreinstallDrivers(DriverUdb fromUdb)
		{
			fromUdb.CheckConnection();
			CheckConnection();

			SqlCeCommand fromCmd = null;
			SqlCeCommand toCmd = null;
			SqlCeDataReader dr = null;
			try
			{
				fromCmd = fromUdb.DbConnection.CreateCommand();
				fromCmd.CommandText = "PreinstallDrivers";
				fromCmd.CommandType = CommandType.TableDirect;
				dr = fromCmd.ExecuteReader(CommandBehavior.CloseConnection);

				int recordCount = 0;
				int addedCount = 0;
				while (dr.Read())
				{
					++recordCount;

					int driverId = (int)dr["DriverId"];
					int osId = (int)dr["OsId"];
					string hwPnp = (string)dr["HwPnpId"];
					int preinstallType = (int)dr["PreinstallType"];

					// this managed Add-Preinstall call checks for dups and will not add the same preinstall twice.
					if (AddPreinstall(osId, driverId, hwPnp, preinstallType) == DatResultCode.NoError)
						++addedCount;
				}
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (fromCmd != null)
					fromCmd.Dispose();
				if (toCmd != null)
					toCmd.Dispose();
			}
			return DatResultCode.NoError;
		}

		/// <summary>
		/// Inserts each source file row whose ID is absent here, keeping ID, checksums, lengths,
		/// repository path and DatOffset. An existing ID is skipped even if its values differ, and
		/// a failed insert ends the step with InvalidOperation.
		/// </summary>
		DatResultCode MergeTableSupportFiles(DriverUdb fromUdb)
		{
			fromUdb.CheckConnection();
			CheckConnection();

			SqlCeCommand fromCmd = null;
			SqlCeCommand toCmd = null;
			SqlCeDataReader dr = null;
			try
			{
				fromCmd = fromUdb.DbConnection.CreateCommand();
				fromCmd.CommandText = "SupportFiles";
				fromCmd.CommandType = CommandType.TableDirect;
				dr = fromCmd.ExecuteReader(CommandBehavior.CloseConnection);

				toCmd = this.DbConnection.CreateCommand();
				toCmd.CommandText = "INSERT INTO SupportFiles (ID, Filename, Crc, CompressedCrc, Filelength, CompressedFilelength, PathFromRepositoryroot, DatOffset) VALUES (@id, @filename, @crc, @xcrc, @filelength, @xfilelength, @pathfromroot, @datoffset)";
				SqlCeParameter pId = new System.Data.SqlServerCe.SqlCeParameter("@id", SqlDbType.Int);
				pId.IsNullable = false;
				toCmd.Parameters.Add(pId);
				SqlCeParameter pFilename = new System.Data.SqlServerCe.SqlCeParameter("@filename", SqlDbType.NVarChar, 50);
				pFilename.IsNullable = false;
				toCmd.Parameters.Add(pFilename);
				SqlCeParameter pCrc = new System.Data.SqlServerCe.SqlCeParameter("@crc", SqlDbType.BigInt);
				pCrc.IsNullable = false;
				toCmd.Parameters.Add(pCrc);
				SqlCeParameter pCCrc = new System.Data.SqlServerCe.SqlCeParameter("@xcrc", SqlDbType.BigInt);
				pCCrc.IsNullable = false;
				toCmd.Parameters.Add(pCCrc);
				SqlCeParameter pFilelength = new System.Data.SqlServerCe.SqlCeParameter("@filelength", SqlDbType.BigInt);
				pFilelength.IsNullable = false;
				toCmd.Parameters.Add(pFilelength);
				SqlCeParameter pCFilelength = new System.Data.SqlServerCe.SqlCeParameter("@xfilelength", SqlDbType.BigInt);
				pCFilelength.IsNullable = false;
				toCmd.Parameters.Add(pCFilelength);
				SqlCeParameter pPathFromRoot = new System.Data.SqlServerCe.SqlCeParameter("@pathfromroot", SqlDbType.NVarChar, 100);
				pPathFromRoot.IsNullable = false;
				toCmd.Parameters.Add(pPathFromRoot);
				SqlCeParameter pDatOffset = new System.Data.SqlServerCe.SqlCeParameter("@datoffset", SqlDbType.BigInt);
				pDatOffset.IsNullable = false;
				toCmd.Parameters.Add(pDatOffset);
				toCmd.Prepare();
				int recordCount = 0;
				int addedCount = 0;
				while (dr.Read())
				{
					++recordCount;
					if (SupportFileExists((int)dr["ID"]))
						continue;    // We've already got this file, skip it.
					addedCount++;
					toCmd.Parameters["@id"].Value = dr["ID"];
					toCmd.Parameters["@filename"].Value = dr["Filename"];
					toCmd.Parameters["@crc"].Value = dr["Crc"];
					toCmd.Parameters["@xcrc"].Value = dr["CompressedCrc"];
					toCmd.Parameters["@filelength"].Value = dr["Filelength"];
					toCmd.Parameters["@xfilelength"].Value = dr["CompressedFilelength"];
					toCmd.Parameters["@pathfromroot"].Value = dr["PathFromRepositoryRoot"];
					toCmd.Parameters["@datoffset"].Value = dr["DatOffset"];
					if (toCmd.ExecuteNonQuery() != 1)
					{
						_lastErrorMsg = string.Format("SQL CE INSERT failed on table SupportFiles for ID {0}", dr["ID"]);
						return DatResultCode.InvalidOperation;
					}
				}
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (fromCmd != null)
					fromCmd.Dispose();
				if (toCmd != null)
					toCmd.Dispose();
			}
			return DatResultCode.NoError;
		}
		DatResultCode MergeTableDriverSupportFiles(DriverUdb fromUdb)
		{
			fromUdb.CheckConnection();
			CheckConnection();

			SqlCeCommand fromCmd = null;
			SqlCeCommand toCmd = null;
			SqlCeDataReader dr = null;
			try
			{
				fromCmd = fromUdb.DbConnection.CreateCommand();
				fromCmd.CommandText = "DriverSupportFiles";
				fromCmd.CommandType = CommandType.TableDirect;
				dr = fromCmd.ExecuteReader(CommandBehavior.CloseConnection);
				toCmd = this.DbConnection.CreateCommand();
				toCmd.CommandText = "INSERT INTO DriverSupportFiles (DriverId, SupportFileId, IntraDriverPkgPath) VALUES (@driverid, @sfid, @path)";
				SqlCeParameter pDriverId = new System.Data.SqlServerCe.SqlCeParameter("@driverid", SqlDbType.Int);
				pDriverId.IsNullable = false;
				toCmd.Parameters.Add(pDriverId);
				SqlCeParameter pSfId = new System.Data.SqlServerCe.SqlCeParameter("@sfid", SqlDbType.Int);
				pSfId.IsNullable = false;
				toCmd.Parameters.Add(pSfId);
				SqlCeParameter pPkgPath = new System.Data.SqlServerCe.SqlCeParameter("@path", SqlDbType.NVarChar, 50);
				pPkgPath.IsNullable = false;
				toCmd.Parameters.Add(pPkgPath);
				toCmd.Prepare();
				int recordCount = 0;
				int addedCount = 0;

				while (dr.Read())
				{
					++recordCount;

					// NOTE: this method actually checks for duplicates in this UDB.
					int driverId = (int)dr["DriverId"];
					int supportFileId = (int)dr["SupportFileId"];
					string pkgPath = (string)dr["IntraDriverPkgPath"];

					// Duplicates are matched on the full (DriverId, SupportFileId,
					// IntraDriverPkgPath) triple. The same file linked under a different package
					// path is inserted as a new row.
					if (QueryTableForExistance("DriverSupportFiles", string.Format("WHERE (DriverId = {0}) AND (SupportFileId = {1}) AND (IntraDriverPkgPath = '{2}')", driverId, supportFileId, EscapeSqlLiteral(pkgPath))) >= 1)
						continue;  // We've already got this item, skip it.

					toCmd.Parameters["@driverid"].Value = driverId;
					toCmd.Parameters["@sfid"].Value = supportFileId;
					toCmd.Parameters["@path"].Value = pkgPath;
					if (toCmd.ExecuteNonQuery() != 1)
					{
						_lastErrorMsg = string.Format("SQL CE INSERT failed on table DriverSupportFiles for DriverID {0}, SupporFileID {1}, PkgPath {2}", driverId, supportFileId, pkgPath);
						return DatResultCode.InvalidOperation;
					}
					++addedCount;
				}
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (fromCmd != null)
					fromCmd.Dispose();
				if (toCmd != null)
					toCmd.Dispose();
			}
			return DatResultCode.NoError;
		}

		/// <summary>
		/// Inserts Hardware rows whose ID is absent here, keeping the IDs that DriverHardware rows
		/// point to. A failed insert reports QueryNoResults rather than InvalidOperation.
		/// </summary>
		DatResultCode MergeTableHardware(DriverUdb fromUdb)
		{
			fromUdb.CheckConnection();
			CheckConnection();

			SqlCeCommand fromCmd = null;
			SqlCeCommand toCmd = null;
			SqlCeDataReader dr = null;
			try
			{
				fromCmd = fromUdb.DbConnection.CreateCommand();
				fromCmd.CommandText = "Hardware";
				fromCmd.CommandType = CommandType.TableDirect;
				dr = fromCmd.ExecuteReader(CommandBehavior.CloseConnection);
				toCmd = this.DbConnection.CreateCommand();
				toCmd.CommandText = "INSERT INTO Hardware (ID, HwPnpId) VALUES (@id, @hwpnp)";
				SqlCeParameter pId = new System.Data.SqlServerCe.SqlCeParameter("@id", SqlDbType.Int);
				pId.IsNullable = false;
				toCmd.Parameters.Add(pId);
				SqlCeParameter pHwPnp = new System.Data.SqlServerCe.SqlCeParameter("@hwpnp", SqlDbType.NVarChar, 200);
				pHwPnp.IsNullable = false;
				toCmd.Parameters.Add(pHwPnp);
				toCmd.Prepare();
				int recordCount = 0;
				int addedCount = 0;
				while (dr.Read())
				{
					++recordCount;

					if (QueryTableForId((int)dr["ID"], "Hardware"))
						continue;    // We've already got this record, skip it.

					addedCount++;
					toCmd.Parameters["@id"].Value = dr["ID"];
					toCmd.Parameters["@hwpnp"].Value = dr["HwPnpId"];
					if (toCmd.ExecuteNonQuery() != 1)
					{
						_lastErrorMsg = string.Format("SQL CE INSERT failed on table Hardware for HardwareID {0}", dr["ID"]);
						return DatResultCode.QueryNoResults;
					}
				}
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (fromCmd != null)
					fromCmd.Dispose();
				if (toCmd != null)
					toCmd.Dispose();
			}
			return DatResultCode.NoError;
		}
		/// <summary>
		/// Inserts each (DriverId, HardwareId) link not already present; Merge calls this after
		/// both Drivers and Hardware are merged.
		/// </summary>
		DatResultCode MergeTableDriverHardware(DriverUdb fromUdb)
		{
			fromUdb.CheckConnection();
			CheckConnection();

			SqlCeCommand fromCmd = null;
			SqlCeCommand toCmd = null;
			SqlCeDataReader dr = null;
			try
			{
				fromCmd = fromUdb.DbConnection.CreateCommand();
				fromCmd.CommandText = "DriverHardware";
				fromCmd.CommandType = CommandType.TableDirect;
				dr = fromCmd.ExecuteReader(CommandBehavior.CloseConnection);
				toCmd = this.DbConnection.CreateCommand();
				toCmd.CommandText = "INSERT INTO DriverHardware (DriverId, HardwareId) VALUES (@driverid, @hwid)";
				SqlCeParameter pDriverId = new System.Data.SqlServerCe.SqlCeParameter("@driverid", SqlDbType.Int);
				pDriverId.IsNullable = false;
				toCmd.Parameters.Add(pDriverId);
				SqlCeParameter pHwId = new System.Data.SqlServerCe.SqlCeParameter("@hwid", SqlDbType.Int);
				pHwId.IsNullable = false;
				toCmd.Parameters.Add(pHwId);
				toCmd.Prepare();
				int recordCount = 0;
				int addedCount = 0;
				while (dr.Read())
				{
					++recordCount;

					int driverId = (int)dr["DriverId"];
					int hwId = (int)dr["HardwareId"];

					if (QueryTableForExistance("DriverHardware", string.Format("WHERE (DriverId = {0}) AND (HardwareId = {1})", driverId, hwId)) >= 1)
						continue;    // We've already got this record, skip it.

					toCmd.Parameters["@driverid"].Value = driverId;
					toCmd.Parameters["@hwid"].Value = hwId;
					if (toCmd.ExecuteNonQuery() != 1)
					{
						_lastErrorMsg = string.Format("SQL CE INSERT failed on table DriverHardware for DriverID {0}, HardwareID {1}", driverId, hwId);
						return DatResultCode.InvalidOperation;
					}
					++addedCount;
				}
			}
			finally
			{
				if (dr != null)
					dr.Close();
				if (fromCmd != null)
					fromCmd.Dispose();
				if (toCmd != null)
					toCmd.Dispose();
			}
			return DatResultCode.NoError;
		}

		/// <summary>
		/// Inserts a driver under a caller-chosen ID. An existing ID returns InvalidOperation with
		/// a duplicate message, and so does an insert that affects other than one row.
		/// </summary>
		public DatResultCode AddDriver(int dbId, string deviceClass)
		{
			if (DriverExists(dbId))
			{
				_lastErrorMsg = "Duplicate drivers exist.";
				return DatResultCode.InvalidOperation;
			}

			CheckConnection();
			string template = "INSERT INTO Drivers(ID, DeviceClass) VALUES ({0}, '{1}')";
			using (SqlCeCommand cmd = DbConnection.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = string.Format(template, dbId, EscapeSqlLiteral(deviceClass));
				if (cmd.ExecuteNonQuery() != 1)
				{
					_lastErrorMsg = "Failed to insert a row in the \"Driver\" table.";
					return DatResultCode.InvalidOperation;
				}
				return DatResultCode.NoError;
			}
		}
		/// <summary>
		/// Checks in order that the OS exists, the driver exists and the row is not a duplicate,
		/// stopping at the first failure with InvalidOperation and a message. Only then does it
		/// insert. The row ID is not part of the INSERT.
		/// </summary>
		public DatResultCode AddPreinstall(int osId, int driverId, string hwid, int preinstallType)
		{
			if (!OsExists(osId))
			{
				_lastErrorMsg = string.Format("Error adding Preinstall to UDB.  O.S. ID ({0}) is missing", osId);
				return DatResultCode.InvalidOperation;
			}
			if (!DriverExists(driverId))
			{
				_lastErrorMsg = string.Format("Error adding Preinstall to UDB.  Driver ID ({0}) is missing", driverId);
				return DatResultCode.InvalidOperation;
			}
			if (PreinstallExists(driverId, osId, hwid, preinstallType))
			{
				_lastErrorMsg = string.Format("Attempted to add a duplicate Preinstall row.  (DriverId:{0}, OsId:{1}, HwPnP:{2})", driverId, osId, hwid);
				return DatResultCode.InvalidOperation;
			}

			CheckConnection();
			string template = "INSERT INTO PreinstallDrivers (OsId, DriverId, HwPnpId, PreinstallType) VALUES ({0}, {1}, '{2}', {3})";
			using (SqlCeCommand cmd = DbConnection.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = string.Format(template, osId, driverId, EscapeSqlLiteral(hwid), preinstallType);
				if (cmd.ExecuteNonQuery() != 1)
				{
					_lastErrorMsg = string.Format("Error adding Preinstall to UDB (OsId={0}, DriverId={1}, HwPnp={2}, Type={3})", osId, driverId, hwid, preinstallType);
					return DatResultCode.InvalidOperation;
				}
			}
			return DatResultCode.NoError;
		}
		/// <summary>
		/// Same pattern as AddPreinstall without a driver: only the OS check and the duplicate
		/// check guard the insert.
		/// </summary>
		public DatResultCode AddSystemPreinstall(int osId, string hwid, string infPath, int preinstallType)
		{
			if (!OsExists(osId))
			{
				_lastErrorMsg = string.Format("Error adding Preinstall to UDB.  O.S. ID ({0}) is missing", osId);
				return DatResultCode.InvalidOperation;
			}

			if (SystemPreinstallExists(osId, hwid, infPath, preinstallType))
			{
				_lastErrorMsg = string.Format("Attempted to add a duplicate System Preinstall row.  (OsId:{0}, HwPnP:{1}, INF:{2})", osId, hwid, infPath);
				return DatResultCode.InvalidOperation;
			}

			CheckConnection();
			string template = "INSERT INTO PreinstallSystemDrivers (OsId, HwPnpId, InfPath, PreinstallType) VALUES ({0}, '{1}', '{2}', {3})";
			using (SqlCeCommand cmd = DbConnection.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = string.Format(template, osId, EscapeSqlLiteral(hwid), EscapeSqlLiteral(infPath), preinstallType);
				if (cmd.ExecuteNonQuery() != 1)
				{
					_lastErrorMsg = string.Format("Error adding System Preinstall to UDB (OsId={0}, HwPnp={1}, InfPath={2}, Type={3})", osId, hwid, infPath, preinstallType);
					return DatResultCode.InvalidOperation;
				}
			}
			return DatResultCode.NoError;
		}

		/// <summary>
		/// Guards the insert with driver, OS and duplicate checks, each setting its own message. A
		/// failed insert returns InvalidOperation without changing _lastErrorMsg.
		/// </summary>
		protected DatResultCode AddTrigger(int driverId, int osId, string triggerPattern)
		{
			if (!DriverExists(driverId))
			{
				_lastErrorMsg = "Driver Missing.";
				return DatResultCode.InvalidOperation;
			}
			if (!OsExists(osId))
			{
				_lastErrorMsg = "OS Missing for triggers.";
				return DatResultCode.InvalidOperation;
			}
			if (TriggerExists(driverId, osId, triggerPattern))
			{
				_lastErrorMsg = "Duplicate Trigger Found.";
				return DatResultCode.InvalidOperation;
			}
			CheckConnection();

			string template = "INSERT INTO DriverOperatingSystemTriggers(DriverId, OsId, TriggerPattern) VALUES ({0}, {1}, '{2}')";
			using (SqlCeCommand cmd = DbConnection.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = string.Format(template, driverId, osId, EscapeSqlLiteral(triggerPattern));
				if (cmd.ExecuteNonQuery() != 1)
				{
					return DatResultCode.InvalidOperation;
				}
			}
			return DatResultCode.NoError;
		}

		protected bool DriverExists(int id) { return QueryTableForId(id, "Drivers"); }
		/// <summary>
		/// The table name goes straight into the SQL text, so callers pass fixed table names.
		/// Returns true when any row has that ID.
		/// </summary>
		protected bool QueryTableForId(int id, string tablename)
		{
			using (SqlCeCommand sqlCmd = DbConnection.CreateCommand())
			{
				sqlCmd.CommandType = CommandType.Text;
				string query = string.Format("SELECT ID FROM {0} WHERE ID = {1}", tablename, id);
				sqlCmd.CommandText = query;
				return (null != sqlCmd.ExecuteScalar());
			}
		}
		/// <summary>
		/// whereClause must include its own WHERE keyword. Returns the ID column of the first
		/// matching row, or -1 when none match. Callers use it as an existence test; TriggerExists
		/// treats any value other than -1 as present.
		/// </summary>
		protected int QueryTableForExistance(string tablename, string whereClause)
		{
			using (SqlCeCommand sqlCmd = DbConnection.CreateCommand())
			{
				sqlCmd.CommandType = CommandType.Text;
				string query = string.Format("SELECT ID FROM {0} {1}", tablename, whereClause);
				sqlCmd.CommandText = query;
				object o = sqlCmd.ExecuteScalar();
				if (o != null)
					return (int)o;
				return -1;
			}
		}

		protected bool OsExists(int id) { return QueryTableForId(id, "OperatingSystems"); }
		protected bool SupportFileExists(int id) { return QueryTableForId(id, "SupportFiles"); }

		/// <summary>
		/// The duplicate key is the exact OS, hardware ID, INF path and type. String values are
		/// quote-escaped before being placed in the SQL.
		/// </summary>
		protected bool SystemPreinstallExists(int osId, string hwPnp, string infPath, int preinstallType)
		{
			using (SqlCeCommand cmd = DbConnection.CreateCommand())
			{
				cmd.CommandType = System.Data.CommandType.Text;
				string template = "SELECT ID FROM PreinstallSystemDrivers WHERE (OsId = {0}) AND (HwPnpId = '{1}') AND (InfPath = '{2}') AND (PreinstallType = {3})";
				string query = string.Format(template, osId, EscapeSqlLiteral(hwPnp), EscapeSqlLiteral(infPath), preinstallType);
				cmd.CommandText = query;
				return (null != cmd.ExecuteScalar());
			}
		}

		protected bool TriggerExists(int driverId, int osId, string pattern)
		{
			int res = QueryTableForExistance("DriverOperatingSystemTriggers", string.Format("WHERE (DriverId = {0}) AND (OsId = {1}) AND (TriggerPattern = '{2}')", driverId, osId, EscapeSqlLiteral(pattern)));
			return (res != -1);
		}

		#endregion
		#endregion
	}
}
