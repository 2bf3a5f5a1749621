/*
 * Holds a snapshot of the local Configuration Manager, management console and plug-in install
 * state as plain properties, laid out for a WinForms PropertyGrid through Category, DisplayName,
 * Description and Browsable attributes. The class-level ReadOnly attribute stops editing in the
 * grid, while code can still fill every value through the public setters. Nested Site, Parent,
 * CALVENIXPackages and Package objects group related values and share one TypeConverter attribute
 * that governs how the grid renders them. The private ShouldSerialize methods are found by name
 * through reflection, and by returning false they keep each paired value from being treated as
 * changed from its default.
 */
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;

using static CALVENIX.UI;

namespace CALVENIX.Controls {
    /// <summary>
    /// Because ReadOnly(true) sits on the type rather than on single properties, the grid shows
    /// every property of an instance as non-editable, yet assignments made from code are
    /// unaffected.
    /// </summary>
    [ReadOnly(true)]
    public class EnvironmentState {
        #region Microsoft Configuration Manager
        /// <summary>
        /// Properties with the same Category text are gathered under one heading, so this exact
        /// string must match its neighbours; a one-letter difference would open a second group.
        /// </summary>
        [Category("Microsoft Configuration Manager")]
        [DisplayName("Installed")]
        [Description("Indicates whether or not System Center Configuration Manager is installed locally on this system.")]
        public bool ConfigMgrInstalled { get; set; }
        /// <summary>
        /// The property descriptor pairs this private method with ConfigMgrInstalled by the
        /// ShouldSerialize plus property-name pattern; returning false means the value never counts
        /// as non-default, so the grid never shows it in bold and designer serialization skips it.
        /// Renaming the property without renaming this method silently breaks the pairing.
        /// </summary>
        private bool ShouldSerializeConfigMgrInstalled() {
            return false;
        }
        [Category("Microsoft Configuration Manager")]
        [DisplayName("Version")]
        [Description("The local version of System Center Configuration Manager.")]
        public string ConfigMgrVersion { get; set; }
        private bool ShouldSerializeConfigMgrVersion() {
            return false;
        }
        /// <summary>
        /// Browsable(false) keeps this property out of the grid entirely, so its Category,
        /// DisplayName and Description only take effect if it is made browsable again; code can
        /// still read and set it.
        /// </summary>
        [Category("Microsoft Configuration Manager")]
        [DisplayName("Description")]
        [Description("The release label associated with the local version of System Center Configuration Manager.")]
        [Browsable(false)]
        public string ConfigMgrDescription { get; set; }
        private bool ShouldSerializeConfigMgrDescription() {
            return false;
        }
        [Category("Microsoft Configuration Manager")]
        [DisplayName("Domain")]
        [Description("The domain System Center Configuration Manager is associated with.")]
        public string ConfigMgrDomain { get; set; }
        private bool ShouldSerializeConfigMgrDomain() {
            return false;
        }
        /// <summary>
        /// Unlike the string and bool properties around it, no ShouldSerialize method is paired
        /// with this one, so the descriptor's default rule decides whether it is treated as
        /// changed.
        /// </summary>
        [Category("Microsoft Configuration Manager")]
        [DisplayName("Site")]
        [Description("Site details for System Center Configuration Manager.")]
        public Site ConfigMgrSite { get; set; }

        [Category("Microsoft Configuration Manager")]
        [DisplayName("Parent")]
        [Description("The parent server System Center Configuration Manager is attached to (if applicable.)")]
        public Parent ConfigMgrParent { get; set; }
        #endregion

