/*
 * Describes one merge of a source into a destination, with its file type and two flags for
 * overwriting and removing the source.
 */
namespace CyviNo.Updater
{
    public class MergeImport
    {
        /// <summary>
        /// Defaults to no forced overwrite and to removing the source when the merge is done.
        /// </summary>
        public MergeImport(string source, string destination, MergeFileType mergeFileType)
            : this(source, destination, mergeFileType, false, true)
        {
        }

        public MergeImport(string source, string destination, MergeFileType mergeFileType, bool forceOverwrite, bool cleanupSource)
        {
            Source = source;
            Destination = destination;
            MergeFileType = mergeFileType;
            ForceOverwrite = forceOverwrite;
            RemoveSourceWhenDone = cleanupSource;
        }

        public string Source { get; set; }

        public string Destination { get; set; }

        public MergeFileType MergeFileType { get; set; }

        public bool ForceOverwrite { get; set; }

        public bool RemoveSourceWhenDone { get; set; }
    }
}
