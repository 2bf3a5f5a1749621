using System;
using System.Threading.Tasks;
using System.ServiceModel;

[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
[ServiceContract(ConfigurationName = "ISystemDeployService")]
public interface ISystemDeployService
{

    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlResponse")]
    string GetNewSDUpdaterUrl(string versionNumber);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlResponse")]
    Task<string> GetNewSDUpdaterUrlAsync(string versionNumber);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlByKey", ReplyAction = "http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlByKeyResponse")]
    string GetNewSDUpdaterUrlByKey(string key, string versionNumber);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlByKey", ReplyAction = "http://tempuri.org/ISystemDeployService/GetNewSDUpdaterUrlByKeyResponse")]
    Task<string> GetNewSDUpdaterUrlByKeyAsync(string key, string versionNumber);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetCountries", ReplyAction = "http://tempuri.org/ISystemDeployService/GetCountriesResponse")]
    string[] GetCountries();
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetCountries", ReplyAction = "http://tempuri.org/ISystemDeployService/GetCountriesResponse")]
    Task<string[]> GetCountriesAsync();
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetDownloadSitesByIP", ReplyAction = "http://tempuri.org/ISystemDeployService/GetDownloadSitesByIPResponse")]
    RegionDownloadSitesContract GetDownloadSitesByIP();
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetDownloadSitesByIP", ReplyAction = "http://tempuri.org/ISystemDeployService/GetDownloadSitesByIPResponse")]
    Task<RegionDownloadSitesContract> GetDownloadSitesByIPAsync();
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/ValidateLicenseKey", ReplyAction = "http://tempuri.org/ISystemDeployService/ValidateLicenseKeyResponse")]
    bool ValidateLicenseKey(string licenseKey);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/ValidateLicenseKey", ReplyAction = "http://tempuri.org/ISystemDeployService/ValidateLicenseKeyResponse")]
    Task<bool> ValidateLicenseKeyAsync(string licenseKey);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/ValidateProductKey", ReplyAction = "http://tempuri.org/ISystemDeployService/ValidateProductKeyResponse")]
    bool ValidateProductKey(string product, string licenseKey);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/ValidateProductKey", ReplyAction = "http://tempuri.org/ISystemDeployService/ValidateProductKeyResponse")]
    Task<bool> ValidateProductKeyAsync(string product, string licenseKey);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/ValidateUserNamePassword", ReplyAction = "http://tempuri.org/ISystemDeployService/ValidateUserNamePasswordResponse")]
    bool ValidateUserNamePassword(string username, string password, bool isTrial);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/ValidateUserNamePassword", ReplyAction = "http://tempuri.org/ISystemDeployService/ValidateUserNamePasswordResponse")]
    Task<bool> ValidateUserNamePasswordAsync(string username, string password, bool isTrial);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/ValidateUser", ReplyAction = "http://tempuri.org/ISystemDeployService/ValidateUserResponse")]
    bool ValidateUser(string product, string username, string password, bool isTrial);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/ValidateUser", ReplyAction = "http://tempuri.org/ISystemDeployService/ValidateUserResponse")]
    Task<bool> ValidateUserAsync(string product, string username, string password, bool isTrial);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/IsExpired", ReplyAction = "http://tempuri.org/ISystemDeployService/IsExpiredResponse")]
    bool IsExpired(string licenseKey);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/IsExpired", ReplyAction = "http://tempuri.org/ISystemDeployService/IsExpiredResponse")]
    Task<bool> IsExpiredAsync(string licenseKey);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetFormattedUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetFormattedUrlResponse")]
    string GetFormattedUrl(string url);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetFormattedUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetFormattedUrlResponse")]
    Task<string> GetFormattedUrlAsync(string url);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetSDDriverUdbUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetSDDriverUdbUrlResponse")]
    string GetSDDriverUdbUrl(string versionNumber);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetSDDriverUdbUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetSDDriverUdbUrlResponse")]
    Task<string> GetSDDriverUdbUrlAsync(string versionNumber);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetSDExeUdbUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetSDExeUdbUrlResponse")]
    string GetSDExeUdbUrl(string versionNumber);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetSDExeUdbUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetSDExeUdbUrlResponse")]
    Task<string> GetSDExeUdbUrlAsync(string versionNumber);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetSiteDownloadMedia", ReplyAction = "http://tempuri.org/ISystemDeployService/GetSiteDownloadMediaResponse")]
    string GetSiteDownloadMedia(string downloadKey);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetSiteDownloadMedia", ReplyAction = "http://tempuri.org/ISystemDeployService/GetSiteDownloadMediaResponse")]
    Task<string> GetSiteDownloadMediaAsync(string downloadKey);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetUpdaterVersion", ReplyAction = "http://tempuri.org/ISystemDeployService/GetUpdaterVersionResponse")]
    string GetUpdaterVersion(string product, string versionNumber);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetUpdaterVersion", ReplyAction = "http://tempuri.org/ISystemDeployService/GetUpdaterVersionResponse")]
    Task<string> GetUpdaterVersionAsync(string product, string versionNumber);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetUpdaterUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetUpdaterUrlResponse")]
    string GetUpdaterUrl(string product, string versionNumber);
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetUpdaterUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetUpdaterUrlResponse")]
    Task<string> GetUpdaterUrlAsync(string product, string versionNumber);
    /// <summary>
    /// Gets the Version of the Universal Deploy UDB
    /// </summary>
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetUdbVersion", ReplyAction = "http://tempuri.org/ISystemDeployService/GetUdbVersionResponse")]
    string GetUdbVersion(string udbType, string product, string versionNumber);
    /// <summary>
    /// Gets the Version of the Universal Deploy UDB
    /// </summary>
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetUdbVersion", ReplyAction = "http://tempuri.org/ISystemDeployService/GetUdbVersionResponse")]
    Task<string> GetUdbVersionAsync(string udbType, string product, string versionNumber);
    /// <summary>
    /// Gets the URL of the Universal Deploy UDB
    /// </summary>
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetUdbUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetUdbUrlResponse")]
    string GetUdbUrl(string udbType, string product, string versionNumber);
    /// <summary>
    /// Gets the URL of the Universal Deploy UDB
    /// </summary>
    [OperationContract(Action = "http://tempuri.org/ISystemDeployService/GetUdbUrl", ReplyAction = "http://tempuri.org/ISystemDeployService/GetUdbUrlResponse")]
    Task<string> GetUdbUrlAsync(string udbType, string product, string versionNumber);
}
