using System;
using System.IO;
using CyviNo.IO;
using Microsoft.Dism;

namespace CALVENIX.Classes
{
    public static class CALVENIX
    {
        /// <summary>
        /// Unmounts (discarding changes) whatever a WinPE Boot+ run left mounted in its WIM&lt;n&gt;
        /// folders under the local temp folder, and deletes those folders.
        /// </summary>
        public static void CleanupMountpoints()
        {
            foreach (var wimDI in new DirectoryInfo(CALVENIXPath.AppDataLocalTemp).GetDirectories("WIM*"))
            {
                string mount = Path.Combine(wimDI.FullName, "Mount");
                if (System.IO.Directory.Exists(mount))
                {
                    try { DismApi.UnmountImage(mount, false, null); }
                    catch (DismException) { } // not mounted
                }
                try { wimDI.Delete(true); }
                catch (Exception ex)
                {
                    Controller.Instance.Log?.Write(CyviNo.Log.TextLog2.LogLevels.WARNING, $"Unable to remove the temporary folder \"{wimDI.FullName}\": {ex.Message}");
                }
            }
        }
    }
}
