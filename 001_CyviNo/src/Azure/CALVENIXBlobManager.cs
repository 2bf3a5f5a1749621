using CyviNo.Enumerations;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Collections.Generic;

namespace CyviNo.Azure
{
    /// <summary>
    /// Lists blobs in the storage containers by shared access signature and picks the newest per
    /// release channel and architecture from blob metadata.
    /// </summary>
    public class CALVENIXBlobManager : AzureStorage
    {
        public static string URI_CALVENIX = "https://blobstore.example/calvenix/";
        public static string URI_DRIVERFILES = "https://blobstore.example/driverfiles/";
        public static string URI_DRIVERUDBS = "https://blobstore.example/driverudbs/";
        public static string URI_PUBLIC = "https://blobstore.example/public/";

        /// <summary>
        /// Static initializers run in textual order, so each URI is set before its SAS string is
        /// built. Changing a URI later does not update the SAS string.
        /// </summary>
        public static string SAS_CALVENIX = $"{URI_CALVENIX}?<CALVENIX_CONTAINER_SAS_TOKEN>";
        public static string SAS_DRIVERUDBS = $"{URI_DRIVERUDBS}?<DRIVERUDBS_CONTAINER_SAS_TOKEN>";
        public static string SAS_DRIVERFILES = $"{URI_DRIVERFILES}?<DRIVERFILES_CONTAINER_SAS_TOKEN>";
        public static string SAS_PUBLIC = $"{URI_PUBLIC}?<PUBLIC_CONTAINER_SAS_TOKEN>";

        #region Properties

        /// <summary>
        /// Every read re-initializes the shared Container and lists the server again. The AMD64 and
        /// X86 lists each do a fresh listing.
        /// </summary>
        public List<CloudBlockBlob> CALVENIXPrep_Blobs
        {
            get
            {
                InitializeContainerBySharedAccountSignature(SAS_CALVENIX);

                var blobs = new List<CloudBlockBlob>();

                // A flat listing with metadata fills Metadata on each blob, which the filters and
                // version lookup read without calling FetchAttributes.
                foreach (var item in Container.GetDirectoryReference("uiuprep").ListBlobs(true, Microsoft.WindowsAzure.Storage.Blob.BlobListingDetails.Metadata))
                {
                    blobs.Add(item as CloudBlockBlob);
                }

                return blobs;
            }
        }

        public List<CloudBlockBlob> CALVENIXPrep_AMD64_Blobs
        {
            get
            {
                // The key is compared ignoring case, so "architecture" matches the "Architecture"
                // key used by FilterBlobsByMetadataArchitecture.
                return FilterBlobsByMetadataKeyValue(CALVENIXPrep_Blobs, "architecture", "amd64");
            }
        }

        public List<CloudBlockBlob> CALVENIXPrep_X86_Blobs
        {
            get
            {
                return FilterBlobsByMetadataKeyValue(CALVENIXPrep_Blobs, "architecture", "x86");
            }
        }

        public List<CloudBlockBlob> UIUPM_Blobs
        {
            get
            {
                InitializeContainerBySharedAccountSignature(SAS_CALVENIX);

                var blobs = new List<CloudBlockBlob>();

                foreach (var item in Container.GetDirectoryReference("uiupm").ListBlobs(true, Microsoft.WindowsAzure.Storage.Blob.BlobListingDetails.Metadata))
                {
                    blobs.Add(item as CloudBlockBlob);
                }

                return blobs;
            }
        }

        public List<CloudBlockBlob> CALVENIX5_Blobs
        {
            get
            {
                InitializeContainerBySharedAccountSignature(SAS_CALVENIX);

                var blobs = new List<CloudBlockBlob>();

                foreach (var item in Container.GetDirectoryReference("calvenix5").ListBlobs(true, Microsoft.WindowsAzure.Storage.Blob.BlobListingDetails.Metadata))
                {
                    blobs.Add(item as CloudBlockBlob);
                }

                return blobs;
            }
        }

        public List<CloudBlockBlob> SysprepAssistant_Blobs
        {
            get
            {
                InitializeContainerBySharedAccountSignature(SAS_PUBLIC);

                var blobs = new List<CloudBlockBlob>();

                foreach (var item in Container.GetDirectoryReference("Sysprep Assistant").ListBlobs(true, Microsoft.WindowsAzure.Storage.Blob.BlobListingDetails.Metadata))
                {
                    blobs.Add(item as CloudBlockBlob);
                }

                return blobs;
            }
        }

