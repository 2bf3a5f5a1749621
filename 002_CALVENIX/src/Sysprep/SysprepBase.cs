/*
 * Holds the shared shape of a machine-setup configuration. The abstract properties and the Reset,
 * InitializeProperties, Load and Save methods leave storage and file handling to subclasses, while
 * the base class owns change notification and time-zone data. The constructor fills three
 * time-zone lists before any subclass code runs: a fixed list with "(GMT…)" labels and numeric
 * Index values, a fixed list with "(UTC…)" labels and no Index, and a list read from the local
 * machine's registry. GetCurrentSystemTimeZone reads the registry again on each call and chooses
 * which value to return by operating-system major version. PropertyChanged can only be raised
 * through the protected NotifyPropertyChanged, so subclasses decide which property edits are
 * announced.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

using Microsoft.Win32;

namespace CALVENIX.Sysprep
{
    /// <summary>
    /// Implements INotifyPropertyChanged so data-binding clients can subscribe to PropertyChanged.
    /// The base class raises nothing on its own, because every settings property is abstract and
    /// only subclass setters can reach NotifyPropertyChanged.
    /// </summary>
    public abstract class SysprepBase : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Architectures, NetworkLocations and ProtectYourPCTypes are nested in this class, so
        /// outside code names them as SysprepBase.Architectures and so on.
        /// </summary>
        public abstract Architectures Architecture { get; set; }

        public abstract string ComputerName { get; set; }

        /// <summary>
        /// The string settings, including the password ones, have no validation at this level; any
        /// rule about length, null or empty values belongs to the subclass that stores them.
        /// </summary>
        public abstract string AdministratorPassword { get; set; }
        public abstract string RegisteredOwner { get; set; }
        public abstract string RegisteredOrganization { get; set; }

        /// <summary>
        /// ProductKey and ProductKey1 through ProductKey5 are six independent abstract properties.
        /// The base class neither joins nor splits them, so keeping them consistent with each other
        /// is left to each subclass.
        /// </summary>
        public abstract string ProductKey { get; set; }
        public abstract string ProductKey1 { get; set; }
        public abstract string ProductKey2 { get; set; }
        public abstract string ProductKey3 { get; set; }
        public abstract string ProductKey4 { get; set; }
        public abstract string ProductKey5 { get; set; }

        /// <summary>
        /// AutoLogon is a separate flag from the user name and password beside it, and nothing here
        /// clears or checks those strings when the flag is false.
        /// </summary>
        public abstract bool AutoLogon { get; set; }
        public abstract string AutoLogonUserName { get; set; }
        public abstract string AutoLogonUserPassword { get; set; }

        public abstract NetworkLocations NetworkLocation { get; set; }

        /// <summary>
        /// JoinDomain and JoinWorkgroup are two separate booleans rather than one choice, and the
        /// base class does not prevent both being true at once. Any exclusivity between them must
        /// come from subclasses or callers.
        /// </summary>
        public abstract bool JoinDomain { get; set; }
        public abstract string DomainName { get; set; }
        public abstract string DomainUserName { get; set; }
        public abstract string DomainUserPassword { get; set; }

        public abstract bool JoinWorkgroup { get; set; }
        public abstract string WorkgroupName { get; set; }

        /// <summary>
        /// TimeZone is a plain string, and nothing here ties it to an entry in TimeZones,
        /// INFTimeZones or XMLTimeZones. Callers that look it up there must handle a value that
        /// appears in none of them.
        /// </summary>
        public abstract string TimeZone { get; set; }
        public abstract bool PromptForTimeZone { get; set; }

        public abstract ProtectYourPCTypes ProtectYourPC { get; set; }

        public abstract bool CopyDefaultAdministratorProfile { get; set; }

        public abstract bool SkipMachineOOBE { get; set; }

        /// <summary>
        /// SetCurrentTimeZone is left to subclasses. GetCurrentSystemTimeZone below returns the
        /// machine's registry value, which an implementation can draw on, but the base class calls
        /// neither method itself.
        /// </summary>
        public abstract void SetCurrentTimeZone();

        /// <summary>
        /// Reset, Load and Save report their outcome as a bool. The base class gives no meaning to
        /// true or false beyond what each override returns.
        /// </summary>
        public abstract bool Reset();
        public abstract void InitializeProperties();
        /// <summary>
        /// Load and Save take a file path, and the base class does no checking of it, so how an
        /// empty, null or missing path is treated is decided entirely by the override.
        /// </summary>
        public abstract bool Load(string path);
        public abstract bool Save(string path);

        /// <summary>
        /// Field-like event: subscribers are added with +=, and the delegate stays null until the
        /// first one arrives, which is why NotifyPropertyChanged checks it before invoking.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Time zone information list from the registry
        /// </summary>
        public List<TimeZoneInfo> TimeZones { get; private set; }
        /// <summary>
        /// INFTimeZones and XMLTimeZones, like TimeZones, have private setters, so only this class
        /// can replace the lists. Callers holding a List reference can still add or remove entries,
        /// and those edits are visible to every other user of the same instance. INFTimeZones is
        /// built from fixed data and does not depend on the running machine.
        /// </summary>
        public List<TimeZoneInfo> INFTimeZones { get; private set; }
        /// <summary>
        /// Several Std names appear in both fixed lists with different labels or offsets. For
        /// example, "E. Europe Standard Time" is Bucharest in the INF data but Chisinau in the XML
        /// data. The two lists therefore cannot be merged or cross-matched by Std alone.
        /// </summary>
        public List<TimeZoneInfo> XMLTimeZones { get; private set; }

        /// <summary>
        /// Architecture enumeration
        /// </summary>
        public enum Architectures
        {
            /// <summary>
            /// Specifies Intel 32-bit x86 architecture.
            /// </summary>
            x86,
            /// <summary>
            /// Specifies Intel 64-bit x64 architecture.
            /// </summary>
            amd64
        }

        /// <summary>
        /// Declaration order gives Work = 0, Home = 1 and Other = 2, just as Architectures gives
        /// x86 = 0 and amd64 = 1. Reordering members changes these numbers wherever values are
        /// stored or cast as integers.
        /// </summary>
        public enum NetworkLocations
        {
            /// <summary>
            /// Specifies the work network location.
            /// </summary>
            Work,
            /// <summary>
            /// Specifies the home network location.
            /// </summary>
            Home,
            /// <summary>
            /// Specifies the other nework location.
            /// </summary>
            Other
        }

        /// <summary>
        /// The Description attributes hold each option's readable text. Reading that text needs
        /// reflection on the enum field, because ToString returns the member name, such as
        /// INSTALL_ALL. Values follow declaration order: INSTALL_ALL = 0, INSTALL_IMPORTANT = 1 and
        /// ASK_LATER = 2.
        /// </summary>
        public enum ProtectYourPCTypes
        {
            /// <summary>
            /// Specifies install all updates automatically.
            /// </summary>
            [Description("Install all updates automatically (Recommended)")]
            INSTALL_ALL,
            /// <summary>
            /// Specifies install only important security updates automatically.
            /// </summary>
            [Description("Install only important security updates automatically")]
            INSTALL_IMPORTANT,
            /// <summary>
            /// Specifies ask later option.
            /// </summary>
            [Description("Ask me later")]
            ASK_LATER
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SysprepBase()
        {
            // Both fixed lists and the registry's list are built in the base constructor, which
            // runs before any derived constructor body. Derived constructors can therefore already
            // read INFTimeZones, XMLTimeZones and TimeZones. The calls are independent, so their
            // order does not matter.
            InitializeXPTimeZones();
            InitializeXMLTimeZones();
            // InitializeTimeZoneInfo is the only one of the three calls that reads the machine. If
            // the registry key is absent, it still leaves TimeZones as an empty list rather than
            // null.
            InitializeTimeZoneInfo();
        }

        /// <summary>
        /// Handler for INotifyPropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // PropertyChanged is null while nobody has subscribed, and invoking a null delegate
            // would throw NullReferenceException. In that case the call is skipped and the
            // notification simply goes nowhere.
            if (PropertyChanged != null)
            {
                // The sender is this instance, and the argument carries the property name. Binding
                // clients match that name against their property paths, so a misspelt name updates
                // nothing and raises no error.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region InitializeXPTimeZones()

        private void InitializeXPTimeZones()
        {
            // Each call creates a fresh list. Because this private method is called only from the
            // constructor, every instance builds and holds its own copy of this data.
            INFTimeZones = new List<TimeZoneInfo>();
            // Each Display begins with the offset in parentheses: sign, two-digit hours, colon,
            // two-digit minutes. For example, "(GMT+04:30)" for Kabul means 4.5 hours ahead. Index
            // is stored exactly as given, and this class attaches no meaning to it.
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+04:30) Kabul", Std = "Afghanistan Standard Time", Index = 175 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-09:00) Alaska", Std = "Alaskan Standard Time", Index = 3 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+03:00) Kuwait, Riyadh", Std = "Arab Standard Time", Index = 150 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+04:00) Abu Dhabi, Muscat", Std = "Arabian Standard Time", Index = 165 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+03:00) Baghdad", Std = "Arabic Standard Time", Index = 158 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-04:00) Atlantic Time (Canada)", Std = "Atlantic Standard Time", Index = 50 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+09:30) Darwin", Std = "AUS Central Standard Time", Index = 245 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+10:00) Canberra, Melbourne, Sydney", Std = "AUS Eastern Standard Time", Index = 255 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-01:00) Azores", Std = "Azores Standard Time", Index = 80 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-06:00) Saskatchewan", Std = "Canada Central Standard Time", Index = 25 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-01:00) Cape Verde Is.", Std = "Cape Verde Standard Time", Index = 83 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+04:00) Baku, Tbilisi, Yerevan", Std = "Caucasus Standard Time", Index = 170 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+09:30) Adelaide", Std = "Cen. Australia Standard Time", Index = 250 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-06:00) Central America", Std = "Central America Standard Time", Index = 33 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+06:00) Astana, Dhaka", Std = "Central Asia Standard Time", Index = 195 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague", Std = "Central Europe Standard Time", Index = 95 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+01:00) Sarajevo, Skopje, Warsaw, Zagreb", Std = "Central European Standard Time", Index = 100 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+11:00) Magadan, Solomon Is., New Caledonia", Std = "Central Pacific Standard Time", Index = 280 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-06:00) Central Time (US & Canada)", Std = "Central Standard Time", Index = 20 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+08:00) Beijing, Chongqing, Hong Kong, Urumqi", Std = "China Standard Time", Index = 210 });
            // Dateline carries Index 0, which is also the value InitializeTimeZoneInfo assigns
            // when a registry zone has no Index value. Index 0 alone therefore does not identify
            // this zone when registry and INF entries are compared.
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-12:00) International Date Line West", Std = "Dateline Standard Time", Index = 0 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+03:00) Nairobi", Std = "E. Africa Standard Time", Index = 155 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+10:00) Brisbane", Std = "E. Australia Standard Time", Index = 260 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+02:00) Bucharest", Std = "E. Europe Standard Time", Index = 115 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-03:00) Brasilia", Std = "E. South America Standard Time", Index = 65 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-05:00) Eastern Time (US & Canada)", Std = "Eastern Standard Time", Index = 35 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+02:00) Cairo", Std = "Egypt Standard Time", Index = 120 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+05:00) Ekaterinburg", Std = "Ekaterinburg Standard Time", Index = 180 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+12:00) Fiji, Kamchatka, Marshall Is.", Std = "Fiji Standard Time", Index = 285 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+02:00) Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius", Std = "FLE Standard Time", Index = 125 });
            // This entry and "Casablanca, Monrovia" are labelled "(GMT)" with no sign or digits.
            // Any code that parses the offset out of Display must accept that shorter form as
            // zero.
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT) Greenwich Mean Time : Dublin, Edinburgh, Lisbon, London", Std = "GMT Standard Time", Index = 85 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-03:00) Greenland", Std = "Greenland Standard Time", Index = 73 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT) Casablanca, Monrovia", Std = "Greenwich Standard Time", Index = 90 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+02:00) Athens, Beirut, Istanbul, Minsk", Std = "GTB Standard Time", Index = 130 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-10:00) Hawaii", Std = "Hawaiian Standard Time", Index = 2 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+05:30) Chennai, Kolkata, Mumbai, New Delhi", Std = "India Standard Time", Index = 190 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+03:30) Tehran", Std = "Iran Standard Time", Index = 160 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+02:00) Jerusalem", Std = "Jerusalem Standard Time", Index = 135 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+09:00) Seoul", Std = "Korea Standard Time", Index = 230 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-06:00) Guadalajara, Mexico City, Monterrey", Std = "Mexico Standard Time", Index = 30 });
            // The Std value "Mexico Standard Time 2" ends in a digit instead of "Standard Time".
            // Code that expects or strips that suffix has to allow for this name.
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-07:00) Chihuahua, La Paz, Mazatlan", Std = "Mexico Standard Time 2", Index = 13 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-02:00) Mid-Atlantic", Std = "Mid-Atlantic Standard Time", Index = 75 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-07:00) Mountain Time (US & Canada)", Std = "Mountain Standard Time", Index = 10 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+06:30) Rangoon", Std = "Myanmar Standard Time", Index = 203 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+06:00) Almaty, Novosibirsk", Std = "N. Central Asia Standard Time", Index = 201 });
            // Offsets here are not limited to whole or half hours: Kathmandu is +05:45, or 5.75
            // hours. The minutes must be read from the label rather than assumed to be 00 or 30.
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+05:45) Kathmandu", Std = "Nepal Standard Time", Index = 193 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+12:00) Auckland, Wellington", Std = "New Zealand Standard Time", Index = 290 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-03:30) Newfoundland", Std = "Newfoundland Standard Time", Index = 60 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+08:00) Irkutsk, Ulaan Bataar", Std = "North Asia East Standard Time", Index = 227 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+07:00) Krasnoyarsk", Std = "North Asia Standard Time", Index = 207 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-04:00) Santiago", Std = "Pacific SA Standard Time", Index = 56 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-08:00) Pacific Time (US & Canada); Tijuana", Std = "Pacific Standard Time", Index = 4 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+01:00) Brussels, Copenhagen, Madrid, Paris", Std = "Romance Standard Time", Index = 105 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+03:00) Moscow, St. Petersburg, Volgograd", Std = "Russian Standard Time", Index = 145 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-03:00) Buenos Aires, Georgetown", Std = "SA Eastern Standard Time", Index = 70 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-05:00) Bogota, Lima, Quito", Std = "SA Pacific Standard Time", Index = 45 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-04:00) Caracas, La Paz", Std = "SA Western Standard Time", Index = 55 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-11:00) Midway Island, Samoa", Std = "Samoa Standard Time", Index = 1 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+07:00) Bangkok, Hanoi, Jakarta", Std = "SE Asia Standard Time", Index = 205 });
            // This entry sits after SE Asia, so the list is not strictly sorted by Std. It has to
            // be scanned rather than binary-searched.
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+08:00) Kuala Lumpur, Singapore", Std = "Malay Peninsula Standard Time", Index = 215 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+02:00) Harare, Pretoria", Std = "South Africa Standard Time", Index = 140 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+06:00) Sri Jayawardenepura", Std = "Sri Lanka Standard Time", Index = 200 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+08:00) Taipei", Std = "Taipei Standard Time", Index = 220 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+10:00) Hobart", Std = "Tasmania Standard Time", Index = 265 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+09:00) Osaka, Sapporo, Tokyo", Std = "Tokyo Standard Time", Index = 235 });
            // Offsets in this list run from -12:00 for Dateline up to +13:00 for Nuku'alofa.
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+13:00) Nuku'alofa", Std = "Tonga Standard Time", Index = 300 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-05:00) Indiana (East)", Std = "US Eastern Standard Time", Index = 40 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT-07:00) Arizona", Std = "US Mountain Standard Time", Index = 15 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+10:00) Vladivostok", Std = "Vladivostok Standard Time", Index = 270 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+08:00) Perth", Std = "W. Australia Standard Time", Index = 225 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+01:00) West Central Africa", Std = "W. Central Africa Standard Time", Index = 113 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna", Std = "W. Europe Standard Time", Index = 110 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+05:00) Islamabad, Karachi, Tashkent", Std = "West Asia Standard Time", Index = 185 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+10:00) Guam, Port Moresby", Std = "West Pacific Standard Time", Index = 275 });
            INFTimeZones.Add(new TimeZoneInfo() { Display = "(GMT+09:00) Yakutsk", Std = "Yakutsk Standard Time", Index = 240 });
        }
        #endregion

        #region InitializeXMLTimeZones()
        /// <summary>
        /// Fills XMLTimeZones with entries that set only Display and Std, so Index keeps whatever
        /// default TimeZoneInfo gives it. Some zones use different Std names than in the INF list.
        /// For example, Ekaterinburg is "Russia TZ 4 Standard Time" here but "Ekaterinburg Standard
        /// Time" there.
        /// </summary>
        private void InitializeXMLTimeZones()
        {
            // As with the INF list, a new list is assigned, and the constructor is the only
            // caller, so each instance gets its own copy.
            XMLTimeZones = new List<TimeZoneInfo>();
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+04:30) Kabul", Std = "Afghanistan Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-09:00) Alaska", Std = "Alaskan Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-10:00) Aleutian Islands", Std = "Aleutian Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+07:00) Barnaul, Gorno-Altaysk", Std = "Altai Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+03:00) Kuwait, Riyadh", Std = "Arab Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+04:00) Abu Dhabi, Muscat", Std = "Arabian Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+03:00) Baghdad", Std = "Arabic Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-03:00) City of Buenos Aires", Std = "Argentina Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+04:00) Astrakhan, Ulyanovsk", Std = "Astrakhan Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-04:00) Atlantic Time (Canada)", Std = "Atlantic Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+09:30) Darwin", Std = "AUS Central Standard Time" });
            // Eucla at +08:45 and Chatham Islands at +12:45 show that quarter-hour offsets occur
            // in this list too. Marquesas at -09:30 shows that the minus sign applies to both
            // hours and minutes, giving -9.5 hours.
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+08:45) Eucla", Std = "Aus Central W. Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+10:00) Canberra, Melbourne, Sydney", Std = "AUS Eastern Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+04:00) Baku", Std = "Azerbaijan Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-01:00) Azores", Std = "Azores Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-03:00) Salvador", Std = "Bahia Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+06:00) Dhaka", Std = "Bangladesh Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+03:00) Minsk", Std = "Belarus Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+11:00) Bougainville Island", Std = "Bougainville Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-06:00) Saskatchewan", Std = "Canada Central Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-01:00) Cabo Verde Is.", Std = "Cabo Verde Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+04:00) Yerevan", Std = "Caucasus Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+09:30) Adelaide", Std = "Cen. Australia Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-06:00) Central America", Std = "Central America Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+06:00) Astana", Std = "Central Asia Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-04:00) Cuiaba", Std = "Central Brazilian Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague", Std = "Central Europe Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+01:00) Sarajevo, Skopje, Warsaw, Zagreb", Std = "Central European Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+11:00) Solomon Is., New Caledonia", Std = "Central Pacific Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-06:00) Central Time (US & Canada)", Std = "Central Standard Time" });
            // Some Std values carry a parenthesised qualifier, such as "Central Standard Time
            // (Mexico)". Splitting Std on spaces or cutting it at the first parenthesis changes
            // the name.
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-06:00) Guadalajara, Mexico City, Monterrey", Std = "Central Standard Time (Mexico)" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+12:45) Chatham Islands", Std = "Chatham Islands Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+08:00) Beijing, Chongqing, Hong Kong, Urumqi", Std = "China Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-05:00) Havana", Std = "Cuba Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-12:00) International Date Line West", Std = "Dateline Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+03:00) Nairobi", Std = "E. Africa Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+10:00) Brisbane", Std = "E. Australia Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Chisinau", Std = "E. Europe Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-03:00) Brasilia", Std = "E. South America Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-06:00) Easter Island", Std = "Easter Island Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-05:00) Eastern Time (US & Canada)", Std = "Eastern Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-05:00) Chetumal", Std = "Eastern Standard Time (Mexico)" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Cairo", Std = "Egypt Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+05:00) Ekaterinburg", Std = "Russia TZ 4 Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+12:00) Fiji", Std = "Fiji Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius", Std = "FLE Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+04:00) Tbilisi", Std = "Georgian Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London", Std = "GMT Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-03:00) Greenland", Std = "Greenland Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+00:00) Monrovia, Reykjavik", Std = "Greenwich Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Athens, Bucharest", Std = "GTB Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-05:00) Haiti", Std = "Haiti Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-10:00) Hawaii", Std = "Hawaiian Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi", Std = "India Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+03:30) Tehran", Std = "Iran Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Jerusalem", Std = "Jerusalem Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Amman", Std = "Jordan Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Kaliningrad", Std = "Russia TZ 1 Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+12:00) Petropavlovsk-Kamchatsky - Old", Std = "Kamchatka Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+09:00) Seoul", Std = "Korea Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Tripoli", Std = "Libya Standard Time" });
            // Kiritimati at +14:00 is the largest offset in this list, and Dateline's -12:00 is
            // the smallest. That is a span of 26 hours, which any offset-range check must allow.
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+14:00) Kiritimati Island", Std = "Line Islands Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+10:30) Lord Howe Island", Std = "Lord Howe Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+11:00) Magadan", Std = "Magadan Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-09:30) Marquesas Islands", Std = "Marquesas Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+04:00) Port Louis", Std = "Mauritius Standard Time" });
            // This label and the Petropavlovsk-Kamchatsky one end in " - Old" as plain text. Code
            // matching on city names must allow for that suffix.
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-02:00) Mid-Atlantic - Old", Std = "Mid-Atlantic Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Beirut", Std = "Middle East Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-03:00) Montevideo", Std = "Montevideo Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+00:00) Casablanca", Std = "Morocco Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-07:00) Mountain Time (US & Canada)", Std = "Mountain Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-07:00) Chihuahua, La Paz, Mazatlan", Std = "Mountain Standard Time (Mexico)" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+06:30) Yangon (Rangoon)", Std = "Myanmar Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+07:00) Novosibirsk", Std = "Novosibirsk Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+01:00) Windhoek", Std = "Namibia Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+05:45) Kathmandu", Std = "Nepal Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+12:00) Auckland, Wellington", Std = "New Zealand Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-03:30) Newfoundland", Std = "Newfoundland Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+11:00) Norfolk Island", Std = "Norfolk Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+08:00) Irkutsk", Std = "Russia TZ 7 Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+07:00) Krasnoyarsk", Std = "Russia TZ 6 Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+08:30) Pyongyang", Std = "North Korea Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+06:00) Omsk", Std = "Omsk Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-04:00) Santiago", Std = "Pacific SA Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-08:00) Pacific Time (US & Canada)", Std = "Pacific Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-08:00) Baja California", Std = "Pacific Standard Time (Mexico)" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+05:00) Islamabad, Karachi", Std = "Pakistan Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-04:00) Asuncion", Std = "Paraguay Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+01:00) Brussels, Copenhagen, Madrid, Paris", Std = "Romance Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+11:00) Chokurdakh", Std = "Russia TZ 10 Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+12:00) Anadyr, Petropavlovsk-Kamchatsky", Std = "Russia TZ 11 Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+04:00) Izhevsk, Samara", Std = "Russia TZ 3 Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+03:00) Moscow, St. Petersburg, Volgograd", Std = "Russia TZ 2 Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-03:00) Cayenne, Fortaleza", Std = "SA Eastern Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-05:00) Bogota, Lima, Quito, Rio Branco", Std = "SA Pacific Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-04:00) Georgetown, La Paz, Manaus, San Juan", Std = "SA Western Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-03:00) Saint Pierre and Miquelon", Std = "Saint Pierre Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+11:00) Sakhalin", Std = "Sakhalin Standard Time" });
            // Samoa Standard Time is +13:00 here but -11:00 in the INF list. The same Std string
            // can therefore map to offsets a full day apart, depending on which list is searched.
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+13:00) Samoa", Std = "Samoa Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+07:00) Bangkok, Hanoi, Jakarta", Std = "SE Asia Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+08:00) Kuala Lumpur, Singapore", Std = "Malay Peninsula Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Harare, Pretoria", Std = "South Africa Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+05:30) Sri Jayawardenepura", Std = "Sri Lanka Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Damascus", Std = "Syria Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+08:00) Taipei", Std = "Taipei Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+10:00) Hobart", Std = "Tasmania Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-03:00) Araguaina", Std = "Tocantins Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+09:00) Osaka, Sapporo, Tokyo", Std = "Tokyo Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+07:00) Tomsk", Std = "Tomsk Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+13:00) Nuku'alofa", Std = "Tonga Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+09:00) Chita", Std = "Transbaikal Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+03:00) Istanbul", Std = "Turkey Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-04:00) Turks and Caicos", Std = "Turks and Caicos Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+08:00) Ulaanbaatar", Std = "Ulaanbaatar Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-05:00) Indiana (East)", Std = "US Eastern Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-07:00) Arizona", Std = "US Mountain Standard Time" });
            // Zero offset is labelled "(UTC)" here but "(UTC+00:00)" for London, Monrovia and
            // Casablanca, so offset parsing must handle both forms. This Std is "Coordinated
            // Universal Time", with no "Standard Time" suffix.
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC) Coordinated Universal Time", Std = "Coordinated Universal Time" });
            // These Std values are bare strings such as "UTC+12" and "UTC-02" with no "Standard
            // Time" suffix. Code that builds or matches names by adding or removing that suffix
            // must treat them separately.
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+12:00) Coordinated Universal Time+12", Std = "UTC+12" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-02:00) Coordinated Universal Time-02", Std = "UTC-02" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-08:00) Coordinated Universal Time-08", Std = "UTC-08" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-09:00) Coordinated Universal Time-09", Std = "UTC-09" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-11:00) Coordinated Universal Time-11", Std = "UTC-11" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC-04:00) Caracas", Std = "Venezuela Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+10:00) Vladivostok", Std = "Russia TZ 9 Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+08:00) Perth", Std = "W. Australia Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+01:00) West Central Africa", Std = "W. Central Africa Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna", Std = "W. Europe Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+07:00) Hovd", Std = "W. Mongolia Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+05:00) Ashgabat, Tashkent", Std = "West Asia Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+02:00) Gaza, Hebron", Std = "West Bank Gaza Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+10:00) Guam, Port Moresby", Std = "West Pacific Standard Time" });
            XMLTimeZones.Add(new TimeZoneInfo() { Display = "(UTC+09:00) Yakutsk", Std = "Russia TZ 8 Standard Time" });
        }
        #endregion

        #region InitializeTimeZoneInfo()
        /// <summary>
        /// Grab time zone information from the registry and normalize it in a TimeZoneInfo
        /// </summary>
        private void InitializeTimeZoneInfo()
        {
            // This replaces any earlier list, so each call reflects the registry at that moment.
            // The constructor calls it, so TimeZones is never null.
            TimeZones = new List<TimeZoneInfo>();
            // OpenSubKey with one argument opens the key read-only, and it returns null when the
            // key does not exist. In that case the check below leaves TimeZones empty instead of
            // failing. The using block closes the key handle even if reading a value throws.
            using (RegistryKey rkTimeZones = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Time Zones"))
            {
                if (rkTimeZones != null)
                {
                    // Entries are added in the order GetSubKeyNames returns them, and no sort is
                    // applied. The list order follows the registry enumeration rather than offset
                    // or display name.
                    foreach (String zone in rkTimeZones.GetSubKeyNames())
                    {
                        //Initialize a new TimeZoneInfo object
                        TimeZoneInfo tzi = new TimeZoneInfo();
                        
                        // Each zone's subkey is opened and disposed inside the loop, so only one
                        // child handle is open at a time.
                        using (RegistryKey rkSubKey = rkTimeZones.OpenSubKey(zone))
                        {
                            // When the named value is absent, GetValue with a default returns
                            // "Unknown", so a missing Display or Std becomes that text rather than
                            // null. When the value exists, the cast expects it to be a string.
                            tzi.Display = (String)rkSubKey.GetValue("Display", "Unknown");
                            tzi.Std = (String)rkSubKey.GetValue("Std", "Unknown");
                            // A missing Index falls back to the boxed int 0, which the cast
                            // accepts. A value that is present is cast directly to Int32, which
                            // matches a registry DWORD value.
                            tzi.Index = (Int32)rkSubKey.GetValue("Index", 0);
                        }

                        // The entry is added even when all three values fell back to their
                        // defaults. TimeZones can therefore hold rows showing "Unknown" with Index
                        // 0.
                        TimeZones.Add(tzi);
                    }
                }
            }
        }
        #endregion
        
        #region GetCurrentSystemTimeZone()
        /// <summary>
        /// Grab the current system time zone from the registry
        /// </summary>
        /// <returns>String value of the current system time zone</returns>
        public String GetCurrentSystemTimeZone()
        {
            // The key is reopened on every call, so the result reflects any time-zone change made
            // after construction rather than a cached value.
            using (RegistryKey rkTimeZoneInformation = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\TimeZoneInformation"))
            {
                // Major version 5 is the Windows 2000, XP and Server 2003 family, and it reads the
                // StandardName value. Later versions read TimeZoneKeyName, the value that holds
                // the time-zone key name from Windows Vista onward.
                if (Environment.OSVersion.Version.Major == 5)
                {
                    //XP
                    return (String)rkTimeZoneInformation.GetValue("StandardName");
                }

                // GetValue without a default returns null when the value is absent, and casting
                // null to String keeps it null. Callers must therefore handle a null zone name.
                return (String)rkTimeZoneInformation.GetValue("TimeZoneKeyName");
            }
        }
        #endregion
    }
}