        #region Microsoft Management Console
        /// <summary>
        /// Starts a second grid heading; its four properties mirror the Configuration Manager
        /// group's installed, version and hidden description trio plus a connected server.
        /// </summary>
        [Category("Microsoft Management Console")]
        [DisplayName("Installed")]
        [Description("Indicates whether or not System Center Management Console is installed locally on this system.")]
        public bool MgmtConsoleInstalled { get; set; }
        private bool ShouldSerializeMgmtConsoleInstalled() {
            return false;
        }
        [Category("Microsoft Management Console")]
        [DisplayName("Version")]
        [Description("The local version of System Center Management Console.")]
        public string MgmtConsoleVersion { get; set; }
        private bool ShouldSerializeMgmtConsoleVersion() {
            return false;
        }
        [Category("Microsoft Management Console")]
        [DisplayName("Description")]
        [Description("The release label associated with the local version of System Center Management Console.")]
        [Browsable(false)]
        public string MgmtConsoleDescription { get; set; }
        private bool ShouldSerializeMgmtConsoleDescription() {
            return false;
        }
        [Category("Microsoft Management Console")]
        [DisplayName("Configuration Manager Server")]
        [Description("The server that this Management Console connects to.")]
        public string MgmtConsoleConnectedServer { get; set; }
        private bool ShouldSerializeMgmtConsoleConnectedServer() {
            return false;
        }
        #endregion

        #region CALVENIX Plugin
        /// <summary>
        /// The grid heading comes from this Category text, not from the region name above, so the
        /// plug-in properties appear under this label.
        /// </summary>
        [Category("Universal Imaging Utility Plug-in")]
        [DisplayName("Library Installed")]
        [Description("Indicates whether or not the CALVENIX plug-in library (.DLL) is installed on the local system.This is required to view the plug-in via the Task Sequence Editor.This is the only required component for Remote Consoles.")]
        public bool LibraryInstalled { get; set; }
        private bool ShouldSerializeLibraryInstalled() {
            return false;
        }
        [Category("Universal Imaging Utility Plug-in")]
        [DisplayName("Description")]
        [Description("The release label associated with the local plug-in library.")]
        public string PluginDescription { get; set; }
        private bool ShouldSerializePluginDescription() {
            return false;
        }
        [Category("Universal Imaging Utility Plug-in")]
        [DisplayName("Version")]
        [Description("The version of the locally-installed plug-in library.")]
        public string PluginVersion { get; set; }
        private bool ShouldSerializePluginVersion() {
            return false;
        }
        /// <summary>
        /// Held as a string beside PluginVersion; nothing in this class compares the two, so any
        /// comparison made on them is textual unless the values are parsed.
        /// </summary>
        [Category("Universal Imaging Utility Plug-in")]
        [DisplayName("Latest Version")]
        [Description("The latest available version of the plug-in library.")]
        public string PluginLatestVersion { get; set; }
        private bool ShouldSerializePluginLatestVersion() {
            return false;
        }
        [Category("Universal Imaging Utility Plug-in")]
        [DisplayName("MOF Installed")]
        [Description("Indicates whether or not the CALVENIX plug-in MOF is installed on the local system.This is required for SMS Providers.")]
        public bool MOFInstalled { get; set; }
        private bool ShouldSerializeMOFInstalled() {
            return false;
        }
        [Category("Universal Imaging Utility Plug-in")]
        [DisplayName("Schema Version")]
        [Description("The schema version associated with the CALVENIX plug-in MOF.")]
        public string MOFSchemaVersion { get; set; }
        private bool ShouldSerializeMOFSchemaVersion() {
            return false;
        }
        [Category("Universal Imaging Utility Plug-in")]
        [DisplayName("Latest Schema Version")]
        [Description("The latest available version of the schema associated with the CALVENIX plug-in MOF.")]
        public string MOFSchemaLatestVersion { get; set; }
        private bool ShouldSerializeMOFSchemaLatestVersion() {
            return false;
        }
        /// <summary>
        /// Nothing here enforces the three-character length the description states; any string
        /// assigned is shown as is.
        /// </summary>
        [Category("Universal Imaging Utility Plug-in")]
        [DisplayName("License Key ID")]
        [Description("The first three characters of the license key associated with the local plug-in. This is registered with the SMS Provider, and is referenced by Task Sequences that include the CALVENIX. This is not automatically updated when the license key associated with the CALVENIX is changed; rather, it is updated with the Provider when a plug-in update is performed.")]
        public string PluginLicenseKeyID { get; set; }
        private bool ShouldSerializePluginLicenseKeyID() {
            return false;
        }
        [Category("Universal Imaging Utility Plug-in")]
        [DisplayName("Latest License Key ID")]
        [Description("The first three characters of the license key associated with the CALVENIX.")]
        public string PluginLatestLicenseKeyID { get; set; }
        private bool ShouldSerializePluginLatestLicenseKeyID() {
            return false;
        }
        /// <summary>
        /// The inline initializer means a new instance never has a null Packages, even though the
        /// property is hidden from the grid and no constructor line sets it.
        /// </summary>
        [Category("Universal Imaging Utility Plug-in")]
        [DisplayName("Configuration Manager Packages")]
        [Description("The System Center Configuration Manager Packages associated with the CALVENIX Repository.")]
        [Browsable(false)]
        public CALVENIXPackages Packages { get; set; } = new CALVENIXPackages();
        #endregion

