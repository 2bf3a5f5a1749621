/*
 * Static helpers for host networking that share no state: the local fully qualified name, UNC
 * conversion of a drive path, MAC text formatting and choosing a network adapter. ConvertPathToUNC
 * calls GetLocalFQDN to build a path on this machine for fixed drives, and asks the Windows
 * networking API for the remote name of mapped drives.
 */
using CyviNo.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.IO;
using System.Management;

namespace CyviNo.Network
{
    public static class NetworkUtilities
    {
        public static string GetLocalFQDN()
        {
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();

            string fqdn = string.Empty;

            // Appends the domain only when the host name doesn't already end with it. With no
            // domain, DomainName is empty and the bare host name is used.
            if (!string.IsNullOrEmpty(domainName) && !hostName.EndsWith("." + domainName, StringComparison.OrdinalIgnoreCase))
            {
                fqdn = hostName + "." + domainName;
            }
            else
            {
                fqdn = hostName;
            }

            return fqdn;
        }

        /// <summary>
        /// Retrieves the UNC of a given path taking in consideration that it can correspond to a network drive or a remote machine local path.
        /// </summary>
        public static string ConvertPathToUNC(string path)
        {
            // Whitespace-only paths are rejected too, and paths already in \\server\share form are
            // returned unchanged below.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("The provided path is null or empty.");
            }

            if (path.StartsWith(@"\\"))
            {
                return path;
            }

            string uncPath = string.Empty;

            DriveInfo drive;
            try
            {
                // DriveInfo takes the drive from the path's root, so a path without a valid drive
                // root fails here and is rethrown with the path in the message.
                drive = new DriveInfo(path);
            }
            catch (Exception ex)
            {
                throw new Exception("Error retrieving information on the provided path: \"" + path + "\"", ex);
            }

            if(drive.DriveType == DriveType.CDRom || drive.DriveType == DriveType.Ram || drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.Unknown)
            {
                throw new Exception("The provided path drive type is not supported: " + drive.DriveType.ToString());
            }

            if (drive.DriveType == DriveType.Fixed)
            {
                // Strips the root and joins the rest to this host's name, so the first folder acts
                // as the share name: C:\Data\a.txt becomes \\host.example.com\Data\a.txt.
                uncPath = Path.Combine(@"\\" + GetLocalFQDN(), path.Replace(drive.RootDirectory.FullName, string.Empty));
            }

            if(drive.DriveType == DriveType.Network || drive.DriveType == DriveType.NoRootDirectory)
            {
                // The buffer's capacity is passed as the size that WNetGetConnection may fill.
                StringBuilder szUNCPath = new StringBuilder(MinWinDef.MAX_PATH);
                int bufferSize = szUNCPath.Capacity;
                // WNetGetConnection takes the device name without its trailing backslash, e.g.
                // "Z:", and writes the remote name such as \\server\share; success is judged by a
                // non-empty buffer, and errorCode only supplies the message.
                int errorCode = Mpr.WNetGetConnection(drive.RootDirectory.FullName.TrimEnd('\\'), szUNCPath, ref bufferSize);
                if (string.IsNullOrWhiteSpace(szUNCPath.ToString()))
                {
                    throw new Exception("Error retrieving network resource UNC for root path: \"" + drive.RootDirectory.FullName + "\", " + new Win32Exception(errorCode).Message);
                }
                // Z:\docs\a.txt on a drive mapped to \\server\share becomes
                // \\server\share\docs\a.txt.
                uncPath = Path.Combine((szUNCPath.ToString()), path.Replace(drive.RootDirectory.FullName, string.Empty));
            }

            return uncPath;
        }

        public static string MACAddressToString(PhysicalAddress physAddr)
        {
            if (physAddr == null)
            {
                return string.Empty;
            }

            // Only the first six bytes are formatted, so the address must have at least six: 00 1A
            // 2B 3C 4D 5E gives "00-1A-2B-3C-4D-5E".
            byte[] physAddrBytes = physAddr.GetAddressBytes();
            return string.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}",
                    physAddrBytes[0], physAddrBytes[1], physAddrBytes[2],
                    physAddrBytes[3], physAddrBytes[4], physAddrBytes[5]);
        }

        public static NetworkInterface GetMyEthernetInterface()
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            NetworkInterface bestEthernetCard = null;
            NetworkInterface bestWirelessCard = null;

            foreach (NetworkInterface nic in networkInterfaces)
            {
                // Descriptions containing "virtual" in any letter case are skipped, so virtual
                // adapters are not picked.
                if (!nic.Description.ToLower().Contains("virtual"))
                {
                    switch (nic.NetworkInterfaceType)
                    {
                        case NetworkInterfaceType.Ethernet:
                        case NetworkInterfaceType.FastEthernetT:
                        case NetworkInterfaceType.FastEthernetFx:
                        case NetworkInterfaceType.GigabitEthernet:
                            // Each later match overwrites the earlier one, so the last Ethernet or
                            // wireless adapter listed is kept.
                            bestEthernetCard = nic;
                            break;
                        case NetworkInterfaceType.Wireless80211:
                            bestWirelessCard = nic;
                            break;
                    }
                }
            }

            // Ethernet is preferred over wireless, whatever the adapter's operational status; null
            // when neither kind was found.
            if (bestEthernetCard != null)
                return bestEthernetCard;
            else if (bestWirelessCard != null)
                return bestWirelessCard;

            return null;
        }
    }
}
