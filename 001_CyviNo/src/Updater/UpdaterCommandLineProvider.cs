/*
 * Command-line provider that adds nothing to the base parser, so it keeps the "-" delimiter.
 */
namespace CyviNo.Updater
{
    public class UpdaterCommandLineProvider : CommandLineSettingsProviderBase
    {
        public UpdaterCommandLineProvider()
            : base()
        {

        }
    }
}
