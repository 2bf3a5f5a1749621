/*
 * Client-side wrapper around a SOAP service used for license checks, updater lookups and
 * update-database lookups. Each call opens a fresh proxy over a shared HTTPS binding with username
 * and password message credentials, converts the enums to the service's string codes, and returns
 * the service's answer. License and updater queries sign in with the public account. URL signing
 * and update-database queries use the live application account with the license key as its
 * password. A single instance is handed out lazily under a lock.
 */
using System;
using System.ServiceModel;
using CyviNo.Network;

namespace CyviNo.Updater
{
    using SystemDeployServiceClient = CyviNo.SystemDeployServiceClient.SystemDeployServiceClient;

    public class UpdaterService : IUpdaterService 
    {
        public enum ProductType
        {
            CALVENIX5,
            CALVENIX4MDT,
            CALVENIX4SCCM
        }

        public enum UDBType
        {
            Exe,
            Driver
        }

        private const string PUBLIC_USERNAME = "PublicDalriRio";
        private const string PUBLIC_USERPASSWORD = "YOUR_SERVICE_PASSWORD";

        /// <summary>
        /// Only the live account name is used within this class.
        /// </summary>
        public const string CALVENIX5APP_USERNAME_LIVE = "CALVENIX5APP_LIVE";
        public const string CALVENIX5APP_USERNAME_TRIAL = "CALVENIX5APP_TRIAL";

        private UpdaterService()
        {

        }        

        #region Singleton        

        private static readonly Object _SingletonLock = new Object();
        private static UpdaterService _Singleton = null;

        public static UpdaterService Instance
        {
            get
            {
                return GetInstance();
            }
        }

        /// <summary>
        /// The lock makes concurrent first calls from worker threads share one instance.
        /// </summary>
        private static UpdaterService GetInstance()
        {
            lock (_SingletonLock)
            {
                if (_Singleton == null)
                    _Singleton = new UpdaterService();
                return _Singleton;
            }
        }

        #endregion


        #region DalriRioUpdaterService Releated

        /// <summary>
        /// The result comes straight from the service; the initial true is overwritten by the
        /// reply.
        /// </summary>
        public bool IsLegalKey(ProductType productType, string licenseKey)
        {
            bool r = true;

            SystemDeployServiceClient svc = CreateProxy(PUBLIC_USERNAME, PUBLIC_USERPASSWORD);
            r = svc.ValidateProductKey(ConvertToString(productType), licenseKey);
            return r;

        }

        public bool IsExpired(string licenseKey)
        {
            bool r;            
            SystemDeployServiceClient svc = CreateProxy(PUBLIC_USERNAME, PUBLIC_USERPASSWORD);
            r = svc.IsExpired(licenseKey);            
            return r;
        }

        /// <summary>
        /// Sends the absolute URL to the service and returns its reformatted form, authenticating
        /// with the license key.
        /// </summary>
        public string PreSignURL(Uri url, string licenseKey)
        {
            string r;
            SystemDeployServiceClient svc = CreateProxy(CALVENIX5APP_USERNAME_LIVE, licenseKey);
            r = svc.GetFormattedUrl(url.AbsoluteUri);
            svc.Close();
            return r;
        }
        #endregion

        #region UpdaterSevice Releated

        /// <summary>
        /// Sends the current version and returns the service's reply, which SelfUpdaterProvider
        /// parses as a Version when it is not empty.
        /// </summary>
        public string GetUpdaterVersion(ProductType productType, string version)
        {
            string r;
            SystemDeployServiceClient svc = CreateProxy(PUBLIC_USERNAME, PUBLIC_USERPASSWORD);
            r = svc.GetUpdaterVersion(ConvertToString(productType), version);
            svc.Close();

            return r;
        }

        public string GetUpdaterUrl(ProductType productType, string version)
        {
            string r;
            SystemDeployServiceClient svc = CreateProxy(PUBLIC_USERNAME, PUBLIC_USERPASSWORD);
            r = svc.GetUpdaterUrl(ConvertToString(productType), version);
            svc.Close();

            return r;
        }

        public string GetUdbVersion(UDBType udbType, ProductType productType, string version, string licenseKey)
        {
            string r;
            SystemDeployServiceClient svc = CreateProxy(CALVENIX5APP_USERNAME_LIVE, licenseKey);
            r = svc.GetUdbVersion(ConvertToString(udbType), ConvertToString(productType), version);
            svc.Close();
            return r;                            
        }

        public string GetUdbUrl(UDBType udbType, ProductType productType, string version, string licenseKey)
        {
            string r;
            SystemDeployServiceClient svc = CreateProxy(CALVENIX5APP_USERNAME_LIVE, licenseKey);
            r = svc.GetUdbUrl(ConvertToString(udbType), ConvertToString(productType), version);
            svc.Close();
            return r;                                        
        }

        #endregion

        #region Proxy referred

        private SystemDeployServiceClient CreateProxy(string username, string password)
        {
            SystemDeployServiceClient svc = new SystemDeployServiceClient(
                                                GetBindingElement(), GetRemoteEndpointAddress());

            // An empty username or password leaves that credential unset rather than sending an
            // empty value.
            if (!String.IsNullOrEmpty(username))
                svc.ClientCredentials.UserName.UserName = username;

            if (!String.IsNullOrEmpty(password))
                svc.ClientCredentials.UserName.Password = password;
            return svc;
        }

        static BasicHttpBinding s_binding = null;
        private static BasicHttpBinding GetBindingElement()
        {
            // The binding is built once and shared by all proxies; only its name is reassigned on
            // each call.
            if (s_binding == null)
            {
                s_binding = new BasicHttpBinding();
                // Transport security plus a username token in the message: the channel is HTTPS,
                // and each message carries the account name and password.
                s_binding.Security.Mode = BasicHttpSecurityMode.TransportWithMessageCredential;
                s_binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                s_binding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
                s_binding.Security.Transport.Realm = "";
                s_binding.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.UserName;
                s_binding.Security.Message.AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default;
            }
            s_binding.Name = "ISystemDeployService";  
            return s_binding;
        }

        static EndpointAddress s_remoteAddress = null;
        private static EndpointAddress GetRemoteEndpointAddress()
        {
            // The host is read from settings on every call, but only the first call builds the
            // address, so later changes to ServicesHost are not picked up.
            string host = UpdateManager.Instance.Settings.ServicesHost;            
            if (s_remoteAddress == null)
                s_remoteAddress = new EndpointAddress(new Uri(new Uri(host), "SystemDeployService.svc").AbsoluteUri);
            return s_remoteAddress;
        }

        /// <summary>
        /// Maps each product to its service code; any other value becomes an empty string.
        /// </summary>
        private static string ConvertToString(ProductType productType)
        {
            switch (productType)
            {
                case ProductType.CALVENIX4MDT:
                    return "mdt";
                case ProductType.CALVENIX4SCCM:
                    return "uiusd";
                case ProductType.CALVENIX5:
                    return "calvenix5";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Same mapping for update-database kinds.
        /// </summary>
        private static string ConvertToString(UDBType udbType)
        {
            switch (udbType)
            {
                case UDBType.Exe:
                    return "exe";
                case UDBType.Driver:
                    return "driver";                
                default:
                    return String.Empty;
            }
        }
        #endregion
    }
}
