using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyviNo.Azure;
using CyviNo.Cryptography;
using CyviNo.Dat;
using CyviNo.Enumerations;
using CyviNo.Log;
using CyviNo.UI;
using Microsoft.WindowsAzure.Storage.Blob;

namespace CyviNo.Repository
{
    public partial class RepositoryManager2
    {
        /// <summary>
        /// Updates each repository from blob storage as its Settings.Updates say: newer components
        /// (uiuprep.exe), a newer driver database, then the driver files the newest database lists
        /// and the repository lacks. A repository that fails is reported and the next one goes on;
        /// a cancelled token throws OperationCanceledException.
        /// </summary>
        public void Update(List<Repository> repositories, CancellationToken token)
        {
            // The container addresses come from the settings, where they are set.
            if (!string.IsNullOrEmpty(BbRegistry?.BlobSAS_CALVENIX)) CALVENIXBlobManager.SAS_CALVENIX = BbRegistry.BlobSAS_CALVENIX;
            if (!string.IsNullOrEmpty(BbRegistry?.BlobSAS_DRIVERUDBS)) CALVENIXBlobManager.SAS_DRIVERUDBS = BbRegistry.BlobSAS_DRIVERUDBS;
            if (!string.IsNullOrEmpty(BbRegistry?.BlobSAS_DRIVERFILES)) CALVENIXBlobManager.SAS_DRIVERFILES = BbRegistry.BlobSAS_DRIVERFILES;
            if (!string.IsNullOrEmpty(BbRegistry?.BlobSAS_PUBLIC)) CALVENIXBlobManager.SAS_PUBLIC = BbRegistry.BlobSAS_PUBLIC;

            foreach (Repository repository in repositories)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    Update(repository, token);
                    ReportProgress(0, 0, false, $"Updating Repository '{repository.Label}' complete.");
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    ReportProgress(0, 0, false, $"Error updating Repository '{repository.Label}': {ex.Message}");
                    Log?.Write(TextLog2.LogLevels.ERROR, $"Error updating Repository '{repository.Label}' (\"{repository.Path}\"):");
                    Log?.Write(ex);
                }
                finally
                {
                    NotifyPropertyChanged("Repositories");
                }
            }
        }

        private void Update(Repository repository, CancellationToken token)
        {
            Log?.WriteSectionHeader($"Updating Repository '{repository.Label}' (\"{repository.Path}\"):");
            try
            {
                var updates = repository.Settings.Updates;
                // Test takes what is in testing (Beta) as well as what is released (Stable).
                ReleaseChannels channel = updates.ReleaseChannel == Settings.Updating.ReleaseChannels.Test ? ReleaseChannels.Beta : ReleaseChannels.Stable;

                if (updates.Components)
                {
                    ReportProgress(0, 0, true, $"Updating Repository '{repository.Label}': checking components...");
                    UpdateComponent(repository, repository.UIUBM.CALVENIXPrep_AMD64_GetLatestBlob(channel), repository.FileInfo_CALVENIXPrep_AMD64, repository.FileInfo_CALVENIXPrep_Components_AMD64);
                    token.ThrowIfCancellationRequested();
                    UpdateComponent(repository, repository.UIUBM.CALVENIXPrep_X86_GetLatestBlob(channel), repository.FileInfo_CALVENIXPrep_X86, repository.FileInfo_CALVENIXPrep_Components_X86);
                    token.ThrowIfCancellationRequested();
                }

                if (updates.Database)
                {
                    UpdateDatabase(repository, channel, token);
                    UpdateDriverFiles(repository, updates.CRCValidation, token);
                }
            }
            finally
            {
                Log?.WriteSectionEnd();
            }
        }

        /// <summary>
        /// Replaces each copy of a component whose version is older than the blob's (or unknown).
        /// </summary>
        private void UpdateComponent(Repository repository, CloudBlockBlob blob, params FileInfo[] copies)
        {
            if (blob == null) return;
            Version latest = repository.UIUBM.GetBlobVersion(blob);
            foreach (FileInfo copy in copies)
            {
                Version current = CyviNo.IO.File.GetFileVersion(copy.FullName);
                if (current != null && (latest == null || latest <= current)) continue;
                ReportProgress(0, 0, true, $"Updating Repository '{repository.Label}': downloading {blob.Name} ({latest})...");
                blob.DownloadToFile(copy.FullName, FileMode.Create);
                Log?.Write($"Updated \"{copy.FullName}\" from {current?.ToString() ?? "none"} to {latest}.");
            }
        }

        /// <summary>
        /// Downloads the latest driver database when it is newer than the newest one there.
        /// </summary>
        private void UpdateDatabase(Repository repository, ReleaseChannels channel, CancellationToken token)
        {
            ReportProgress(0, 0, true, $"Updating Repository '{repository.Label}': checking the driver database...");
            CloudBlockBlob blob = repository.UIUBM.UDB_GetLatestBlob(channel);
            if (blob == null) return;
            Version latest = repository.UIUBM.GetBlobVersion(blob);
            // Databases is sorted newest first.
            Version newest = repository.Databases.FirstOrDefault()?.Version;
            if (newest != null && (latest == null || latest <= newest)) return;

            string name = blob.Name.Substring(blob.Name.LastIndexOf('/') + 1);
            ReportProgress(0, 0, true, $"Updating Repository '{repository.Label}': downloading the driver database {name} ({latest})...");
            blob.DownloadToFile(Path.Combine(repository.DirectoryInfo_Repository.FullName, name), FileMode.Create);
            Log?.Write($"Downloaded the driver database \"{name}\" ({latest}).");
            token.ThrowIfCancellationRequested();
            repository.Analyze_Databases_Metadata();
        }

        /// <summary>
        /// Downloads the driver files the newest database lists and the repository lacks, checked
        /// with their CRC where crcValidation is on; a file that does not match is not kept.
        /// </summary>
        private void UpdateDriverFiles(Repository repository, bool crcValidation, CancellationToken token)
        {
            Database newest = repository.Databases.FirstOrDefault();
            if (newest == null) return;
            ICollection<UdbRow> rows;
            using (var udb = new DriverUdb(newest.FileInfo.FullName, string.Empty, false))
                rows = udb.GetFileRows() ?? new List<UdbRow>();

            string root = repository.DirectoryInfo_Root.FullName;
            var missing = rows.Select(row => new { row, target = Path.Combine(root, row.PathFromRepositoryRoot.Replace('\\', Path.DirectorySeparatorChar)) })
                .Where(file => !System.IO.File.Exists(file.target)).ToList();
            repository.UIUBM.InitializeContainerBySharedAccountSignature(CALVENIXBlobManager.SAS_DRIVERFILES);
            CloudBlobContainer container = repository.UIUBM.Container;

            int count = 0, failed = 0;
            var options = new ParallelOptions { CancellationToken = token, MaxDegreeOfParallelism = (BbRegistry?.Multithreaded ?? true) ? -1 : 1 };
            Parallel.ForEach(missing, options, file =>
            {
                UdbRow row = file.row;
                string target = file.target;
                string download = target + ".download";
                try
                {
                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(target));
                    container.GetBlockBlobReference(row.PathFromRepositoryRoot.Replace('\\', '/')).DownloadToFile(download, FileMode.Create);
                    if (crcValidation && BBCRC32.Hash(download) != (uint)row.Crc)
                    {
                        System.IO.File.Delete(download);
                        Interlocked.Increment(ref failed);
                        ReportProgress(0, 0, false, $"Updating Repository '{repository.Label}': CRC mismatch, not kept: {row.PathFromRepositoryRoot}");
                        Log?.Write(TextLog2.LogLevels.ERROR, $"CRC mismatch, driver file not kept: \"{target}\"");
                        return;
                    }
                    System.IO.File.Move(download, target);
                }
                catch (Exception ex)
                {
                    if (System.IO.File.Exists(download)) System.IO.File.Delete(download);
                    Interlocked.Increment(ref failed);
                    Log?.Write(TextLog2.LogLevels.ERROR, $"Error downloading driver file \"{row.PathFromRepositoryRoot}\": {ex.Message}");
                }
                long done = Interlocked.Increment(ref count);
                ReportProgress(done, missing.Count, false, $"Updating Repository '{repository.Label}': downloading driver files... {Misc.FormatProgress(done, missing.Count)}");
            });
            if (failed > 0)
                ReportProgress(0, 0, false, $"Updating Repository '{repository.Label}': {failed:n0} driver file(s) could not be updated.");
        }
    }
}
