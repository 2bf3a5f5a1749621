using CyviNo.Delegates;

namespace CyviNo.Interfaces
{
    /// <summary>
    /// Provides a mechanism for reporting progress in a
    /// particular task.
    /// </summary>
    public interface IReportProgress
    {
        /// <summary>
        /// Represents the event handler for
        /// progress events.
        /// </summary>
        event ProgressReportDelegate ProgressChanged;

        /// <summary>
        /// Reports the current progress by invoking
        /// the registered <see cref="ProgressChanged"/>
        /// handler.
        /// </summary>
        /// <param name="currentStep">The current step.</param>
        /// <param name="totalSteps">Total number of possible steps.</param>
        /// <param name="indeterminate">Whether the progress is indeterminate or not.</param>
        /// <param name="message">Message describing the progress.</param>
        void ReportProgress(long currentStep,
                            long totalSteps,
                            bool indeterminate,
                            string message);
    }
}
