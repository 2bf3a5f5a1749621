/*
 * Parses a string such as "1.2.3" or "1.2.3:beta" into a Version and an optional release label.
 */
using System;
using System.Linq;

namespace CyviNo.Updater
{
    public class ReleaseVersion
    {
        public ReleaseVersion(Version version, string releaseLabel)
        {
            Version = version;
            ReleaseLabel = releaseLabel;
        }

        public Version Version { get; set; }
        public string ReleaseLabel { get; set; }

        public static ReleaseVersion Parse(string version)
        {
            // Empty pieces are dropped. "1.2.3:beta" gives Version 1.2.3 with label "beta", and
            // "1.2.3" gives an empty label. An empty string, or three or more pieces, leaves the
            // result null.
            string[] versions = version.Split(new string[] {":"}, StringSplitOptions.RemoveEmptyEntries);
            ReleaseVersion releaseVersion = null;

            if (versions != null)
            {
                if (versions.Count() == 1)
                    releaseVersion = new ReleaseVersion(new Version(versions[0]), string.Empty);
                else if (versions.Count() == 2)
                    releaseVersion = new ReleaseVersion(new Version(versions[0]), versions[1]);                    
            }

            return releaseVersion;
        }
    }
}
