/*
 * Pairs an update resource with the provider registered for its type and drives the check,
 * download, apply and cleanup steps through that provider. Provider progress events are re-raised
 * as this updater's UpdateProgress. The generic subclass creates or accepts a typed resource and
 * exposes it without casts.
 */
using System;

namespace CyviNo.Updater
{
    public class Updater
    {
        public Updater()
        {
            this.Provider = UpdaterProviderFactory.GetProviderByResourceType(this.GetType());
            this.Provider.UpdateProgress += new EventHandler<UpdaterArgs>(Provider_UpdateProgress);
        }

        private void Provider_UpdateProgress(object sender, UpdaterArgs e)
        {
            OnUpdateProgress(e);
        }

        private IUpdaterProvider _Provider;
        public IUpdaterProvider Provider
        {
            get
            {
                // Resolved on first use from the resource's runtime type, so a Resource must be
                // set before any method runs. The new provider's progress event is wired up at the
                // same time.
                if (_Provider == null)
                {
                    this._Provider = UpdaterProviderFactory.GetProviderByResourceType(this.Resource.GetType());
                    this.Provider.UpdateProgress += new EventHandler<UpdaterArgs>(Provider_UpdateProgress);
                }

                return _Provider;
            }
            set
            {
                _Provider = value;
            }
        }         

        public Updater(UpdaterResourceBase resource)
        {
            Resource = resource;
        }

        #region Methods
        public bool CheckForUpdates()
        {
            // InitResource runs before the check on every call, so provider state derived from the
            // resource is ready.
            Provider.InitResource(this.Resource);
            Provider.CheckForUpdates(this.Resource);
            // The result is whatever the provider left in the resource's IsUpdateAvailable.
            return Resource.IsUpdateAvailable;
        }
        public void DownloadAvailable()
        {
            Provider.DownloadUpdateFiles(this.Resource);
        }
        public void ApplyUpdates()
        {
            Provider.ApplyUpdates(this.Resource);
        }
        public void CleanUp()
        {
            Provider.CleanUp(this.Resource);
        }
        #endregion

        public UpdaterResourceBase Resource { get; set; }

        #region Event Releated
        public event EventHandler<System.EventArgs> Complete;

        public event EventHandler<UpdaterArgs> UpdateProgress;
        public void OnUpdateProgress(UpdaterArgs args)
        {
            if (UpdateProgress != null)
                UpdateProgress(this, args);
        }

        public void OnComplete(System.EventArgs args)
        {
            if (Complete != null)
                Complete(this, args);
        }
        #endregion
    }

    public class Updater<TResource> : Updater
        where TResource : UpdaterResourceBase, new()
    {
        #region Ctor
        public Updater()
            : this(new TResource())
        {

        }

        public Updater(TResource resource)
            : base(resource)
        {
            // The base and the typed Resource hold the same object here. Assigning one of them
            // later does not change the other.
            Resource = resource;
        }
        #endregion

        #region Members
        public new TResource Resource { get; set; }
        #endregion
    }    
}
