namespace CyviNo.Updater
{
    /// <summary>
    /// Denotes a merge file type.
    /// </summary>
    public enum MergeFileType
    {
        /// <summary>
        /// Splits merge inputs into driver and executable ones, each as plain files or as a UDB.
        /// </summary>
        DriverFile,
        DriverUdb,
        ExeFile,
        ExeUdb
    }
}
