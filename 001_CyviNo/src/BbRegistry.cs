/*
 * Keeps the program's settings as values under one key in the local-machine registry hive. The
 * constructor opens or creates that key once, and Dispose closes it. Each property reads the
 * registry on every get, with no caching, and writes straight through on set. After a write it
 * raises PropertyChanged with the property's name so bound views refresh. Repository references
 * are stored separately as multi-string values of a "Repositories" subkey, each holding path, user
 * and password in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;

namespace CyviNo
{
    /// <summary>
    /// The program's settings, kept as values of one registry key. Strings read as empty and flags
    /// as their default until first written; every write raises PropertyChanged.
    /// </summary>
    public class BbRegistry : INotifyPropertyChanged, IDisposable
    {
        public const string KeyPath_CALVENIX5 = @"SOFTWARE\CALVENIX\CALVENIX5";

        /// <summary>
        /// The shared handle that every getter, setter and repository method goes through.
        /// </summary>
        protected RegistryKey Key_CALVENIX5 { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        public BbRegistry()
        {
            // CreateSubKey opens the key for writing and creates it if it is missing, so the
            // getters below never see a null key.
            Key_CALVENIX5 = Registry.LocalMachine.CreateSubKey(KeyPath_CALVENIX5);
        }

        public void Dispose()
        {
            Key_CALVENIX5?.Close();
        }

        /// <summary>
        /// A missing value reads as an empty string. A value stored as a non-string kind, such as a
        /// DWORD, makes this cast throw.
        /// </summary>
        protected string GetString(string name) { return (string)Key_CALVENIX5.GetValue(name, string.Empty); }
        /// <summary>
        /// Booleans written through SetValue are stored as the strings "True" or "False", which
        /// Convert.ToBoolean parses back. A DWORD of 1 would also read as true.
        /// </summary>
        protected bool GetBool(string name, bool defaultValue) { return Convert.ToBoolean(Key_CALVENIX5.GetValue(name, defaultValue)); }
        protected void SetValue(string name, object value, string propertyName)
        {
            // A null string is dropped, as in CALVENIX5Registry; assign an empty string to clear.
            if (value == null) return;
            // The value kind is inferred from the object: a string is stored as a string, and a
            // bool is stored as its text.
            Key_CALVENIX5.SetValue(name, value);
            // Raised only after a successful write, so a dropped null or a failed write gives
            // listeners no event.
            NotifyPropertyChanged(propertyName);
        }

        public bool Development { get { return GetBool("Development", false); } set { SetValue("Development", value, "Development"); } }
        public bool Beta { get { return GetBool("Beta", false); } set { SetValue("Beta", value, "Beta"); } }
        public string LicenseKey { get { return GetString("LicenseKey"); } set { SetValue("LicenseKey", value, "LicenseKey"); } }

        public string ProxyAddress { get { return GetString("ProxyAddress"); } set { SetValue("ProxyAddress", value, "ProxyAddress"); } }
        /// <summary>
        /// The port is kept as text and is not checked as a number here.
        /// </summary>
        public string ProxyPort { get { return GetString("ProxyPort"); } set { SetValue("ProxyPort", value, "ProxyPort"); } }
        public string ProxyUserName { get { return GetString("ProxyUserName"); } set { SetValue("ProxyUserName", value, "ProxyUserName"); } }
        public string ProxyPassword { get { return GetString("ProxyPassword"); } set { SetValue("ProxyPassword", value, "ProxyPassword"); } }

        public string RepositoryPath { get { return GetString("RepositoryPath"); } set { SetValue("RepositoryPath", value, "RepositoryPath"); } }
        public string RepositoryAdminDomainUser { get { return GetString("RepositoryAdminDomainUser"); } set { SetValue("RepositoryAdminDomainUser", value, "RepositoryAdminDomainUser"); } }
        public string RepositoryAdminPassword { get { return GetString("RepositoryAdminPassword"); } set { SetValue("RepositoryAdminPassword", value, "RepositoryAdminPassword"); } }
        public string SelectedUDBPath { get { return GetString("SelectedUDBPath"); } set { SetValue("SelectedUDBPath", value, "SelectedUDBPath"); } }

        // The step's default in Actions.xml (CALVENIX_SignedDriversOnly) is true, and so is this.
        public bool SignedDriversOnly { get { return GetBool("SignedDriversOnly", true); } set { SetValue("SignedDriversOnly", value, "SignedDriversOnly"); } }
        /// <summary>
        /// Like SignedDriversOnly, this defaults to true until a value is first written.
        /// </summary>
        public bool Multithreaded { get { return GetBool("Multithreaded", true); } set { SetValue("Multithreaded", value, "Multithreaded"); } }

        // The blob containers updates come from: each its address with its shared access
        // signature, as CALVENIXBlobManager's SAS_ fields hold them. Empty leaves those as built.
        public string BlobSAS_CALVENIX { get { return GetString("BlobSAS_CALVENIX"); } set { SetValue("BlobSAS_CALVENIX", value, "BlobSAS_CALVENIX"); } }
        public string BlobSAS_DRIVERUDBS { get { return GetString("BlobSAS_DRIVERUDBS"); } set { SetValue("BlobSAS_DRIVERUDBS", value, "BlobSAS_DRIVERUDBS"); } }
        public string BlobSAS_DRIVERFILES { get { return GetString("BlobSAS_DRIVERFILES"); } set { SetValue("BlobSAS_DRIVERFILES", value, "BlobSAS_DRIVERFILES"); } }
        public string BlobSAS_PUBLIC { get { return GetString("BlobSAS_PUBLIC"); } set { SetValue("BlobSAS_PUBLIC", value, "BlobSAS_PUBLIC"); } }

        /// <summary>
        /// The repositories this PC references, by label: { path, domain\user, password }, each
        /// kept as one multi-string value of the "Repositories" subkey, named by its label.
        /// </summary>
        public Dictionary<string, string[]> GetRepositoryReferences()
        {
            var references = new Dictionary<string, string[]>();
            // Even a read creates the subkey if it is absent.
            using (RegistryKey repositories = Key_CALVENIX5.CreateSubKey("Repositories"))
                foreach (string label in repositories.GetValueNames())
                    if (repositories.GetValue(label) is string[] reference && reference.Length == 3)
                        references[label] = reference;
            return references;
        }

        public void SetRepositoryReference(string label, string path, string domainUser, string password)
        {
            using (RegistryKey repositories = Key_CALVENIX5.CreateSubKey("Repositories"))
                repositories.SetValue(label, new[] { path ?? string.Empty, domainUser ?? string.Empty, password ?? string.Empty }, RegistryValueKind.MultiString);
            // "Repositories" is not a property name, so listeners have to check for this exact
            // string.
            NotifyPropertyChanged("Repositories");
        }

        public void RemoveRepositoryReference(string label)
        {
            using (RegistryKey repositories = Key_CALVENIX5.CreateSubKey("Repositories"))
                repositories.DeleteValue(label, false);
            NotifyPropertyChanged("Repositories");
        }
    }
}
