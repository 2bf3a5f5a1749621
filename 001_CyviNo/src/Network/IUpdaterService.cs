using System;

namespace CyviNo.Network
{
    /// <summary>
    /// Provides a method for presigning the url for a given sd service
    /// </summary>
    public interface IUpdaterService
    {
        /// <summary>
        /// Presigns a url using the SystemDeployment service
        /// </summary>
        /// <param name="url">The url</param>
        /// <param name="licenseKey">The license key</param>
        /// <returns>The uri of the presigned url</returns>
        string PreSignURL(Uri url, string licenseKey);
    }
}
