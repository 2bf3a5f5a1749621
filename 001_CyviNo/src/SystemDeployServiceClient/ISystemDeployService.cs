/*
 * Defines the WCF client contract for the SystemDeploy service with 19 operations, each declared
 * twice: as a blocking method and as a Task-returning method. Both methods of a pair carry the
 * same Action and ReplyAction, so WCF treats them as one operation, and a caller may use either
 * form on the same proxy. Parameters travel as named parts of the request body, so renaming a
 * parameter or editing an Action string changes the message the service receives.
 */
namespace CyviNo.SystemDeployServiceClient
{
    using System;

    /// <summary>
    /// ConfigurationName is the contract name that an endpoint in the application configuration
    /// must reference for a client or channel factory to find its binding and address.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SystemDeployServiceClient.ISystemDeployService")]
    public interface ISystemDeployService {
        
        /// <summary>
        /// Sends a username and a password and returns the SystemDeployServiceBbCredentialInfo
        /// object that WCF deserializes from the reply.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/ValidateCredentials", ReplyAction="http://tempuri.org/ISystemDeployService/ValidateCredentialsResponse")]
        SystemDeployServiceBbCredentialInfo ValidateCredentials(string username, string password);
        
        /// <summary>
        /// Task form of ValidateCredentials: the task completes with the same reply type, and it
        /// faults where the blocking call would throw.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/ValidateCredentials", ReplyAction="http://tempuri.org/ISystemDeployService/ValidateCredentialsResponse")]
        System.Threading.Tasks.Task<SystemDeployServiceBbCredentialInfo> ValidateCredentialsAsync(string username, string password);
        
        /// <summary>
        /// Takes a license key string and returns a SystemDeployServiceUpdateInfo object.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetUpdateInfo", ReplyAction="http://tempuri.org/ISystemDeployService/GetUpdateInfoResponse")]
        SystemDeployServiceUpdateInfo GetUpdateInfo(string licenseKey);
        
        /// <summary>
        /// Task-returning form of GetUpdateInfo, mapped to the same service operation.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetUpdateInfo", ReplyAction="http://tempuri.org/ISystemDeployService/GetUpdateInfoResponse")]
        System.Threading.Tasks.Task<SystemDeployServiceUpdateInfo> GetUpdateInfoAsync(string licenseKey);
        
        /// <summary>
        /// The version number is sent as a string, not as a System.Version, and the reply is a
        /// plain string that nothing here parses or checks as a URL.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlResponse")]
        string GetNewSDUpdaterUrl(string versionNumber);
        
        /// <summary>
        /// Task-returning form of GetNewSDUpdaterUrl.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlResponse")]
        System.Threading.Tasks.Task<string> GetNewSDUpdaterUrlAsync(string versionNumber);
        
        /// <summary>
        /// Same reply type as GetNewSDUpdaterUrl, with an extra key parameter sent first. It is a
        /// separate operation with its own Action, not an overload.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlByKey", ReplyAction="http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlByKeyResponse")]
        string GetNewSDUpdaterUrlByKey(string key, string versionNumber);
        
        /// <summary>
        /// Task-returning form of GetNewSDUpdaterUrlByKey, keeping the order key, then
        /// versionNumber.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlByKey", ReplyAction="http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlByKeyResponse")]
        System.Threading.Tasks.Task<string> GetNewSDUpdaterUrlByKeyAsync(string key, string versionNumber);
        
        /// <summary>
        /// Takes no arguments and returns a string array, so the request carries only the operation
        /// wrapper.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetCountries", ReplyAction="http://tempuri.org/ISystemDeployService/GetCountriesResponse")]
        string[] GetCountries();
        
        /// <summary>
        /// Task-returning form of GetCountries, completing with the same string array.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetCountries", ReplyAction="http://tempuri.org/ISystemDeployService/GetCountriesResponse")]
        System.Threading.Tasks.Task<string[]> GetCountriesAsync();
        
