using System;

using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Security.Cryptography.X509Certificates;

namespace CyviNo.Azure
{
    /// <summary>
    /// Holds one blob container, reached through an address that carries its shared access
    /// signature in the query.
    /// </summary>
    public class AzureStorage
    {
        public CloudBlobContainer Container { get; protected set; }

        public void InitializeContainerBySharedAccountSignature(string sharedAccessSignatureUri)
        {
            Container = new CloudBlobContainer(new Uri(sharedAccessSignatureUri));
        }
    }

    /// <summary>
    /// A handler method fits either delegate, but instances of the two types do not convert.
    /// </summary>
    public delegate void AzureStreamProgressEvent(
    long bytesTransferred, long bytesTransferredTotal, long bytesTotal,
    TimeSpan elapsed);
}
