/*
 * Wraps a generated WCF client for a remote deployment service. The constructor builds an HTTPS
 * basic binding with username credentials, and each method passes a license key straight through
 * to the service. GetUpdateInfo copies the service's update record into a flat struct and derives
 * a label from one download URL. One client serves the object's whole lifetime and is aborted only
 * by the finalizer.
 */
using CyviNo.SystemDeployServiceClient;
using System;
using System.ServiceModel;

namespace CyviNo.Web
{
	public class SystemDeployService
	{
		/// <summary>
		/// A flat copy of the service's update record. A default instance has false flags and null
		/// strings.
		/// </summary>
		public struct Info_Updates
		{
			public bool LicenseKey_IsValid { get; set; }

			public bool LicenseKey_IsExpired { get; set; }

			public string MDT_Version { get; set; }

			public string MDT_URL { get; set; }

			public string SCCM_Version { get; set; }

			public string SCCM_URL { get; set; }

			public string CALVENIX5_Version { get; set; }

			public string CALVENIX5_URL { get; set; }

			public string UDB_Version { get; set; }

			public string UDB_Label { get; set; }

			public string UDB_URL { get; set; }
		}

		private CyviNo.SystemDeployServiceClient.SystemDeployServiceClient client_PUBLIC;

		public SystemDeployService()
		{
			BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
			// TransportWithMessageCredential needs the https address below, and the username and
			// password set after construction travel inside the SOAP message over that channel.
			basicHttpBinding.Security.Mode = BasicHttpSecurityMode.TransportWithMessageCredential;
			EndpointAddress endpointAddress = new EndpointAddress("https://services.vendor.example/SystemDeployService.svc");
			client_PUBLIC = new CyviNo.SystemDeployServiceClient.SystemDeployServiceClient(basicHttpBinding, endpointAddress);
			client_PUBLIC.ClientCredentials.UserName.UserName = "YOUR_SERVICE_USER";
			client_PUBLIC.ClientCredentials.UserName.Password = "YOUR_SERVICE_PASSWORD";
		}

		/// <summary>
		/// Aborts the channel only when the object is finalized; Abort, unlike Close, does not
		/// throw on a faulted channel.
		/// </summary>
		~SystemDeployService()
		{
			client_PUBLIC.Abort();
		}

		public bool ValidateLicenseKey(string licenseKey)
		{
			return client_PUBLIC.ValidateLicenseKey(licenseKey);
		}

		public bool IsExpired(string licenseKey)
		{
			return client_PUBLIC.IsExpired(licenseKey);
		}

		public Info_Updates GetUpdateInfo(string licenseKey)
		{
			Info_Updates result = default(Info_Updates);
			// This is the only remote call here, and any communication error from it reaches the
			// caller unhandled.
			SystemDeployServiceUpdateInfo updateInfo = client_PUBLIC.GetUpdateInfo(licenseKey);
			result.LicenseKey_IsValid = updateInfo.Valid;
			result.LicenseKey_IsExpired = updateInfo.Expired;
			result.MDT_Version = updateInfo.MDT_Updater_Version;
			result.MDT_URL = updateInfo.MDT_Updater_URL;
			result.SCCM_Version = updateInfo.SCCM_Updater_Version;
			result.SCCM_URL = updateInfo.SCCM_Updater_URL;
			result.CALVENIX5_Version = updateInfo.CALVENIX5_Updater_Version;
			result.CALVENIX5_URL = updateInfo.CALVENIX5_Updater_URL;
			result.UDB_Version = updateInfo.UDB_SD_Version;
			result.UDB_URL = updateInfo.UDB_SD_URL;
			// The label is the path segment right after the fixed prefix, e.g. prefix +
			// "v2/setup.exe" gives "v2". A missing URL gives an empty label, and one without a '/'
			// after the prefix is kept whole.
			result.UDB_Label = updateInfo.UDB_SD_URL ?? string.Empty;
			result.UDB_Label = result.UDB_Label.Replace("http://downloads.vendor.example/Data/CALVENIX4/Info/", "");
			if (result.UDB_Label.IndexOf('/') >= 0)
				result.UDB_Label = result.UDB_Label.Substring(0, result.UDB_Label.IndexOf('/'));
			return result;
		}
	}
}
