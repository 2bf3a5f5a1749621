using System.Collections.Generic;
using System.IO;

namespace CyviNo.Log
{
    /// <summary>
    /// A plain text log file: lines are appended to LogPath, whose folder is created when missing.
    /// Without a LogPath nothing is written.
    /// </summary>
    public class TextLog
    {
        public string LogPath { get; set; }
        public string LogTitle { get; set; }

        protected void AppendLines(IEnumerable<string> lines)
        {
            if (string.IsNullOrEmpty(LogPath)) return;
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LogPath)));
            System.IO.File.AppendAllLines(LogPath, lines);
        }
    }
}
