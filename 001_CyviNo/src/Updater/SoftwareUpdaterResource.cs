/*
 * Resources for software updates taken from a repository or from a local source. The local variant
 * inherits every field and adds none.
 */
using System.Collections.Generic;

namespace CyviNo.Updater
{   
    public class RepositorySoftwareUpdaterResources : UpdaterResourceBase
    {
        public ExeUdbInfo ExeUdbInfo { get; set; }
        public string UpdateFolder { get; set; }       
        public IList<string> FilesDownloaded { get; set; }
    }

    public class LocalSoftwareUpdaterResources : RepositorySoftwareUpdaterResources
    {
        // same as RepositorySoftwreUpdaterResource for now
    }   
}
