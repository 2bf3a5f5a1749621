/*
 * Defines the updater's setting items with their keys, labels, defaults and levels, and registers
 * each one with the collection through Add so it is handled along with the rest. The properties
 * expose the same instances, which UpdaterSettings reads and writes.
 */
using System;
using CyviNo.Configuration;

namespace CyviNo.Updater
{
    public class UpdaterSettingsResource : SettingsResource
    {
        public UpdaterSettingsResource()
        {
            // The default "usa" maps to the usa host in GetDownloadHostURL.
            MirrorSetting = new SettingsItemString("mirror",
                "Download Mirror",
                "Download location of the file.",
                "Download",
                "usa",
                SettingLevelType.Public | SettingLevelType.Display | SettingLevelType.Saveable | SettingLevelType.DisplayLiveOnly);
            Add(MirrorSetting);

            // allow user override the host url in config file
            ServiceHostSetting = new SettingsItemString("serviceshost",
                "UIUSD Services",
                "URL of our web services.",
                "Download",
                "https://services.mirror-hosting.example",
                SettingLevelType.Saveable);
            Add(ServiceHostSetting);

            InfoMirrorSetting = new SettingsItemString("infomirror",
                "Updater Info Mirror",
                "Url of download information.",
                "Download",
                "usa",
                SettingLevelType.Saveable);
            Add(InfoMirrorSetting);

            // Holds DateTime.MinValue until SetLastUpdate records a check.
            LastCheckForUpdateSetting = new SettingsItemDateTime("LastUpdate",
                "Last Date Check For Update",
                "Last time the UIUSD checked for updates",
                "Updates",
                DateTime.MinValue,
                SettingLevelType.None);
            Add(LastCheckForUpdateSetting);

            LastUpdateStatusSetting = new SettingsItemEnum<LastUpdateStatus>("LastUpdateStatus",
                "Last Update Status",
                "The last status for the updater",
                "Updates",
                CyviNo.Configuration.LastUpdateStatus.None,
                SettingLevelType.None);
            Add(LastUpdateStatusSetting);

            // Defaults to an empty path; this item uses a constructor overload with one more
            // string argument than the others.
            UpdaterPathSetting = new SettingsItemString("UpdaterPath",
                "Updater File Path",
                "The updater run path.",
                "Updater",
                string.Empty,
                string.Empty,
                SettingLevelType.None);
            Add(UpdaterPathSetting);
        }

        /// <summary>
        /// Each property holds the same item instance that was passed to Add.
        /// </summary>
        public SettingsItemString ServiceHostSetting { get; set; }

        public SettingsItemString InfoMirrorSetting { get; set; }

        public SettingsItemString MirrorSetting { get; set; }

        public SettingsItemDateTime LastCheckForUpdateSetting { get; set; }

        public SettingsItemEnum<LastUpdateStatus> LastUpdateStatusSetting { get; set; }

        public SettingsItemString UpdaterPathSetting { get; set; }
    }
}