        /// <summary>
        /// Creates the Site and Parent objects so callers can assign their fields straight away
        /// without null checks; Packages has already been set by its initializer before this body
        /// runs.
        /// </summary>
        public EnvironmentState() {
            ConfigMgrSite = new Site();
            ConfigMgrParent = new Parent();
        }
    }

    /// <summary>
    /// Site only groups three strings, each null until assigned, and each paired with a
    /// ShouldSerialize method returning false, so none is ever shown as modified.
    /// </summary>
    [TypeConverter(typeof(EmptyStringPropertyGridConverter))]
    public class Site {
        public string Name { get; set; }
        private bool ShouldSerializeName() {
            return false;
        }
        public string Type { get; set; }
        private bool ShouldSerializeType() {
            return false;
        }
        public string Code { get; set; }
        private bool ShouldSerializeCode() {
            return false;
        }
    }

    /// <summary>
    /// Parent's Code is a separate value from Site's Code; filling one does not fill the other.
    /// </summary>
    [TypeConverter(typeof(EmptyStringPropertyGridConverter))]
    public class Parent {
        public string Server { get; set; }
        private bool ShouldSerializeServer() {
            return false;
        }
        public string Code { get; set; }
        private bool ShouldSerializeCode() {
            return false;
        }
    }

    [TypeConverter(typeof(EmptyStringPropertyGridConverter))]
    public class CALVENIXPackages {
        /// <summary>
        /// No Category is set on these properties, so when a CALVENIXPackages object is shown on
        /// its own the grid places them under its default Misc heading.
        /// </summary>
        [DisplayName("CALVENIX Repository Package")]
        [Description("The CALVENIX Repository Package is comprised of the entire CALVENIX Repository, including executables and driver files. This Package is necessary to reference in the \"CALVENIX Deployment Configuration\" Task Sequence step.")]
        public Package CALVENIXRepositoryPackage { get; set; }
        private bool ShouldSerializeCALVENIXRepositoryPackage() {
            return false;
        }
        [DisplayName("CALVENIX Components Package")]
        [Description("The CALVENIX Components Package is comprised of the \"components\" directory within the CALVENIX Repository, which only includes the executable files necessary to execute CALVENIX.")]
        public Package CALVENIXComponentsPackage { get; set; }
        private bool ShouldSerializeCALVENIXComponentsPackage() {
            return false;
        }

        /// <summary>
        /// Without these instances, the grid would show empty CALVENIXRepositoryPackage and
        /// CALVENIXComponentsPackage entries that cannot be expanded, and any code that sets Name or
        /// Path on them would throw.
        /// </summary>
        public CALVENIXPackages() {
            // Both Package objects are independent instances, so setting a field on one never
            // changes the other.
            CALVENIXRepositoryPackage = new Package();
            CALVENIXComponentsPackage = new Package();
        }
    }

    /// <summary>
    /// Package has no constructor and no defaults, so Name, Path and Description stay null until
    /// code assigns them.
    /// </summary>
    [TypeConverter(typeof(EmptyStringPropertyGridConverter))]
    public class Package {
        public string Name { get; set; }
        private bool ShouldSerializeName() {
            return false;
        }
        public string Path { get; set; }
        private bool ShouldSerializePath() {
            return false;
        }
        public string Description { get; set; }
        private bool ShouldSerializeDescription() {
            return false;
        }
    }
}
