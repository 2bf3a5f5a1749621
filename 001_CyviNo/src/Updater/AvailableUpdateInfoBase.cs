/*
 * Describes an update file that is available: where it is and which version it offers. The version
 * is a string in the base class and a typed value in the generic subclass.
 */
namespace CyviNo.Updater
{
    public class AvailableUpdateInfoBase
    {
        public AvailableUpdateInfoBase() { }
        public AvailableUpdateInfoBase(string fileName, string version)
        {
            FilePath = fileName;
            AvailableVersion = version;
        }

        public string FilePath { get; set; }

        public string AvailableVersion { get; set; }
    }

    public class AvailableUpdateInfoBase<TVersion> : AvailableUpdateInfoBase
    {
        public AvailableUpdateInfoBase() { }
        public AvailableUpdateInfoBase(string fileName, TVersion version)
        {
            FilePath = fileName;
            AvailableVersion = version;
        }
        /// <summary>
        /// Hides the base string property, so the generic constructors leave the base
        /// AvailableVersion null and code holding a base-typed reference reads that null.
        /// </summary>
        public new TVersion AvailableVersion { get; set; }
    }
}
