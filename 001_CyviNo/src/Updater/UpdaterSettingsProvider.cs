/*
 * Supplies the base settings provider with the fixed key path for updater settings.
 */
using CyviNo.Configuration;

namespace CyviNo.Updater
{
    public class UpdaterSettingsProvider : RegistrySettingsProviderBase, ISettingsProvider
    {
        public UpdaterSettingsProvider()
            : base("SOFTWARE\\CyviNo\\CALVENIX\\Updater")
        {
        }
    }
}
