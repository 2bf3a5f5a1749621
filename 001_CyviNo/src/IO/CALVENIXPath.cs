using System;
using System.IO;

namespace CyviNo.IO
{
    /// <summary>
    /// The program's folders; each is created when first asked for.
    /// </summary>
    public static class CALVENIXPath
    {
        /// <summary>Shared data of all users: logs and the libraries Resources extracts.</summary>
        public static string ProgramData
        {
            get { return System.IO.Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CALVENIX")).FullName; }
        }

        /// <summary>The user's temporary folder for the program (mount folders and the like).</summary>
        public static string AppDataLocalTemp
        {
            get { return System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CALVENIX")).FullName; }
        }
    }
}
