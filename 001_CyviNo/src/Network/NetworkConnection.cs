using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using CyviNo.Win32;

namespace CyviNo.Network
{
    /// <summary>
    /// A connection to a UNC share with the given credentials, made through Mpr. It throws
    /// Win32Exception with the system's error when the share cannot be connected; Dispose cancels
    /// the connection.
    /// </summary>
    public class NetworkConnection : IDisposable
    {
        private readonly string networkName;

        public NetworkConnection(string networkName, string domainUser, string password)
        {
            this.networkName = networkName;
            var netResource = new Mpr.NETRESOURCE
            {
                dwType = Mpr.RESOURCETYPE_DISK,
                lpRemoteName = networkName
            };
            int result = Mpr.WNetAddConnection2(netResource, string.IsNullOrEmpty(password) ? null : password, string.IsNullOrEmpty(domainUser) ? null : domainUser, 0);
            if (result != 0)
                throw new Win32Exception(result);
        }

        public void Dispose()
        {
            Mpr.WNetCancelConnection2(networkName, 0, true);
        }
    }
}
