/*
 * Progress report for importing updates, plus an exception for a missing import controller file.
 */
using System;

namespace CyviNo.Updater
{
    public class ImportProgressArgs : EventArgs
    {
        /// <summary>
        /// Starts at 0 percent in the Idle state.
        /// </summary>
        public ImportProgressArgs()
            : this(0, ImportUpdatesProgressState.Idle)
        { }

        public ImportProgressArgs(int percentComplete, ImportUpdatesProgressState state)
        {
            PercentComplete = percentComplete;
            State = state;
        }

        public int PercentComplete { get; set; }

        public ImportUpdatesProgressState State { get; set; }

    }

    public class ImportControllerFileMissingException : Exception
    {
        public ImportControllerFileMissingException(string message) : base(message) { }
    }
}
