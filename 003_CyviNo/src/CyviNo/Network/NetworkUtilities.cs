namespace CyviNo.Network
{
	using System;
	using System.IO;
	using System.ComponentModel;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Text;
	using Win32;

	public static class NetworkUtilities
	{
		/// <summary>
		/// Gets the fully qualified domain name for the local computer, uses the IPGlobalProperties class to retrieve the attached domain name.
		/// </summary>
		public static string GetLocalFQDN()
		{
			string domainSuffix = IPGlobalProperties.GetIPGlobalProperties().DomainName;
			string shortName = Dns.GetHostName();
			string fqdn = string.Empty;

			// Contains is a substring check, so a host name that already includes the suffix is
			// left as it is. An empty domain suffix always matches, and the short name is returned
			// unchanged.
			if(!shortName.Contains(domainSuffix)) fqdn = shortName + "." + domainSuffix;
			else fqdn = shortName;

			return fqdn;
		}

		/// <summary>
		/// Converts a local path that is mapped to a network drive to it's respective UNC path.
		/// </summary>
		/// <param name="path">A local path that is mapped to a network drive.</param>
		public static string ConvertPathToUNC(string path)
		{
			if(string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException("The provided path is null or empty.");

			// A path that is already UNC is returned unchanged.
			if(path.StartsWith(@"\\")) return path;

			string networkPath = string.Empty;
			DriveInfo drive;

			try {
				drive = new DriveInfo(path);
			} catch(Exception ex) {
				throw new Exception("Error retrieving information on the provided path: \"" + path + "\"", ex);
			}

			if(drive.DriveType == DriveType.CDRom || drive.DriveType == DriveType.Ram || drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.Unknown) {
				throw new Exception("The provided path drive type is not supported: " + drive.DriveType.ToString());
			}

			// Build full UNC for local path
			if(drive.DriveType == DriveType.Fixed) {
				// The drive root is removed, so C:\Data\x becomes \\host.domain\Data\x. The result
				// assumes the folder is shared under that name.
				networkPath = Path.Combine(@"\\" + NetworkUtilities.GetLocalFQDN(), path.Replace(drive.RootDirectory.FullName, string.Empty));
			}

			// Retrieve the network path from the host service WNetGetConnection function
			if(drive.DriveType == DriveType.Network || drive.DriveType == DriveType.NoRootDirectory) {
				StringBuilder sb = new StringBuilder(MinWinDef.MAX_PATH);
				int bufferSize = sb.Capacity;
				// WNetGetConnection expects a drive name without a trailing backslash, such as
				// "Z:". The buffer starts at MAX_PATH characters.
				int ret = Mpr.WNetGetConnection(drive.RootDirectory.FullName.TrimEnd('\\'), sb, ref bufferSize);

				// Failure is judged by an empty buffer, not by the return code; the code is only
				// used to build the error message.
				if(string.IsNullOrWhiteSpace(sb.ToString()))
					throw new Exception("Error retrieving network resource UNC for root path: \"" + drive.RootDirectory.FullName + "\", " + new Win32Exception(ret).Message);

				networkPath = Path.Combine(sb.ToString() ?? "", path.Replace(drive.RootDirectory.FullName, string.Empty));
			}

			return networkPath;
		}

		/// <summary>
		/// Converts a physical address to a string containing it's hex value, delimited by dashes. Returns an empty string if the parameter is null.
		/// </summary>
		/// <param name="physAddr">A valid PhysicalAddress type.</param>
		public static string MACAddressToString(PhysicalAddress physAddr)
		{
			if(physAddr == null) return string.Empty;
			byte[] macHex = physAddr.GetAddressBytes();
			// Exactly six bytes are formatted, for example 00-1A-2B-3C-4D-5E. A shorter address
			// throws IndexOutOfRangeException, and extra bytes are dropped.
			return string.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", macHex[0], macHex[1], macHex[2], macHex[3], macHex[4], macHex[5]);
		}

		/// <summary>
		/// Gets the best NetworkInterface object for an Ethernet NIC on the device. If no NIC is available a WLAN adapter is returned.
		/// </summary>
		public static NetworkInterface GetMyEthernetInterface()
		{
			NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			NetworkInterface ethernet = null;
			NetworkInterface wireless = null;

			foreach(NetworkInterface networkInterface in networkInterfaces) {
				// Do not choose any network cards that have virtual in the name of the Description value (Device Name)
				if(networkInterface.Description.ToLower().Contains("virtual")) {
					continue;
				}

				switch(networkInterface.NetworkInterfaceType) {
					case NetworkInterfaceType.Ethernet:
					case NetworkInterfaceType.FastEthernetT:
					case NetworkInterfaceType.FastEthernetFx:
					case NetworkInterfaceType.GigabitEthernet:
						// Each match overwrites the previous one, so the last qualifying adapter
						// in enumeration order wins. Link status is not checked.
						ethernet = networkInterface;
						break;
					case NetworkInterfaceType.Wireless80211:
						wireless = networkInterface;
						break;
				}
			}

			// Ethernet always wins over wireless, and null is returned when neither kind is found.
			if(ethernet != null) return ethernet;
			else if(wireless != null) return wireless;
			else return null;
		}
	}
}
