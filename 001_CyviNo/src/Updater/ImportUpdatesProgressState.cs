namespace CyviNo.Updater
{
    /// <summary>
    /// Provides an enumeration of the possible import update operations.
    /// </summary>
    public enum ImportUpdatesProgressState
    {
        /// <summary>
        /// Zero means no import is running, which is also the enum's default value.
        /// </summary>
        Idle = 0,
        ScanningRepository,
        ExtractingFiles,
        MergingUdb,
        MergingFiles,
        CleaningUp
    }
}
