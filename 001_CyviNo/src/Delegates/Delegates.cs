/*
 * Callback signatures for reporting progress of blob transfers and of general step-based work.
 */
using System;

namespace CyviNo.Delegates
{
    public delegate void AzureStreamProgressReportDelegate(long bytesTransferred, long bytesTransferredTotal, long bytesTotal, TimeSpan elapsed);
    public delegate void ProgressReportDelegate(long currentStep, long totalSteps, bool indeterminate, string message);
}
