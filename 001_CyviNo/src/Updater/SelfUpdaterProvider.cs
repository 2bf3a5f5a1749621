/*
 * Checks the update server for a newer build of the running updater executable, downloads it to a
 * temporary folder, then moves it into a folder named for its version and launches it.
 * CheckForUpdates and DownloadUpdateFiles both compare against the version in the resource's
 * UpdateInfo, and they record a result in AvailableInfo only when the server's or the file's
 * version is higher. ApplyUpdates relies on the path that DownloadUpdateFiles stored there.
 * InitResource must run first so the executable's file name is known.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CyviNo.Downloader;
using System.Diagnostics;

namespace CyviNo.Updater
{
    public class SelfUpdaterProvider : Calvenix5UpdaterProviderBase, IUpdaterProvider
    {
        public SelfUpdaterProvider()
            : base()
        {

        }

        public string UpdaterFileName { get; set; }
        public string ExePath { get; set; }

        public override void InitResource(UpdaterResourceBase resource)
        {
            base.InitResource(resource);
            // The downloaded updater is stored and later installed under the same file name as the
            // running executable.
            ExePath = Application.ExecutablePath;
            UpdaterFileName = Path.GetFileName(ExePath);
        }

        public override void CheckForUpdates(UpdaterResourceBase resource)
        {
            this.VerifyResourceType<SelfUpdaterResource>(resource);
            // AvailableInfo is cleared first so a failed or non-newer check leaves no stale
            // result. A newer version is recorded with an empty file path, since nothing has been
            // downloaded yet.
            resource.AvailableInfo = null;

            Version currentVersion = (resource as SelfUpdaterResource).UpdateInfo.Version;
            OnUpdateProgress(UpdaterSteps.CheckingForSelfUpdater, 0, "Contacting update server for updater version...");

            string version = UpdaterService.Instance.GetUpdaterVersion(
                                UpdaterService.ProductType.CALVENIX5,
                                currentVersion.ToString());

            if (!String.IsNullOrEmpty(version))
            {
                if (new Version(version) > currentVersion)
                {
                    AvailableUpdateInfoBase ai = new AvailableUpdateInfoBase(String.Empty, version);
                    resource.AvailableInfo = ai;
                }                
            }
        }

        public override void DownloadUpdateFiles(UpdaterResourceBase resource)
        {
            SelfUpdaterResource selfUpdateResource = this.VerifyResourceType<SelfUpdaterResource>(resource);
            resource.AvailableInfo = null;

            string url = UpdaterService.Instance.GetUpdaterUrl(UpdaterService.ProductType.CALVENIX5, selfUpdateResource.UpdateInfo.Version.ToString());
            // With no URL the method returns with AvailableInfo still null.
            if (String.IsNullOrEmpty(url))
                return;
            Uri updaterUrl = new Uri(url);
            String filePath = Path.Combine(_updatesTempFolder, "updater\\" + this.UpdaterFileName);

            using (Downloader.Downloader dl = new Downloader.Downloader(new S3DownloadResource(
                    updaterUrl, _licenseKey, UpdaterService.Instance), filePath))
            {
                dl.Start();
            }


            // The decision uses the version stamped in the downloaded file rather than the
            // server's reply. Only a higher file version stores the path for ApplyUpdates.
            FileVersionInfo fvInfo = FileVersionInfo.GetVersionInfo(filePath);
                            
            if (selfUpdateResource.UpdateInfo.Version < new Version(fvInfo.FileVersion))
            {
                AvailableUpdateInfoBase ai = new AvailableUpdateInfoBase(filePath, fvInfo.FileVersion);
                selfUpdateResource.AvailableInfo = ai;
            }
        }


        public override void ApplyUpdates(UpdaterResourceBase resource)
        {
            SelfUpdaterResource selfUpdateResource = this.VerifyResourceType<SelfUpdaterResource>(resource);
            String fileName = selfUpdateResource.AvailableInfo.FilePath;
            if (!File.Exists(selfUpdateResource.AvailableInfo.FilePath))
                throw new FileNotFoundException("Downloaded updater file missing.", fileName);

            string copyTo = Path.Combine(_calvenixFolder,  "updater\\" + selfUpdateResource.AvailableInfo.AvailableVersion + "\\" + UpdaterFileName);            
            this.TryMoveFile(fileName, copyTo);

            // Saving the new path lets StartUpdater launch this copy later.
            UpdateManager.Instance.Settings.UpdaterPath = copyTo;
            UpdateManager.Instance.Settings.Save();
            UpdateManager.Instance.Settings.SetLastUpdate(DateTime.Now, CyviNo.Configuration.LastUpdateStatus.NewUpdaterRestarted);

            Process.Start(copyTo);            
        }
    }
}
