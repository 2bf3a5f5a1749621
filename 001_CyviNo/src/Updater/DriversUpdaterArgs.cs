/*
 * Event argument types for the updater: progress with a step, percent and message, completion of
 * an update check, and completion of an install.
 */
using System;

namespace CyviNo.Updater
{
    public class UpdaterArgs : EventArgs
    {
        public UpdaterArgs(UpdaterSteps step, double percentValue, string message)
        {
            Step = step;
            ProgressPercentValue = percentValue;
            Message = message;
        }

        public double ProgressPercentValue { get; set; }

        public string Message { get; set; }

        public UpdaterSteps Step { get; set; }
    }

    public class CheckForUpdatesCompleteArgs : EventArgs
    {
        public CheckForUpdatesCompleteArgs(bool hasUpdates)
        {
            HasUpdates = hasUpdates;
        }

        /// <summary>
        /// An error always reports no updates, so callers should check Error before trusting
        /// HasUpdates.
        /// </summary>
        public CheckForUpdatesCompleteArgs(Exception ex)
        {
            Error = ex;
            HasUpdates = false;
        }

        public bool HasUpdates { get; set; }

        public Exception Error { get; set; }
    }

    public class UpdaterInstallCompleteArgs : EventArgs
    {

        public UpdaterInstallCompleteArgs()
            : this(false)
        { }

        /// <summary>
        /// The restart request is stored as ShutDown, which only a constructor can set.
        /// </summary>
        public UpdaterInstallCompleteArgs(bool requestRestart)
        {
            ShutDown = requestRestart;
        }

        /// <summary>
        /// A failed install never requests a shutdown.
        /// </summary>
        public UpdaterInstallCompleteArgs(Exception ex)
        {
            ShutDown = false;
            Error = ex;
        }

        public bool ShutDown { get; private set; }

        public System.Exception Error { get; set; }

    }
}
