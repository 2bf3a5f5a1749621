/*
 * Base provider with update steps that do nothing until subclasses override them. It also supplies
 * a cleanup that deletes the downloaded file, progress event raising, and helpers that check a
 * resource's type and move a file with retries.
 */
using System;
using System.Security.Policy;
using System.Security.Cryptography;
using System.Web;
using System.IO;
using System.Threading;

namespace CyviNo.Updater
{
    public class UpdaterProviderBase : IUpdaterProvider
    {
        #region IUpdaterProvider
        public UpdaterProviderBase()
        {
        }

        public UpdaterProviderBase(IUpdaterSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Only set through the constructor that takes settings; the parameterless constructor
        /// leaves it null.
        /// </summary>
        public IUpdaterSettings Settings { get; private set; }
        #endregion

        #region Methods

        public virtual void CheckForUpdates(UpdaterResourceBase resource)
        {
        }

        public virtual void InitResource(UpdaterResourceBase resource)
        {
        }

        public virtual void DownloadUpdateFiles(UpdaterResourceBase resource)
        {
        }
        public virtual void ApplyUpdates(UpdaterResourceBase resource)
        {
        }
        public virtual void CleanUp(UpdaterResourceBase resource)
        {
            // Deletes only when AvailableInfo names a path that exists. It does nothing after a
            // check that found no update or a download that stored no file.
            if (resource.AvailableInfo != null && resource.AvailableInfo.FilePath != null)
                if (File.Exists(resource.AvailableInfo.FilePath))
                    File.Delete( resource.AvailableInfo.FilePath );
        }

        #endregion       

        #region Events
        public event EventHandler<UpdaterArgs> UpdateProgress;
        protected void OnUpdateProgress(UpdaterSteps step, double percentValue, String message)
        {
            OnUpdateProgress(new UpdaterArgs(step, percentValue, message));
        }

        protected void OnUpdateProgress(UpdaterArgs args)
        {
            if (UpdateProgress != null)
                UpdateProgress(this, args);
        }
        #endregion

        #region Methods
        // BaseUtility

        public T VerifyResourceType<T>(UpdaterResourceBase resource) where T : UpdaterResourceBase
        {
            // The type must match exactly. A subclass such as LocalSoftwareUpdaterResources is
            // rejected where RepositorySoftwareUpdaterResources is expected.
            if (resource.GetType() != typeof(T))
                throw new ArgumentException(String.Format("Invalid updater type. {0} expected.", typeof(T).ToString()),
                   "resource");
            return (T)resource;
        }

        public void TryMoveFile(string sourceFilePath, string destinationPath)
        {
            // Defaults to 10 retries spaced 20 ms apart.
            TryMoveFile(sourceFilePath, destinationPath, 10, 20);
        }
        public void TryMoveFile(string sourceFilePath, string destinationPath, int maxAttempts, int attemptIntervalsInMilliseconds)
        {
            int attempts = 0;
            // An existing destination is deleted first, and a locked file is retried. With
            // maxAttempts at 10, the first ten failures each sleep and the eleventh rethrows.
            while (File.Exists(destinationPath))
            {
                try
                {
                    File.Delete(destinationPath); 
                }
                catch (IOException ioe)
                {
                    if (attempts < maxAttempts)                    
                        Thread.Sleep(attemptIntervalsInMilliseconds);    
                    else
                        throw ioe;
                    attempts++;
                }
            }

            // Creates missing parent folders so the move has a folder to land in.
            string destinationDirectoryPath = Path.GetDirectoryName(destinationPath);
            
            if (!Directory.Exists(destinationDirectoryPath))
                Directory.CreateDirectory(destinationDirectoryPath);


            attempts = 0;
            // Looping on the source's existence ends the loop once the move succeeds. If the
            // source is absent from the start, nothing is moved and no error is raised.
            while (File.Exists(sourceFilePath))
            {
                try
                {
                    File.Move(sourceFilePath, destinationPath); 
                }
                catch (IOException ioe)
                {
                    if (attempts < maxAttempts)
                        Thread.Sleep(attemptIntervalsInMilliseconds);
                    else
                        throw ioe;
                    attempts++;
                }
            }
        }
        #endregion
    }
}
