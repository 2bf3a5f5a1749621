using System;

using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Security.Cryptography.X509Certificates;

namespace CyviNo.Azure
{
    /// <summary>
    /// A handler method fits either delegate, but instances of the two types do not convert.
    /// </summary>
    public delegate void AzureStreamProgressEvent(
    long bytesTransferred, long bytesTransferredTotal, long bytesTotal,
    TimeSpan elapsed);
}
