using System;
using System.Diagnostics;

namespace CyviNo.IO
{
    public static class File
    {
        /// <summary>
        /// The file's version resource, or null when the file is missing or has none.
        /// </summary>
        public static Version GetFileVersion(string path)
        {
            if (!System.IO.File.Exists(path)) return null;
            var info = FileVersionInfo.GetVersionInfo(path);
            if (string.IsNullOrEmpty(info.FileVersion)) return null;
            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }
    }
}
