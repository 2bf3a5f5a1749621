/*
 * Keeps a table of Windows releases keyed by version number, with short names, code names,
 * marketing names and release dates, and maps a given version to its table entry.
 * GetWindowsVersionInfo walks the list in order and keeps the last entry whose Version is less
 * than or equal to the input. The result is therefore correct only while the list stays sorted by
 * ascending Version.
 */
using System;
using System.Collections.Generic;

namespace CyviNo.Windows
{
	public static class Versions
	{

		// https://en.wikipedia.org/wiki/List_of_Microsoft_Windows_versions
		public struct WindowsVersionInfo
		{
			/// <summary>
			/// Entries have two components (such as 5.1) or three (such as 10.0.10240). Version
			/// comparison ranks a missing component below any present one, so 6.1.7601 &gt;= 6.1
			/// holds and matches the "7" entry.
			/// </summary>
			public Version Version { get; set; }
			public string Name { get; set; }
			public string CodeName { get; set; }
			public string MarketingName { get; set; }
			/// <summary>
			/// Holds the public release date of the entry. The fallback entry in
			/// GetWindowsVersionInfo uses DateTime's default value here.
			/// </summary>
			public DateTime ReleaseDate { get; set; }
		}

		/// <summary>
		/// Entries must stay in ascending Version order because the lookup keeps the last match. A
		/// build that falls between two Windows 10 entries maps to the lower one; for example,
		/// 10.0.17000 gives "1709".
		/// </summary>
		public static List<WindowsVersionInfo> WindowsVersionsInfo = new List<WindowsVersionInfo>()
		{
			// https://en.wikipedia.org/wiki/List_of_Windows_2000_SP4_files
			new WindowsVersionInfo(){ Version = new Version("5.0"), Name="2000",  CodeName = "2000",           MarketingName = "Windows 2000",                     ReleaseDate = new DateTime(1999, 12, 15)},

			// https://en.wikipedia.org/wiki/List_of_Windows_XP_SP3_files
			new WindowsVersionInfo(){ Version = new Version("5.1"), Name="XP",    CodeName = "Whistler",       MarketingName = "Windows XP",                       ReleaseDate = new DateTime(2001, 08, 24)},

			// https://en.wikipedia.org/wiki/List_of_Windows_Server_2003_SP2_files
			new WindowsVersionInfo(){ Version = new Version("6.0"), Name="Vista", CodeName = "Longhorn",       MarketingName = "Windows Vista",                    ReleaseDate = new DateTime(2006, 11, 08)},

			// https://en.wikipedia.org/wiki/List_of_Vista_SP2_files
			// https://en.wikipedia.org/wiki/List_of_Windows_7_RTM_and_SP1_files
			new WindowsVersionInfo(){ Version = new Version("6.1"), Name="7",     CodeName = "Windows 7",      MarketingName = "Windows 7",                        ReleaseDate = new DateTime(2009, 07, 22)},

			new WindowsVersionInfo(){ Version = new Version("6.2"), Name="8",     CodeName = "Midori",         MarketingName = "Windows 8",                        ReleaseDate = new DateTime(2012, 08, 01)},

			new WindowsVersionInfo(){ Version = new Version("6.3"), Name="8.1",   CodeName = "Blue",           MarketingName = "Windows 8.1",                      ReleaseDate = new DateTime(2013, 08, 27)},

			// https://en.wikipedia.org/wiki/History_of_Windows#Windows_10_(2015%E2%80%93present)
			// https://en.wikipedia.org/wiki/Windows_10_version_history
			new WindowsVersionInfo(){ Version = new Version("10.0.10240"), Name="1507",   CodeName = "Threshold 1",  MarketingName = "Windows 10",                       ReleaseDate = new DateTime(2015, 07, 29)},
			new WindowsVersionInfo(){ Version = new Version("10.0.10586"), Name="1511",   CodeName = "Threshold 2",  MarketingName = "Windows 10 November Update",       ReleaseDate = new DateTime(2015, 11, 10)},
			new WindowsVersionInfo(){ Version = new Version("10.0.14393"), Name="1607",   CodeName = "Redstone 1",   MarketingName = "Windows 10 Anniversary Update",    ReleaseDate = new DateTime(2016, 08, 02)},
			new WindowsVersionInfo(){ Version = new Version("10.0.15063"), Name="1703",   CodeName = "Redstone 2",   MarketingName = "Windows 10 Creators Update",       ReleaseDate = new DateTime(2017, 04, 05)},
			new WindowsVersionInfo(){ Version = new Version("10.0.16299"), Name="1709",   CodeName = "Redstone 3",   MarketingName = "Windows 10 Fall Creators Update",  ReleaseDate = new DateTime(2017, 10, 17)},
			new WindowsVersionInfo(){ Version = new Version("10.0.17134"), Name="1803",   CodeName = "Redstone 4",   MarketingName = "Windows 10 April 2018 Update",     ReleaseDate = new DateTime(2018, 04, 30)},
			new WindowsVersionInfo(){ Version = new Version("10.0.17763"), Name="1809",   CodeName = "Redstone 5",   MarketingName = "Windows 10 October 2018 Update",   ReleaseDate = new DateTime(2018, 11, 13)},
			new WindowsVersionInfo(){ Version = new Version("10.0.18362"), Name="1903",   CodeName = "19H1",         MarketingName = "Windows 10 May 2019 Update",       ReleaseDate = new DateTime(2019, 05, 21)},
			new WindowsVersionInfo(){ Version = new Version("10.0.18363"), Name="1909",   CodeName = "19H2",         MarketingName = "Windows 10 November 2019 Update",  ReleaseDate = new DateTime(2019, 11, 12)},
			new WindowsVersionInfo(){ Version = new Version("10.0.19041"), Name="2004",   CodeName = "20H1",         MarketingName = "Windows 10 May 2020 Update",       ReleaseDate = new DateTime(2020, 05, 27)},
			new WindowsVersionInfo(){ Version = new Version("10.0.19042"), Name="20H2",   CodeName = "20H2",         MarketingName = "Windows 10 October 2020 Update",   ReleaseDate = new DateTime(2020, 10, 20)},
		};

		/// <summary>
		/// Example: 10.0.18363.1000 passes every entry up to 10.0.18363 and fails 10.0.19041 and
		/// 10.0.19042, so the result is the "1909" entry.
		/// </summary>
		public static WindowsVersionInfo GetWindowsVersionInfo(Version windowsVersion)
		{
			// This is returned only when the input is below every entry, for example 4.0, which is
			// below 5.0.
			WindowsVersionInfo defaultValue = new WindowsVersionInfo() { Version = new Version("0.0"), Name = "Unknown", CodeName = "Unknown", MarketingName = "Unknown", ReleaseDate = new DateTime() };

			// The loop has no break, so every entry is checked and the last match wins.
			foreach (WindowsVersionInfo entry in WindowsVersionsInfo)
				if (windowsVersion >= entry.Version)
					defaultValue = entry;

			return defaultValue;
		}

	}
}
