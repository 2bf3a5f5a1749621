using System;

namespace CyviNo.Dat
{
	/// <summary>
	/// A UDB's version as its properties hold it: release ID, major, minor and release label.
	/// </summary>
	public class VersionIdentifierZ
	{
		public decimal ID { get; set; }
		public int Major { get; set; }
		public int Minor { get; set; }
		public string ReleaseLabel { get; set; } = string.Empty;

		/// <summary>
		/// The Major.Minor version.
		/// </summary>
		public static explicit operator Version(VersionIdentifierZ vz)
		{
			return new Version(vz.Major, vz.Minor);
		}
	}
}
