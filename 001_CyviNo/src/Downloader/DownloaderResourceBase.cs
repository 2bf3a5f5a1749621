/*
 * Download state values, plus a provider contract that opens a stream over a resource, whole or
 * between two positions, and reports remote file info.
 */
using System.IO;
using CyviNo.Configuration;

namespace CyviNo.Downloader
{
    public enum DownloaderState
    {
        Idle, Working, Cancelled, Failed, DownloadComplete
    }


    public interface IDownloaderProvider
    {
        Stream CreateStream(DownloaderResourceBase resource);
        Stream CreateStream(DownloaderResourceBase resource, long startPosition, long endPosition);
        RemoteContentInfo GetFileInfo(DownloaderResourceBase resource);
    }
}
