/*
 * Holds the result of an update check and the provider that produced it.
 */
namespace CyviNo.Updater
{
    public class UpdaterResourceBase
    {
        public UpdaterResourceBase() {}

        public AvailableUpdateInfoBase AvailableInfo { get; set; }

        /// <summary>
        /// An update counts as available exactly when AvailableInfo has been set.
        /// </summary>
        public bool IsUpdateAvailable { get { return AvailableInfo != null; } }

        public IUpdaterProvider Provider { get; set; }

    }
}
