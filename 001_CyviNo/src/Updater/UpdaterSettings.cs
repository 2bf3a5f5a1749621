/*
 * Exposes the updater's stored settings as typed properties and turns the mirror choices into host
 * URLs. Each property reads or writes the Value of the matching item on CollectionResource, and
 * the SetLastUpdate overloads change the stored check time and, in one overload, the status, then
 * call Save.
 */
using System;
using CyviNo.Configuration;

namespace CyviNo.Updater
{
    /// <summary>
    /// class for setting updater
    /// </summary>
    public class UpdaterSettings : SettingsCollectionBase<UpdaterSettingsResource>, IUpdaterSettings
    {
        public UpdaterSettings() 
        { 
        }

        #region IUpdaterSettings Members

        /// <summary>
        /// Properties pass straight through to the items built by UpdaterSettingsResource; nothing
        /// is cached here.
        /// </summary>
        public string ServicesHost
        {
            get
            {
                return this.CollectionResource.ServiceHostSetting.Value;
            }
            set
            {
                this.CollectionResource.ServiceHostSetting.Value = value;
            }
        }

        public string Mirror
        {
            get
            {
                return CollectionResource.MirrorSetting.Value;
            }
            set
            {
                CollectionResource.MirrorSetting.Value = value;
            }
        }

        public string InfoMirror
        {
            get
            {
                return CollectionResource.InfoMirrorSetting.Value;
            }
            set
            {
                CollectionResource.InfoMirrorSetting.Value = value;
            }
        }

        public DateTime LastCheckForUpdate
        {
            get
            {
                return CollectionResource.LastCheckForUpdateSetting.Value;
            }
            set
            {
                CollectionResource.LastCheckForUpdateSetting.Value = value;
            }
        }

        public LastUpdateStatus LastUpdateStatus
        {
            get
            {
                return CollectionResource.LastUpdateStatusSetting.Value;
            }
            set
            {
                CollectionResource.LastUpdateStatusSetting.Value = value;
            }
        }

        public string UpdaterPath
        {
            get
            {
                return CollectionResource.UpdaterPathSetting.Value;
            }
            set
            {
                CollectionResource.UpdaterPathSetting.Value = value;
            }
        }

        /// <summary>
        /// Maps Mirror to a download host: "nonusa" and "usa" pick fixed hosts, a value starting
        /// with "https" and ending with the mirror domain is used as it is, and anything else falls
        /// back to the usa host. An empty or null Mirror yields an empty string. Matching here is
        /// case-sensitive, so "USA" takes the fallback.
        /// </summary>
        public string GetDownloadHostURL()
        {
            string hostUrl = string.Empty;
            string mirror = this.Mirror;
            if(!string.IsNullOrEmpty(mirror))
            {
                switch (this.Mirror)
                {
                    case "nonusa":
                        hostUrl = "http://s3.mirror-hosting.example";
                        break;
                    case "usa":
                        hostUrl = "http://s3us.mirror-hosting.example";
                        break;
                    default: //allow user to set the host, start with 'https' and end with 'mirror-hosting.example'
                        if (mirror.StartsWith("https") && mirror.EndsWith("mirror-hosting.example"))
                            hostUrl = this.Mirror;
                        else
                            hostUrl = "http://s3us.mirror-hosting.example";
                        break;
                }
            }
           
            return hostUrl;
        }

        public string GetInfoHostURL()
        {
            string hostUrl = string.Empty;
            // Unlike GetDownloadHostURL, matching uses a lowercase copy and adds "testzone", so
            // "USA" selects the usa host; a custom https host is checked in lowercase but returned
            // with its original casing.
            string infoMirror = this.InfoMirror.ToLower();
            switch (infoMirror)
            {
                case "nonusa":
                    hostUrl = "http://s3.mirror-hosting.example";
                    break;
                case "testzone":
                    hostUrl = "http://s3testzone.mirror-hosting.example";
                    break;
                case "usa":
                    hostUrl = "http://s3us.mirror-hosting.example";
                    break;
                default: //allow user to set the host, start with 'https' and end with 'mirror-hosting.example'
                    if (infoMirror.StartsWith("https") && infoMirror.EndsWith("mirror-hosting.example"))
                        hostUrl = this.InfoMirror;
                    else
                        hostUrl = "http://s3us.mirror-hosting.example";
                    break;
            }

            return hostUrl;
        }

        /// <summary>
        /// Records only the check time, leaving LastUpdateStatus unchanged, then saves.
        /// </summary>
        public void SetLastUpdate(DateTime dateTime)
        {
            LastCheckForUpdate = dateTime;
            Save();
        }

        /// <summary>
        /// Sets the status before the time, then saves both in a single Save call.
        /// </summary>
        public void SetLastUpdate(DateTime dateTime, LastUpdateStatus status)
        {
            LastUpdateStatus = status;
            LastCheckForUpdate = dateTime;
            Save();
        }

        #endregion
    }
}