        /// <summary>
        /// Parameterless, so no argument is sent to choose the RegionDownloadSitesContract that
        /// comes back.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetDownloadSitesByIP", ReplyAction="http://tempuri.org/ISystemDeployService/GetDownloadSitesByIPResponse")]
        RegionDownloadSitesContract GetDownloadSitesByIP();
        
        /// <summary>
        /// Task-returning form of GetDownloadSitesByIP.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetDownloadSitesByIP", ReplyAction="http://tempuri.org/ISystemDeployService/GetDownloadSitesByIPResponse")]
        System.Threading.Tasks.Task<RegionDownloadSitesContract> GetDownloadSitesByIPAsync();
        
        /// <summary>
        /// Returns a bool reply for one license key string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/ValidateLicenseKey", ReplyAction="http://tempuri.org/ISystemDeployService/ValidateLicenseKeyResponse")]
        bool ValidateLicenseKey(string licenseKey);
        
        /// <summary>
        /// Task form of ValidateLicenseKey, completing with the bool reply.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/ValidateLicenseKey", ReplyAction="http://tempuri.org/ISystemDeployService/ValidateLicenseKeyResponse")]
        System.Threading.Tasks.Task<bool> ValidateLicenseKeyAsync(string licenseKey);
        
        /// <summary>
        /// Product comes before licenseKey, and the two are sent as separately named message parts.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/ValidateProductKey", ReplyAction="http://tempuri.org/ISystemDeployService/ValidateProductKeyResponse")]
        bool ValidateProductKey(string product, string licenseKey);
        
        /// <summary>
        /// Task form of ValidateProductKey with the same argument order.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/ValidateProductKey", ReplyAction="http://tempuri.org/ISystemDeployService/ValidateProductKeyResponse")]
        System.Threading.Tasks.Task<bool> ValidateProductKeyAsync(string product, string licenseKey);
        
        /// <summary>
        /// Takes a username, a password and an isTrial flag, and returns a bool.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/ValidateUserNamePassword", ReplyAction="http://tempuri.org/ISystemDeployService/ValidateUserNamePasswordResponse")]
        bool ValidateUserNamePassword(string username, string password, bool isTrial);
        
        /// <summary>
        /// Task form of ValidateUserNamePassword.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/ValidateUserNamePassword", ReplyAction="http://tempuri.org/ISystemDeployService/ValidateUserNamePasswordResponse")]
        System.Threading.Tasks.Task<bool> ValidateUserNamePasswordAsync(string username, string password, bool isTrial);
        
        /// <summary>
        /// Like ValidateUserNamePassword with a leading product argument, but a distinct operation
        /// under its own Action.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/ValidateUser", ReplyAction="http://tempuri.org/ISystemDeployService/ValidateUserResponse")]
        bool ValidateUser(string product, string username, string password, bool isTrial);
        
        /// <summary>
        /// Task form of ValidateUser, with the four arguments in the same order as the blocking
        /// form.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/ValidateUser", ReplyAction="http://tempuri.org/ISystemDeployService/ValidateUserResponse")]
        System.Threading.Tasks.Task<bool> ValidateUserAsync(string product, string username, string password, bool isTrial);
        
        /// <summary>
        /// Like ValidateLicenseKey, this takes a license key and returns a bool, but it goes to a
        /// different Action.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/IsExpired", ReplyAction="http://tempuri.org/ISystemDeployService/IsExpiredResponse")]
        bool IsExpired(string licenseKey);
        
        /// <summary>
        /// Task form of IsExpired.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/IsExpired", ReplyAction="http://tempuri.org/ISystemDeployService/IsExpiredResponse")]
        System.Threading.Tasks.Task<bool> IsExpiredAsync(string licenseKey);
        
        /// <summary>
        /// Sends one url string and returns a string, and neither is parsed as a Uri on this side.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetFormattedUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetFormattedUrlResponse")]
        string GetFormattedUrl(string url);
        
        /// <summary>
        /// Task form of GetFormattedUrl.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetFormattedUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetFormattedUrlResponse")]
        System.Threading.Tasks.Task<string> GetFormattedUrlAsync(string url);
        
