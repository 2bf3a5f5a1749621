/*
 * Resource for the self-update check, carrying an UpdateInfo that is set in the constructor so it
 * is not null after construction.
 */
namespace CyviNo.Updater
{
    public class SelfUpdaterResource : UpdaterResourceBase
    {
        public SelfUpdaterResource()
        {
            UpdateInfo = new UpdateInfo();
        }       

        public UpdateInfo UpdateInfo { get; set; }
    }
}
