/*
 * Describes Windows releases as a version number, a platform and display names, with one static
 * property per supported release and GetAllOSGroups listing all eight. Each property getter builds
 * a new instance on every call, so changing a returned object never alters what later calls
 * return. Comparisons therefore rely on the value-based Equals and GetHashCode rather than on
 * reference identity.
 */
using System;
using System.Collections.Generic;

namespace CyviNo {
	public class OperatingSystemGroup {
		public int Major { get; set; }
		public int Minor { get; set; }
		public string Name { get; set; }
		public string ShortName { get; set; }
		public OS.PlatformType Platform { get; set; }

		public static OperatingSystemGroup WinXPX86 {
			get {
				return (new OperatingSystemGroup() {
					Major = 5,
					Minor = 1,
					Platform = OS.PlatformType.X86,
					ShortName = "WinXP",
					Name = "Windows XP"
				});
			}
		}

		public static OperatingSystemGroup WinVistaX86 {
			get {
				return (new OperatingSystemGroup() {
					Major = 6,
					Minor = 0,
					Platform = OS.PlatformType.X86,
					ShortName = "WinVista",
					Name = "Windows Vista 32-bit"
				});
			}
		}

		public static OperatingSystemGroup Win7X86 {
			get {
				return (new OperatingSystemGroup() {
					Major = 6,
					Minor = 1,
					Platform = OS.PlatformType.X86,
					ShortName = "Win7",
					Name = "Windows 7 32-bit"
				});
			}
		}

		public static OperatingSystemGroup Win7X64 {
			get {
				return (new OperatingSystemGroup() {
					Major = 6,
					Minor = 1,
					Platform = OS.PlatformType.X64,
					ShortName = "Win7(x64)",
					Name = "Windows 7 64-bit"
				});
			}
		}

		public static OperatingSystemGroup Win8X86 {
			get {
				return (new OperatingSystemGroup() {
					Major = 6,
					Minor = 2,
					Platform = OS.PlatformType.X86,
					ShortName = "Win8",
					Name = "Windows 8 32-bit"
				});
			}
		}

		public static OperatingSystemGroup Win8X64 {
			get {
				return (new OperatingSystemGroup() {
					Major = 6,
					Minor = 2,
					Platform = OS.PlatformType.X64,
					ShortName = "Win8(x64)",
					Name = "Windows 8 64-bit"
				});
			}
		}

		public static OperatingSystemGroup Win81X86 {
			get {
				return (new OperatingSystemGroup() {
					Major = 6,
					Minor = 3,
					Platform = OS.PlatformType.X86,
					ShortName = "Win8.1",
					Name = "Windows 8.1 32-bit"
				});
			}
		}

		public static OperatingSystemGroup Win81X64 {
			get {
				return (new OperatingSystemGroup() {
					Major = 6,
					Minor = 3,
					Platform = OS.PlatformType.X64,
					ShortName = "Win8.1(x64)",
					Name = "Windows 8.1 64-bit"
				});
			}
		}

		/// <summary>
		/// Platform is left out, so Win7X86 prints as "Windows 7 32-bit (6.1)" and Win7X64 differs
		/// only in its name text.
		/// </summary>
		public override string ToString() {
			return (String.Format("{0} ({1}.{2})", Name, Major, Minor));
		}

		/// <summary>
		/// Hashes the same four fields that Equals compares, so groups that are equal share a hash
		/// code; ShortName is ignored by both.
		/// </summary>
		public override int GetHashCode() {
			return (String.Format("{0}|{1}|{2}|{3}", Name, Major, Minor, Platform).GetHashCode());
		}

		/// <summary>
		/// Win8X86 and Win8X64 share Major 6 and Minor 2, so only Platform and Name keep them
		/// apart.
		/// </summary>
		public override bool Equals(object obj) {
			return ((obj is OperatingSystemGroup other) && (other.Name == Name) && (other.Major == Major) && (other.Minor == Minor) && (other.Platform == Platform));
		}

		/// <summary>
		/// Returns a fresh list on each call, ordered by version with the 32-bit entry before the
		/// 64-bit one where both exist.
		/// </summary>
		public static List<OperatingSystemGroup> GetAllOSGroups() {
			return (new List<OperatingSystemGroup>() {
				OperatingSystemGroup.WinXPX86,
				OperatingSystemGroup.WinVistaX86,
				OperatingSystemGroup.Win7X86,
				OperatingSystemGroup.Win7X64,
				OperatingSystemGroup.Win8X86,
				OperatingSystemGroup.Win8X64,
				OperatingSystemGroup.Win81X86,
				OperatingSystemGroup.Win81X64
			});
		}
	}
}
