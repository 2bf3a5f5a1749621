/*
 * Contract for an update provider: every stage method takes an UpdaterResourceBase, and progress
 * is raised through the UpdateProgress event as UpdaterArgs.
 */
using System;

namespace CyviNo.Updater
{
    public interface IUpdaterProvider
    {
        void InitResource(UpdaterResourceBase resource);

        void CheckForUpdates(UpdaterResourceBase resource);

        void DownloadUpdateFiles(UpdaterResourceBase resource);

        void ApplyUpdates(UpdaterResourceBase resource);

        void CleanUp(UpdaterResourceBase resource);

        event EventHandler<UpdaterArgs> UpdateProgress;
    }
}
