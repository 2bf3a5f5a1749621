/*
 * Typed access to the updater's command-line settings. Each property reads or writes the Value of
 * the matching item on the resource that holds the parsed settings.
 */
namespace CyviNo.Updater
{
    class UpdaterCommandLineSettings : CommandLineSettingsBase<UpdaterCommandLineSettingResource>
    {

        #region Ctor

        public UpdaterCommandLineSettings()
            : base()
        {

        }

        /// <summary>
        /// Passes the command line to the base, which stores it on the provider for parsing.
        /// </summary>
        public UpdaterCommandLineSettings(string commandline)
            : base(commandline)
        {
        }

        #endregion


        public bool ImportState
        {
            get { return CollectionResource.ImportStateSetting.Value; }
            set { CollectionResource.ImportStateSetting.Value = value; }
        }

        public bool AutoImport
        {
            get { return CollectionResource.AutoImportSetting.Value; }
            set { CollectionResource.AutoImportSetting.Value = value; }
        }

        public string ImportPackage
        {
            get { return CollectionResource.ImportPackageSetting.Value; }
            set { CollectionResource.ImportPackageSetting.Value = value; }
        }
    }
}
