/*
 * Holds the state of a driver update: the driver database info, the target folder, and the list of
 * downloaded files. It also declares the two exceptions raised for a wrong product type or a
 * missing driver version.
 */
using System;
using System.Collections.Generic;

namespace CyviNo.Updater
{
    public class DriversUpdaterResource : UpdaterResourceBase
    {
        public DriversUpdaterResource()
        {

            // The list starts empty rather than null, so callers can add downloaded files
            // directly.
            FilesDownloaded = new List<string>();
        }

        public DriverUDBInfo UdbInfo { get; set; }

        public string UpdateFolder { get; set; }

        public IList<string> FilesDownloaded { get; set; }
    }

    public class DriverUDBInfo
    {
        /// <summary>
        /// A Version built from major and minor alone has Build and Revision of -1. Negative parts
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public DriverUDBInfo(string filePath, string releaseLabel, int major, int minor)
            : this(filePath, releaseLabel, new System.Version(major, minor))
        { }

        public DriverUDBInfo(string filePath, string releaseLabel, System.Version v)
        {
            FilePath = filePath;
            ReleaseLabel = releaseLabel;
            Version = v;
        }

        public string FilePath
        {
            get;
            set;
        }

        public string ReleaseLabel
        {
            get;
            set;
        }

        public System.Version Version
        {
            get;
            set;
        }
    }

    public class InvalidProductTypeException : System.Exception
    {
        public InvalidProductTypeException(string message) : base(message) { }
    }

    public class DATMissingDriverVersionException : System.Exception
    {
        public DATMissingDriverVersionException(string message) : base(message) { }
    }
}
