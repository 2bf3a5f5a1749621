/*
 * Runs an Azurite blob emulator as a child process on a free loopback port for as long as one
 * instance lives, and gives tests a blob client bound to it. The constructor finds the package
 * folder, reserves a port, starts the emulator and waits until the port accepts connections before
 * it builds Client, so calls made after construction reach a listening server. Container and
 * Upload prepare containers and blobs through that client, and Dispose ends the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace CALVENIX.Tests
{
    /// <summary>
    /// Azurite's blob service (npm package azurite, tests/azurite/package.json) on 127.0.0.1 and a free port,
    /// in memory, for as long as the tests that use it run. It serves the containers that
    /// CALVENIXBlobManager reads.
    /// </summary>
    public sealed class Azurite : IDisposable
    {
        // Azurite's published development account.
        private const string AccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        private readonly Process process;

        public CloudBlobClient Client { get; }

        public Azurite()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "tests", "azurite", "package.json"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            root = Path.Combine(root, "tests", "azurite");
            int port;
            // Port 0 lets the system pick a free port, and the listener is stopped at once so the
            // emulator can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            process = Process.Start(new ProcessStartInfo(Path.Combine(root, "node_modules", ".bin", "azurite-blob"),
                $"--blobHost 127.0.0.1 --blobPort {port} --inMemoryPersistence --skipApiVersionCheck --loose --silent")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Empty handlers with asynchronous reads keep draining the redirected streams, so the
            // emulator does not block on a full pipe.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Polls every 100 ms. Once i reaches 100 the filter no longer catches, so after about
            // ten seconds without a listener the SocketException leaves the constructor.
            for (int i = 0; ; i++)
            {
                try { using (var client = new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) when (i < 100) { Thread.Sleep(100); }
            }
            Client = CloudStorageAccount.Parse($"DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey={AccountKey};BlobEndpoint=http://127.0.0.1:{port}/devstoreaccount1;").CreateCloudBlobClient();
        }

        /// <summary>A fresh container and its address with a read and list signature, as the setting holds it.</summary>
        public string Container(string name, out CloudBlobContainer container)
        {
            container = Client.GetContainerReference(name);
            container.DeleteIfExists();
            container.Create();
            // The signature grants read and list for one hour. The result is the container URI, a
            // slash, then the token.
            string sas = container.GetSharedAccessSignature(new SharedAccessBlobPolicy { Permissions = SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.List, SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(1) });
            return container.Uri + "/" + sas;
        }

        public static void Upload(CloudBlobContainer container, string name, string path, params string[] metadata)
        {
            var blob = container.GetBlockBlobReference(name);
            for (int i = 0; i < metadata.Length; i += 2) blob.Metadata[metadata[i]] = metadata[i + 1];
            blob.UploadFromFile(path);
        }

        public void Dispose()
        {
            // Kill can fail if the process exits after the check. That failure is ignored so the
            // handle is still released.
            try { if (!process.HasExited) process.Kill(); } catch (Exception) { }
            process.Dispose();
        }
    }
}
