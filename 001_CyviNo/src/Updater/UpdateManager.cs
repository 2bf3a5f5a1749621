/*
 * Runs the application's update workflow as a process-wide singleton. It covers a check and
 * install for the updater itself, plus a batch of other updaters that are checked, downloaded and
 * applied together. Each public Async method starts its work on a new background thread, and the
 * outcome comes back through events, which therefore fire on that worker thread. The install steps
 * expect the matching check to have run first, because they act on the updater or resource state
 * that the check filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CyviNo.CyviNoPackage;

namespace CyviNo.Updater
{
    public class UpdateManager
    {   
        /// <summary>
        /// Loaded from storage when the singleton is built; UpdaterService also reads its services
        /// host from here.
        /// </summary>
        public UpdaterSettings Settings;
        private static UpdateManager _Instance;
        /// <summary>
        /// Created afresh by each self-update check and reused by InstallSelfUpdate.
        /// </summary>
        private Updater _SelfUpdater; 

        static UpdateManager()
        {
            _Instance = new UpdateManager();
        }

        private UpdateManager()
        {
            UpdaterBatchList = new List<Updater>();                        
            Settings = new UpdaterSettings();            
            Settings.Load();
        }

        /// <summary>
        /// Shared by every Async method. Each call replaces it, so IsBusy only reflects the most
        /// recently started operation.
        /// </summary>
        private Thread MainThread { get; set; }
        public bool IsBusy { get { return MainThread != null && MainThread.IsAlive; }}
        public static UpdateManager Instance { get { return _Instance; } }
        public bool IsSelfUpdateAvailable { get 
            { 
                return (_SelfUpdater != null && _SelfUpdater.Resource.IsUpdateAvailable ); 
            }
        }
        public Updater SelfUpdater { get { return _SelfUpdater; } }

        #region Update
        #region Self Update Checking
        private void CheckForSelfUpdate()
        {
            try
            {
                OnProgressChanged(UpdaterSteps.CheckingForSelfUpdater, 0, "Waiting for updates server to process request...");

                SelfUpdaterResource resource = new SelfUpdaterResource();
                // Pointing UpdateInfo at the running executable makes its Version come from that
                // file's version resource.
                resource.UpdateInfo.FilePath = Application.ExecutablePath;
                bool updateAvailable;
                lock ((_SelfUpdater = new Updater<SelfUpdaterResource>(resource)))
                {
                    updateAvailable = _SelfUpdater.CheckForUpdates();
                }
                OnCheckForSelfUpdateComplete(updateAvailable);
            }
            catch (Exception e)
            {
                OnCheckForSelfUpdateComplete(e);
            }
        }

        public void CheckForSelfUpdateAsync()
        {
            MainThread = new Thread(new ThreadStart(CheckForSelfUpdate));
            MainThread.Start();
        }
        #endregion 

        #region UpdatesChecking

        private void CheckForUpdates()
        {
            // The check time is recorded before any updater runs, so it is stored even when a
            // check throws.
            this.Settings.SetLastUpdate( DateTime.Now );

            bool hasAnyUpdates = false; 
            try
            {
                // Every updater is checked and the results are ORed. An exception from any one of
                // them stops the loop and is reported instead of a result.
                foreach (Updater updater in UpdaterBatchList)
                {
                    bool hasUpdates = updater.CheckForUpdates();
                    hasAnyUpdates |= hasUpdates;
                }
                OnCheckForUpdatesComplete(hasAnyUpdates);
            }
            catch (Exception e)
            {
                OnCheckForUpdatesComplete(e);
            }
        }

        public void CheckForUpdateAsync()
        {
            MainThread = new Thread(new ThreadStart(CheckForUpdates));
            MainThread.Start();
        }
        #endregion
               
        #region Install Update
        /// <summary>
        /// Unlike QueueUpdatesCheck, this also subscribes to the updater's progress so it is
        /// relayed through ProgressChanaged.
        /// </summary>
        public void AddUpdater(Updater updater)
        {
            UpdaterBatchList.Add(updater);
            updater.UpdateProgress += new EventHandler<UpdaterArgs>(updater_DownloadProgress);
        }

        void updater_DownloadProgress(object sender, UpdaterArgs e)
        {
            OnProgressChanged(e);
        }

        public void InstallSelfUpdate()
        { 
            try
            {
                // Needs a prior self-update check. If _SelfUpdater is still null, the lock throws
                // and the exception is reported through InstallSelfUpdateComplete.
                lock (_SelfUpdater)
                {
                    OnProgressChanged(UpdaterSteps.DownloadingSelfUpdater, 0, "Downloading new updater...");
                    _SelfUpdater.DownloadAvailable();

                    // Fixed pauses of one and two seconds separate the download, the "applying"
                    // progress message and the apply step.
                    Thread.Sleep(1000);

                    OnProgressChanged(UpdaterSteps.InstallingSelfUpdater, 0, "Applying new updates...");
                    Thread.Sleep(2000);

                    _SelfUpdater.ApplyUpdates();

                    
                }

                // Success is reported with restart set, since ApplyUpdates has already launched
                // the new updater.
                OnInstallSelfUpdateComplete(true);
            }
            catch (Exception e)
            {
                OnInstallSelfUpdateComplete(e);
            }
        }

        public void InstallSelfUpdateAsync()
        {
            MainThread = new Thread(new ThreadStart(InstallSelfUpdate));
            MainThread.Start();
        }
        private void InstallUpdates()
        {
            try
            {
                // Only updaters whose check found an update take part.
                IList<Updater> updaters = GetUpdatersWithUpdatesFromBatch();


                // Every download finishes before any apply starts, so a failed download throws
                // before anything is installed.
                foreach (Updater updater in updaters)
                    updater.DownloadAvailable();

                foreach (Updater updater in updaters)
                    updater.ApplyUpdates();
            
                // Success is reported with restart cleared.
                OnInstallComplete(false);
            }
            catch (Exception e)
            {
                OnInstallComplete(e);
            }
        }

        public void InstallUpdatesAsync()
        {
            MainThread = new Thread(new ThreadStart(InstallUpdates));
            MainThread.Start();
        }

        public void QueueUpdatesCheck(Updater update)
        {
            UpdaterBatchList.Add(update);
        }

        private IList<Updater> UpdaterBatchList { get; set; }

        public IList<Updater> GetUpdatersWithUpdatesFromBatch()
        {
            // Only a null list throws; an empty list yields an empty result.
            if (UpdaterBatchList == null)
                throw new Exception("The updater batch list is null or empty.");

            // The filtered result is copied into a new list, so later changes to the batch do not
            // affect it.
            return UpdaterBatchList.Where(o => o.Resource.IsUpdateAvailable).ToList();
        }

        public void ClearBatchUpdate()
        {
            UpdaterBatchList.Clear();
        }

        public void CleanUp()
        {
            // Cleanup asks each provider to delete the file it downloaded.
            if (_SelfUpdater != null)
                _SelfUpdater.CleanUp();

            foreach (Updater updater in UpdaterBatchList)
            {
                updater.CleanUp();
            }
        }
        #endregion

        #endregion


        /// <summary>
        /// Raised on the thread doing the work, both for the manager's own steps and for progress
        /// relayed from batch updaters.
        /// </summary>
        public event EventHandler<UpdaterArgs> ProgressChanaged;

        private void OnProgressChanged(UpdaterSteps step, int percentValue, string message)
        {
            OnProgressChanged(new UpdaterArgs(step, percentValue, message));
        }

        private void OnProgressChanged(UpdaterArgs args)
        {
            if (ProgressChanaged != null)
            {
                ProgressChanaged(this, args);
            }
        }

        #region Self Update Checking Event
        public event EventHandler<CheckForUpdatesCompleteArgs> CheckForSelfUpdateComplete;

        public void OnCheckForSelfUpdateComplete(bool hasUpdates)
        {
            if (CheckForSelfUpdateComplete != null)
                CheckForSelfUpdateComplete(this, new CheckForUpdatesCompleteArgs(hasUpdates));
        }

        public void OnCheckForSelfUpdateComplete(Exception ex)
        {
            if (CheckForSelfUpdateComplete != null)
                CheckForSelfUpdateComplete(this, new CheckForUpdatesCompleteArgs(ex));
        }

        #endregion

        #region Update Checking Event
        public event EventHandler<CheckForUpdatesCompleteArgs> CheckForUpdatesComplete;

        public void OnCheckForUpdatesComplete(bool hasUpdates)
        {
            if (CheckForUpdatesComplete != null)
                CheckForUpdatesComplete(this, new CheckForUpdatesCompleteArgs(hasUpdates) );
        }

        public void OnCheckForUpdatesComplete(Exception ex)
        {
            if (CheckForUpdatesComplete != null)
                CheckForUpdatesComplete(this, new CheckForUpdatesCompleteArgs(ex) );
        }
        #endregion 

        #region Self Update Installation Complete
        public event EventHandler<UpdaterInstallCompleteArgs> InstallSelfUpdateComplete;

        public void OnInstallSelfUpdateComplete()
        { OnInstallSelfUpdateComplete(false); }

        /// <summary>
        /// Each completion event has a bool form and an Exception form, so handlers receive either
        /// a result or the error in the same args type.
        /// </summary>
        public void OnInstallSelfUpdateComplete(bool restart)
        {
            if (InstallSelfUpdateComplete != null)
                InstallSelfUpdateComplete(this, new UpdaterInstallCompleteArgs(restart));
        }

        public void OnInstallSelfUpdateComplete(Exception ex)
        {
            if (InstallSelfUpdateComplete != null)
                InstallSelfUpdateComplete(this, new UpdaterInstallCompleteArgs(ex));
        }
        #endregion
        #region Exe and Driver Update Installation Complete
        public event EventHandler<UpdaterInstallCompleteArgs> InstallComplete;

        public void OnInstallComplete(bool restart)
        {
            if (InstallComplete != null)            
                InstallComplete(this, new UpdaterInstallCompleteArgs(restart));
        }

        public void OnInstallComplete(Exception ex)
        {
            if (InstallComplete != null) 
                InstallComplete(this, new UpdaterInstallCompleteArgs(ex)); 
        }
        #endregion
    
        #region Update Installation
        /// <summary>
        /// Launches the updater recorded in Settings.UpdaterPath, passing arguments only when they
        /// are given. Returns false without starting anything if that file does not exist.
        /// </summary>
        public bool StartUpdater(string arguments = null)
        {
            String updaterPath = Settings.UpdaterPath;
            if (File.Exists(updaterPath))
            {
                if (arguments == null)
                    Process.Start(updaterPath);
                else
                    Process.Start(updaterPath, arguments);
                return true;
            }
            return false;
        }
        #endregion
    }
}