        public List<CloudBlockBlob> UDB_Blobs
        {
            get
            {
                InitializeContainerBySharedAccountSignature(SAS_DRIVERUDBS);

                var blobs = new List<CloudBlockBlob>();

                // The whole container is listed with no directory prefix.
                foreach (var item in Container.ListBlobs(null, true, Microsoft.WindowsAzure.Storage.Blob.BlobListingDetails.Metadata))
                {
                    blobs.Add(item as CloudBlockBlob);
                }

                return blobs;
            }
        }

        public List<CloudBlockBlob> DriverFiles_Blobs
        {
            get
            {
                InitializeContainerBySharedAccountSignature(SAS_DRIVERFILES);

                var blobs = new List<CloudBlockBlob>();

                // With BlobListingDetails.None, Metadata stays empty, so metadata filters return
                // nothing for these blobs and GetBlobVersion returns null.
                foreach (var item in Container.ListBlobs(null, true, Microsoft.WindowsAzure.Storage.Blob.BlobListingDetails.None))
                {
                    blobs.Add(item as CloudBlockBlob);
                }

                return blobs;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A blob is kept when any metadata pair matches both key and value, ignoring case. An
        /// empty input gives an empty list.
        /// </summary>
        public List<CloudBlockBlob> FilterBlobsByMetadataKeyValue(List<CloudBlockBlob> cloudBlockBlobs, string metadataKey, string metadataValue)
        {
            var result = new List<CloudBlockBlob>();

            foreach (var cbb in cloudBlockBlobs)
            {
                foreach (var metadata in cbb.Metadata)
                {
                    if (metadataKey.Equals(metadata.Key, StringComparison.InvariantCultureIgnoreCase) && metadataValue.Equals(metadata.Value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result.Add(cbb);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Channels are cumulative: Development sees Development, Beta and Stable blobs, Beta sees
        /// Beta and Stable, and Stable sees only Stable. Blobs with any other ReleaseChannel value
        /// are dropped.
        /// </summary>
        public List<CloudBlockBlob> FilterBlobsByMetadataReleaseChannel(List<CloudBlockBlob> cloudBlockBlobs, ReleaseChannels releaseChannel)
        {
            var developmentBlobs = FilterBlobsByMetadataKeyValue(cloudBlockBlobs, "ReleaseChannel", ReleaseChannels.Development.GetDescription());
            var betaBlobs = FilterBlobsByMetadataKeyValue(cloudBlockBlobs, "ReleaseChannel", ReleaseChannels.Beta.GetDescription());
            var stableBlobs = FilterBlobsByMetadataKeyValue(cloudBlockBlobs, "ReleaseChannel", ReleaseChannels.Stable.GetDescription());
            var result = new List<CloudBlockBlob>();

            switch (releaseChannel)
            {
                case ReleaseChannels.Development:
                    result.AddRange(developmentBlobs);
                    result.AddRange(betaBlobs);
                    result.AddRange(stableBlobs);
                    break;
                case ReleaseChannels.Beta:
                    result.AddRange(betaBlobs);
                    result.AddRange(stableBlobs);
                    break;
                // Any other value, including None, All or a combination of flags, gets only Stable
                // blobs.
                default:
                case ReleaseChannels.Stable:
                    result.AddRange(stableBlobs);
                    break;
            }

            return result;
        }

        public List<CloudBlockBlob> FilterBlobsByMetadataArchitecture(List<CloudBlockBlob> cloudBlockBlobs, CyviNo.Enumerations.Platforms.Architectures architecture)
        {
            return FilterBlobsByMetadataKeyValue(cloudBlockBlobs, "Architecture", architecture.GetDescription());
        }

        /// <summary>
        /// The first blob is the starting candidate even without a version. A later blob replaces
        /// it only with a strictly greater version, so ties keep the earlier one, which is the more
        /// advanced channel. For versions none, 1.2, 1.10, 1.10, the result is the first 1.10 blob,
        /// because the comparison is numeric. An empty list returns null.
        /// </summary>
        public CloudBlockBlob SelectLatestBlobByVersionMetadata(List<CloudBlockBlob> blobs)
        {
            CloudBlockBlob latestCloudBlockBlob = null;
            Version latestVersion = new Version();

            foreach (var cbb in blobs)
            {
                var version = GetBlobVersion(cbb);

                // A first blob with no parsable version counts as 0.0, so any versioned blob after
                // it wins.
                if (latestCloudBlockBlob == null)
                {
                    latestCloudBlockBlob = cbb;
                    latestVersion = version ?? new Version();
                }

                if (version != null && version > latestVersion)
                {
                    latestCloudBlockBlob = cbb;
                    latestVersion = version;
                }
            }

            return latestCloudBlockBlob;
        }

        /// <summary>
        /// Returns null when there is no "version" key or its value does not parse as a Version.
        /// Metadata must already be loaded.
        /// </summary>
        public Version GetBlobVersion(CloudBlockBlob blob)
        {
            Version version = null;

            string versionString = string.Empty;
            foreach (var metadata in blob.Metadata)
            {
                if (metadata.Key.Equals("version", StringComparison.InvariantCultureIgnoreCase))
                {
                    versionString = metadata.Value;
                    try
                    {
                        version = new Version(versionString);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return version;
        }

        /// <summary>
        /// Gets the latest blob per release channel.
        /// 
        /// First the release channel must match the desired release channel.
        /// Second filter by version number, largest wins.
        /// If release channel does not match version number is ignored.
        /// 
        /// </summary>
        /// <param name="releaseChannel"></param>
        /// <returns></returns>
        public CloudBlockBlob CALVENIX5_GetLatestBlob(ReleaseChannels releaseChannel)
        {
            return SelectLatestBlobByVersionMetadata(FilterBlobsByMetadataReleaseChannel(CALVENIX5_Blobs, releaseChannel));
        }

        /// <summary>
        /// Gets the latest blob per release channel.
        /// 
        /// First the release channel must match the desired release channel.
        /// Second filter by version number, largest wins.
        /// If release channel does not match version number is ignored.
        /// 
        /// </summary>
        /// <param name="releaseChannel"></param>
        /// <returns></returns>
        public CloudBlockBlob UIUPM_GetLatestBlob(ReleaseChannels releaseChannel)
        {
            return SelectLatestBlobByVersionMetadata(FilterBlobsByMetadataReleaseChannel(UIUPM_Blobs, releaseChannel));
        }

        /// <summary>
        /// Gets the latest blob per release channel.
        /// 
        /// First the release channel must match the desired release channel.
        /// Second filter by version number, largest wins.
        /// If release channel does not match version number is ignored.
        /// 
        /// </summary>
        /// <param name="releaseChannel"></param>
        /// <returns></returns>
        public CloudBlockBlob CALVENIXPrep_X86_GetLatestBlob(ReleaseChannels releaseChannel)
        {
            return SelectLatestBlobByVersionMetadata(FilterBlobsByMetadataReleaseChannel(CALVENIXPrep_X86_Blobs, releaseChannel));
        }

        /// <summary>
        /// Gets the latest blob per release channel.
        /// 
        /// First the release channel must match the desired release channel.
        /// Second filter by version number, largest wins.
        /// If release channel does not match version number is ignored.
        /// 
        /// </summary>
        /// <param name="releaseChannel"></param>
        /// <returns></returns>
        public CloudBlockBlob CALVENIXPrep_AMD64_GetLatestBlob(ReleaseChannels releaseChannel)
        {
            return SelectLatestBlobByVersionMetadata(FilterBlobsByMetadataReleaseChannel(CALVENIXPrep_AMD64_Blobs, releaseChannel));
        }

        /// <summary>
        /// Gets the latest blob per release channel.
        /// 
        /// First the release channel must match the desired release channel.
        /// Second filter by version number, largest wins.
        /// If release channel does not match version number is ignored.
        /// 
        /// </summary>
        /// <param name="releaseChannel"></param>
        /// <returns></returns>
        public CloudBlockBlob SysprepAssistant_GetLatestBlob(ReleaseChannels releaseChannel)
        {
            return SelectLatestBlobByVersionMetadata(FilterBlobsByMetadataReleaseChannel(SysprepAssistant_Blobs, releaseChannel));
        }

        /// <summary>
        /// Gets the latest blob per release channel.
        /// 
        /// First the release channel must match the desired release channel.
        /// Second filter by version number, largest wins.
        /// If release channel does not match version number is ignored.
        /// 
        /// </summary>
        /// <param name="releaseChannel"></param>
        /// <returns></returns>
        public CloudBlockBlob UDB_GetLatestBlob(ReleaseChannels releaseChannel)
        {
            return SelectLatestBlobByVersionMetadata(FilterBlobsByMetadataReleaseChannel(UDB_Blobs, releaseChannel));
        }

        #endregion
    }
}
