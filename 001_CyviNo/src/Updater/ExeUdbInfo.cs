/*
 * Pairs an executable update file path with its version, given as a Version, a string or a major
 * and minor pair.
 */
using System;

namespace CyviNo.Updater
{
    public class ExeUdbInfo
    {
        public ExeUdbInfo(string filePath, Version v)
        {
            FilePath = filePath;
            Version = v;
        }

        /// <summary>
        /// The Version string parse throws on null, on malformed text, or when there are fewer than
        /// two parts.
        /// </summary>
        public ExeUdbInfo(string filePath, string versionStr)
            : this(filePath, new Version(versionStr))
        { }

        public ExeUdbInfo(string filePath, int major, int minor)
            : this(filePath, new Version(major, minor))
        { }

        public string FilePath
        {
            get;
            set;
        }

        public Version Version
        {
            get;
            set;
        }
    }
}
