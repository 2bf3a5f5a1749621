/*
 * Describes a file and its version, reading the version lazily from the file's version resource
 * when none has been set.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CyviNo.Updater
{
    public class UpdateInfo
    {
        private Version _Version = null;
        public Version Version
        {
            get
            {
                // If the file is missing or has no file version, the value stays null and the read
                // is tried again on the next get.
                if (_Version == null)
                    TrySetVersion();
                return _Version;
            }
            set
            {
                _Version = value;
            }
        }

        public string FilePath { get; set; }

        private void TrySetVersion()
        {
            if (File.Exists(FilePath))
            { 
                FileVersionInfo fv = FileVersionInfo.GetVersionInfo( FilePath );
                if (fv.FileVersion != null)
                    _Version = new Version( fv.FileVersion );
            }
        }
    }
}
