/*
 * Enumerates updater stages, numbered 0 to 9 in declaration order, so inserting a member shifts
 * the value of every later one.
 */
namespace CyviNo.Updater
{
    /// <summary>
    /// Denotes the current updater step.
    /// </summary>
    public enum UpdaterSteps
    {
        CheckingForSelfUpdater,
        DownloadingSelfUpdater,
        InstallingSelfUpdater,
        Restarting,
        CheckingForDriverUpdates,
        CheckingForSoftwareUpdates,
        DownloadingDriverUpdates,
        DownloadingSoftwareUpdates,
        InstallingDriverUpdates,
        InstallingSoftwareUpdates
    }
}
