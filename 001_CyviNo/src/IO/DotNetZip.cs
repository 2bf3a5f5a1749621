using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using CyviNo.Delegates;
using Ionic.Zip;

namespace CyviNo.IO
{
    /// <summary>
    /// Zip extraction through the DotNetZip package.
    /// </summary>
    public static class DotNetZip
    {
        /// <summary>
        /// Extracts every entry of archive into destination, overwriting, several entries at a time
        /// (each worker reads the archive through its own ZipFile). A wrong password throws
        /// Ionic.Zip.BadPasswordException; a cancelled token throws OperationCanceledException.
        /// </summary>
        public static void ParallelExtract(string archive, string destination, string password, CancellationToken token, ProgressReportDelegate progress)
        {
            string[] entryNames;
            using (var zip = ZipFile.Read(archive))
                entryNames = zip.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).ToArray();

            long done = 0;
            progress?.Invoke(0, entryNames.Length, false, $"Extracting {System.IO.Path.GetFileName(archive)}...");
            try
            {
                Parallel.ForEach(entryNames, new ParallelOptions { CancellationToken = token },
                    () => ZipFile.Read(archive),
                    (name, state, zip) =>
                    {
                        token.ThrowIfCancellationRequested();
                        var entry = zip[name];
                        if (string.IsNullOrEmpty(password)) entry.Extract(destination, ExtractExistingFileAction.OverwriteSilently);
                        else entry.ExtractWithPassword(destination, ExtractExistingFileAction.OverwriteSilently, password);
                        long current = Interlocked.Increment(ref done);
                        progress?.Invoke(current, entryNames.Length, false, $"Extracting {System.IO.Path.GetFileName(archive)}: {UI.Misc.FormatProgress(current, entryNames.Length)}");
                        return zip;
                    },
                    zip => zip.Dispose());
            }
            catch (AggregateException ex)
            {
                ExceptionDispatchInfo.Capture(ex.Flatten().InnerExceptions[0]).Throw();
            }
        }
    }
}