        /// <summary>
        /// Takes a version number string and returns a string, the same signature as
        /// GetSDExeUdbUrl.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetSDDriverUdbUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetSDDriverUdbUrlResponse")]
        string GetSDDriverUdbUrl(string versionNumber);
        
        /// <summary>
        /// Task form of GetSDDriverUdbUrl.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetSDDriverUdbUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetSDDriverUdbUrlResponse")]
        System.Threading.Tasks.Task<string> GetSDDriverUdbUrlAsync(string versionNumber);
        
        /// <summary>
        /// Only the Action tells this apart from GetSDDriverUdbUrl on the wire, so swapping the two
        /// attribute strings would swap their results.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetSDExeUdbUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetSDExeUdbUrlResponse")]
        string GetSDExeUdbUrl(string versionNumber);
        
        /// <summary>
        /// Task form of GetSDExeUdbUrl.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetSDExeUdbUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetSDExeUdbUrlResponse")]
        System.Threading.Tasks.Task<string> GetSDExeUdbUrlAsync(string versionNumber);
        
        /// <summary>
        /// Takes a download key string and returns a string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetSiteDownloadMedia", ReplyAction="http://tempuri.org/ISystemDeployService/GetSiteDownloadMediaResponse")]
        string GetSiteDownloadMedia(string downloadKey);
        
        /// <summary>
        /// Task form of GetSiteDownloadMedia.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetSiteDownloadMedia", ReplyAction="http://tempuri.org/ISystemDeployService/GetSiteDownloadMediaResponse")]
        System.Threading.Tasks.Task<string> GetSiteDownloadMediaAsync(string downloadKey);
        
        /// <summary>
        /// Takes product and versionNumber and returns a string, the same signature as
        /// GetUpdaterUrl.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetUpdaterVersion", ReplyAction="http://tempuri.org/ISystemDeployService/GetUpdaterVersionResponse")]
        string GetUpdaterVersion(string product, string versionNumber);
        
        /// <summary>
        /// Task form of GetUpdaterVersion.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetUpdaterVersion", ReplyAction="http://tempuri.org/ISystemDeployService/GetUpdaterVersionResponse")]
        System.Threading.Tasks.Task<string> GetUpdaterVersionAsync(string product, string versionNumber);
        
        /// <summary>
        /// Same parameters as GetUpdaterVersion, told apart from it only by its Action.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetUpdaterUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetUpdaterUrlResponse")]
        string GetUpdaterUrl(string product, string versionNumber);
        
        /// <summary>
        /// Task form of GetUpdaterUrl.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetUpdaterUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetUpdaterUrlResponse")]
        System.Threading.Tasks.Task<string> GetUpdaterUrlAsync(string product, string versionNumber);
        
        /// <summary>
        /// Adds a leading udbType to the product and versionNumber pair. All three are plain
        /// strings, so no type check catches arguments passed in the wrong order.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetUdbVersion", ReplyAction="http://tempuri.org/ISystemDeployService/GetUdbVersionResponse")]
        string GetUdbVersion(string udbType, string product, string versionNumber);
        
        /// <summary>
        /// Task form of GetUdbVersion.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetUdbVersion", ReplyAction="http://tempuri.org/ISystemDeployService/GetUdbVersionResponse")]
        System.Threading.Tasks.Task<string> GetUdbVersionAsync(string udbType, string product, string versionNumber);
        
        /// <summary>
        /// Same three-string signature as GetUdbVersion, told apart from it only by its Action.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetUdbUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetUdbUrlResponse")]
        string GetUdbUrl(string udbType, string product, string versionNumber);
        
        /// <summary>
        /// Task form of GetUdbUrl, completing with the same string reply.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISystemDeployService/GetUdbUrl", ReplyAction="http://tempuri.org/ISystemDeployService/GetUdbUrlResponse")]
        System.Threading.Tasks.Task<string> GetUdbUrlAsync(string udbType, string product, string versionNumber);
    }
}
