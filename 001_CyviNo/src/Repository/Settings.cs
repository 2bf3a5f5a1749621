using System.ComponentModel;

namespace CyviNo.Repository
{
    /// <summary>
    /// A repository's settings (Settings.ini). A change of a platform or updating value raises
    /// PropertyChanged, on which the repository rewrites the file; LastEditUser does not.
    /// </summary>
    public class Settings
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        public Settings()
        {
            Platforms = new SupportedPlatforms(this);
            Updates = new Updating(this);
        }

        [DisplayName("Last Edit"), Description("Who last edited these settings, and when."), ReadOnly(true)]
        public string LastEditUser { get; set; }

        [DisplayName("Supported Platforms"), Description("The platforms this CALVENIX Repository supports."), TypeConverter(typeof(ExpandableObjectConverter))]
        public SupportedPlatforms Platforms { get; private set; }

        [DisplayName("Updating"), Description("How this CALVENIX Repository is updated."), TypeConverter(typeof(ExpandableObjectConverter))]
        public Updating Updates { get; private set; }

        public override string ToString() => string.Empty;

        public class SupportedPlatforms
        {
            private readonly Settings settings;
            private bool win810AMD64, win810X86;

            internal SupportedPlatforms(Settings settings) { this.settings = settings; }

            [DisplayName("Windows 8.1-10 AMD64")]
            public bool WIN810_AMD64 { get { return win810AMD64; } set { if (win810AMD64 == value) return; win810AMD64 = value; settings.NotifyPropertyChanged("WIN810_AMD64"); } }

            [DisplayName("Windows 8.1-10 X86")]
            public bool WIN810_X86 { get { return win810X86; } set { if (win810X86 == value) return; win810X86 = value; settings.NotifyPropertyChanged("WIN810_X86"); } }

            public override string ToString() => string.Empty;
        }

        public class Updating
        {
            public enum ReleaseChannels { Stable, Test }

            private readonly Settings settings;
            private ReleaseChannels releaseChannel;
            private bool components, database, discoveryTool, crcValidation;

            internal Updating(Settings settings) { this.settings = settings; }

            [DisplayName("Release Channel"), Description("Stable takes released updates only; Test also takes updates in testing.")]
            public ReleaseChannels ReleaseChannel { get { return releaseChannel; } set { if (releaseChannel == value) return; releaseChannel = value; settings.NotifyPropertyChanged("ReleaseChannel"); } }

            [DisplayName("Components"), Description("Update the repository's components (uiuprep.exe).")]
            public bool Components { get { return components; } set { if (components == value) return; components = value; settings.NotifyPropertyChanged("Components"); } }

            [DisplayName("Database"), Description("Update the repository's driver database and driver files.")]
            public bool Database { get { return database; } set { if (database == value) return; database = value; settings.NotifyPropertyChanged("Database"); } }

            [DisplayName("Discovery Tool"), Description("Update the repository's Discovery Tool.")]
            public bool DiscoveryTool { get { return discoveryTool; } set { if (discoveryTool == value) return; discoveryTool = value; settings.NotifyPropertyChanged("DiscoveryTool"); } }

            [DisplayName("CRC Validation"), Description("Check each downloaded driver file's CRC.")]
            public bool CRCValidation { get { return crcValidation; } set { if (crcValidation == value) return; crcValidation = value; settings.NotifyPropertyChanged("CRCValidation"); } }

            public override string ToString() => string.Empty;
        }
    }
}
