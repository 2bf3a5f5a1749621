/*
 * Defines the updater's command-line arguments as settings items: two booleans that switch the
 * updater into import mode and auto-run the import, and a string with the media folder path. The
 * parser lowercases names and compares them to these constants. So "-autoimport" sets
 * AutoImportSetting true, and -importpackage "D:\Media" sets the path.
 */
using CyviNo.Configuration;

namespace CyviNo.Updater
{
    class UpdaterCommandLineSettingResource : SettingsResource
    {
        #region Constants
        public const string ARG_IMPORTSTATE = "importstate";
        public const string ARG_AUTOIMPORT = "autoimport";
        public const string ARG_IMPORTPACKAGE = "importpackage";
        #endregion


        #region Ctor
        public UpdaterCommandLineSettingResource()
            : base()
        {

            // Uses the local Add, which returns the item it was given, so the result can be cast
            // back and kept as a typed property.
            ImportStateSetting = (SettingsItemBool)Add(new SettingsItemBool(ARG_IMPORTSTATE, "Import State",
                 "If set to true, the updater will run as software importer rather than updater.", "Import", false, SettingLevelType.None));

            AutoImportSetting = (SettingsItemBool)Add(new SettingsItemBool(ARG_AUTOIMPORT, "Auto Import",
               "If set to true, the updater will attempt to auto run the import process.", "Import", false, SettingLevelType.None));

            ImportPackageSetting = (SettingsItemString)Add(new SettingsItemString(ARG_IMPORTPACKAGE, "Import Package",
                "The folder path of the CALVENIX Media to import.", "Import", "", SettingLevelType.None));

        }

        #endregion

        #region Properties

        public SettingsItemBool ImportStateSetting { get; set; }

        public SettingsItemBool AutoImportSetting { get; set; }

        public SettingsItemString ImportPackageSetting { get; set; }

        #endregion

        /// <summary>
        /// Hides the base Add rather than overriding it, so calls made through a base-typed
        /// reference reach the base method and get no item back.
        /// </summary>
        new public SettingsItemBase Add(SettingsItemBase item)
        {
            base.Add(item);
            return item;
        }

    }
}
