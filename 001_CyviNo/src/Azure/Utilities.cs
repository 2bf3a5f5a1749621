/*
 * Static helpers that read or add metadata on a single block blob, turning any thrown exception
 * into a null or false result instead of letting it reach the caller.
 */
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Windows;
using System.Xml.Serialization;
using System.IO.MemoryMappedFiles;

#pragma warning disable CS3003 // Type is not CLS-compliant

namespace CyviNo.Azure
{
    public static class Utilities
    {
        #region Methods

        public static System.Collections.Generic.IDictionary<string, string> GetBlobMetadata(CloudBlockBlob cbb)
        {
            try
            {
                // FetchAttributes first reloads properties and metadata from the service, so the
                // returned dictionary holds the stored values rather than whatever the local
                // object held.
                cbb.FetchAttributes();
                return cbb.Metadata;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the metadata name/value for an CloudBlockBlob
        /// </summary>
        /// <param name="cbb"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SetBlobMetadata(CloudBlockBlob cbb, string key, string value)
        {
            try
            {
                // Only the in-memory Metadata dictionary changes here; Add throws when the key is
                // already present, and that case returns false.
                cbb.Metadata.Add(key, value);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

    }
}
