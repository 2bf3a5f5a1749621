/*
 * Prepares and carries out the file side of a CALVENIX 5 update. InitResource reads the license
 * key and repository path from BbRegistry, builds the temp folders under Program Files and takes
 * the info and download hosts from the update manager's settings, throwing at the first empty one;
 * the other methods read these fields, so it has to run first. GetExeVersion and GetExeUrl ask
 * UpdaterService about the exe for this product and license key. DownloadFromQueue fetches each
 * queued file with CRC checks and retries, and the move or copy helpers then place the results in
 * a repository folder, each reporting progress through OnUpdateProgress. CleanUp removes the
 * updates temp folder.
 */
using CyviNo.Configuration;
using CyviNo.Cryptography;
using CyviNo.Downloader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyviNo.Updater
{
    /// <summary>
    /// Represents the elements (files) to be updated
    /// </summary>
    public class Calvenix5UpdaterProviderBase : UpdaterProviderBase, IUpdaterProvider
    {
        /// <summary>
        /// Chooses the wording of the download progress message: DriverUpdate yields "driver" and
        /// both other values yield "software".
        /// </summary>
        public enum UpdateFileType
        {
            DriverUpdate,
            SoftwareUpdate,
            SelfUpdate
        }

        /// <summary>
        /// These fields are set by InitResource and read by the other members; they stay null until
        /// it runs.
        /// </summary>
        public BbRegistry _bbRegistry;
        protected string _licenseKey;
        protected string _packagePath;
        protected string _calvenixFolder;
        protected string _tempFolder;
        protected string _updatesTempFolder;
        protected string _infoHost;
        protected string _downloadmirror;

        #region IUpdaterProvider Members

        /// <summary>
        /// Throws with the given message when the value is null or empty, so InitResource stops at
        /// the first missing setting.
        /// </summary>
        protected void CheckIsNullOrEmpty(string str, string message)
        {
            if (string.IsNullOrEmpty(str))
            {
                throw new NullReferenceException(message);
            }
        }

        public override void InitResource(UpdaterResourceBase resource)
        {
            _bbRegistry = new BbRegistry();

            _licenseKey = _bbRegistry.LicenseKey;
            CheckIsNullOrEmpty(_licenseKey, "License key cannot be null");

            _packagePath = _bbRegistry.RepositoryPath;
            CheckIsNullOrEmpty(_packagePath, "Package path cannot be null");

            // Each folder path builds on the previous one: Program Files\CALVENIX, then temp
            // beneath it, then updates beneath that; CleanUp deletes only the last.
            _calvenixFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "CALVENIX");
            CheckIsNullOrEmpty(_calvenixFolder, "Package cannot be null");

            _tempFolder = Path.Combine(_calvenixFolder, "temp");
            CheckIsNullOrEmpty(_tempFolder, "temp folder cannot be null");

            _updatesTempFolder = Path.Combine(_tempFolder, "updates");
            CheckIsNullOrEmpty(_updatesTempFolder, "Updater temp folder cannot be null");

            // Host URLs come from the update manager's settings; an empty result stops
            // initialization here.
            _infoHost = UpdateManager.Instance.Settings.GetInfoHostURL();
            CheckIsNullOrEmpty(_infoHost, "Info host cannot be null");

            _downloadmirror = UpdateManager.Instance.Settings.GetDownloadHostURL();
            CheckIsNullOrEmpty(_downloadmirror, "Download host cannot be null");
        }

        public override void CleanUp(UpdaterResourceBase resource)
        {
            // Deletes the updates temp folder and everything in it, if present, before the base
            // cleanup runs; the path must already have been set by InitResource.
            DirectoryInfo di = new DirectoryInfo(_updatesTempFolder);
            if (di.Exists)
            {
                di.Delete(true);
            }

            base.CleanUp(resource);
        }

        #endregion

        protected UpdaterService.ProductType ProductType
        {
            get
            {
                return UpdaterService.ProductType.CALVENIX5;
            }
        }

        /// <summary>
        /// Asks UpdaterService for the exe version that matches the given version, passing this
        /// product type and the license key read during InitResource.
        /// </summary>
        protected string GetExeVersion(string myVersion)
        {
            string exeVersion = UpdaterService.Instance.GetUdbVersion(UpdaterService.UDBType.Exe, ProductType, myVersion, _licenseKey);

            return exeVersion;
        }

        protected Uri GetExeUrl(string softwareVersion)
        {
            // An empty version is rejected before any service call is made.
            if (string.IsNullOrEmpty(softwareVersion))
            {
                throw new ArgumentNullException("softwareVersion", "The exe dat format failed to find verion information.");
            }

            string exeUrlStr = UpdaterService.Instance.GetUdbUrl(UpdaterService.UDBType.Exe, UpdaterService.ProductType.CALVENIX5, softwareVersion, _licenseKey);
            // An empty URL from the service means no exe is available, and the caller gets null.
            if (string.IsNullOrEmpty(exeUrlStr))
            {
                return null;
            }

            Uri exeUrl = new Uri(exeUrlStr);
            exeUrl = new Uri(new Uri(_infoHost), exeUrl.PathAndQuery);

            return exeUrl;
        }

        /// <summary>
        /// Downloads the queued files one after another and returns their destination paths in
        /// queue order; a file that still fails its CRC check after the retries aborts the whole
        /// run with FailedToDownloadException.
        /// </summary>
        protected IList<string> DownloadFromQueue(IList<Downloader.Downloader> downloadQueue, UpdateFileType downloadType)
        {
            // Allows up to 5 re-downloads per file, so at most 6 attempts: after the sixth
            // mismatch retryCount is 5, which is no longer below retries, and the exception is
            // thrown.
            int retries = 5;
            IList<string> downloadedFileList = new List<string>(downloadQueue.Count());

            //Sum up the whole compressed length of all files.
            long totalFilesLength = downloadQueue.Sum(o => o.Resource.CompressedFileLength);

            // Bytes of the files already finished, used as the base of overall progress; it grows
            // by each file's compressed length, not by the bytes actually read.
            long alreadyDownloadedBytes = 0;
            foreach (var downloader in downloadQueue)
            {
                int retryCount = 0;
                bool needReDownload = false;
                EventHandler onProgressChanged = (s, e) =>
                {
                    Downloader.Downloader downloadingDownloader = (Downloader.Downloader)s;
                    // Progress spans the whole queue: with files of 100 and 200 bytes, 50 bytes
                    // into the second gives (100 + 50) / 300 = 0.5, shown as 50 percent.
                    double downloadProgress = (double)(alreadyDownloadedBytes + downloader.BytesRead) / (double)totalFilesLength;
                    OnUpdateProgress(UpdaterSteps.DownloadingDriverUpdates, downloadProgress * 100, string.Format("Downloading new {1} files ... {0:P}", downloadProgress, downloadType == UpdateFileType.DriverUpdate ? "driver" : "software"));
                };
                downloader.ProgressChanged += onProgressChanged;

                S3DownloadResource resource = (S3DownloadResource)downloader.Resource;

                do //retry while the downloaded file is damaged
                {
                    needReDownload = false;

                    // A destination file that already exists with the expected CRC is kept and not
                    // downloaded again; otherwise the file is fetched and checked again.
                    if (!File.Exists(downloader.DestinationFilePath) || BBCRC32.Hash(downloader.DestinationFilePath) != (uint)resource.CompressedCRC)
                    {
                        downloader.Start();
                        uint localCRC = BBCRC32.Hash(downloader.DestinationFilePath);
                        if (resource.CompressedCRC != localCRC)
                        {
                            //file is damaged, download it once again
                            string error = "CRC mismatch with the file. URL: " + resource.RemoteUrl.ToString();
                            if (retryCount < retries)
                            {
                                needReDownload = true;
                                retryCount++;
                            }
                            else
                            {
                                throw new FailedToDownloadException(error, resource.RemoteUrl.ToString());
                            }
                        }
                    }
                } while (needReDownload);

                // Reached only once the file has passed its CRC check, either after a download or
                // because it was already valid.
                alreadyDownloadedBytes += resource.CompressedFileLength;
                downloadedFileList.Add(downloader.DestinationFilePath);

                double copyProgress = (double)alreadyDownloadedBytes / (double)totalFilesLength;
                OnUpdateProgress(UpdaterSteps.DownloadingDriverUpdates, copyProgress * 100, string.Format("Downloading new {1} files ... {0:P}", copyProgress, downloadType == UpdateFileType.DriverUpdate ? "driver" : "software"));

                // Each downloader is disposed once its file is done.
                downloader.Dispose();
            }

            return downloadedFileList.ToList();
        }

        /// <summary>
        /// Moves each downloaded file into the repository by replacing every occurrence of
        /// downloadFolder in its path with repositoryFolder, so the layout below the download
        /// folder is kept.
        /// </summary>
        protected void MoveDownloadedFilesToRepository(IList<string> downloadedFileList, string downloadFolder, string repositoryFolder)
        {
            int countDownloadedFiles = downloadedFileList.Count();

            for (int i = 0; i < countDownloadedFiles; i++)
            {
                string downloadedFileFullPath = downloadedFileList[i];
                // Progress is i / count, reported after each file, so with 4 files it reads 0, 25,
                // 50 and 75 percent and does not reach 100 here.
                double copyProgress = (double)i / (double)countDownloadedFiles;

                string destinationFileFullPath = downloadedFileFullPath.Replace(downloadFolder, repositoryFolder);

                TryMoveFile(downloadedFileFullPath, destinationFileFullPath);
                OnUpdateProgress(UpdaterSteps.InstallingDriverUpdates, copyProgress * 100, string.Format("Moving files to CALVENIX repository folder ... {0:P}", copyProgress));
            }
        }

        /// <summary>
        /// Copies instead of moving, so the downloads stay in place; an existing destination file
        /// is kept unless forceOverWrite is set.
        /// </summary>
        protected void CopyDownloadedFilesToRepository(IList<string> downloadedFileList, string downloadFolder, string repositoryFolder, bool forceOverWrite)
        {
            int countDownloadedFiles = downloadedFileList.Count();
            for (int i = 0; i < countDownloadedFiles; i++)
            {
                string downloadedFileFullPath = downloadedFileList[i];
                double copyProgress = (double)i / (double)countDownloadedFiles;

                string destinationFileFullPath = downloadedFileFullPath.Replace(downloadFolder, repositoryFolder);
                //here we should only copy if destination file does not exist.
                if (!File.Exists(destinationFileFullPath) || forceOverWrite)
                {
                    // Creates any missing parent folders of the destination first, since File.Copy
                    // does not create them.
                    string dFolder = Path.GetDirectoryName(destinationFileFullPath);
                    if (!Directory.Exists(dFolder))
                    {
                        Directory.CreateDirectory(dFolder);
                    }
                    // The overwrite flag matters only when the destination already exists, which
                    // is the forced case.
                    File.Copy(downloadedFileFullPath, destinationFileFullPath, forceOverWrite);
                }
                OnUpdateProgress(UpdaterSteps.InstallingDriverUpdates, copyProgress * 100, string.Format("Copying files to CALVENIX repository folder ... {0:P}", copyProgress));
            }
        }
    }
}
