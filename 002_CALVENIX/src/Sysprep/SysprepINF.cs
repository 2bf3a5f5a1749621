/*
 * Keeps a Sysprep answer file as an in-memory list of text lines and exposes its settings as typed
 * properties. Each property reads a key with Get, writes it with Upsert, or deletes it with Remove
 * when given null or empty, and then raises a change notification. Get and Remove match a key in
 * any section. Upsert rewrites a key wherever it already is and uses the named section only when
 * adding a new line. Reset seeds a fresh list with fixed defaults, Load replaces the list with a
 * file's trimmed lines, and Save writes the list back line for line.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace CALVENIX.Sysprep
{
    public class SysprepINF : SysprepBase
    {
        /// <summary>
        /// One entry per file line, in file order, including section headers like "[UserData]",
        /// blank lines and ';' comment lines; every accessor scans it from the top.
        /// </summary>
        private List<string> inf;

        public override Architectures Architecture { get; set; }
        public override string ComputerName
        {
            get
            {
                // A missing key reads as empty rather than null; AdministratorPassword below
                // returns null when its key is absent.
                var returnString = (string)Get("ComputerName");
                return returnString == null ? string.Empty : returnString;
            }
            set
            {
                // Null or empty deletes every ComputerName line instead of writing an empty value.
                if (value != null && value != string.Empty)
                    Upsert("[UserData]", "ComputerName", value);
                else
                    Remove("ComputerName");

                NotifyPropertyChanged(null);
            }
        }
        public override string AdministratorPassword { get { return (string)Get("AdminPassword"); } set { if (value != null && value != string.Empty) Upsert("[GuiUnattended]", "AdminPassword", value); else Remove("AdminPassword"); NotifyPropertyChanged(null); } }
        public override string RegisteredOwner { get { var returnString = (string)Get("FullName"); return returnString == null ? string.Empty : returnString; } set { if (value != null && value != string.Empty) Upsert("[UserData]", "FullName", value); else Remove("FullName"); NotifyPropertyChanged(null); } }
        public override string RegisteredOrganization { get { var returnString = (string)Get("OrgName"); return returnString == null ? string.Empty : returnString; } set { if (value != null && value != string.Empty) Upsert("[UserData]", "OrgName", value); else Remove("OrgName"); NotifyPropertyChanged(null); } }
        /// <summary>
        /// The whole key is stored as one ProductID value; the five part properties below split it
        /// and rebuild it.
        /// </summary>
        public override string ProductKey { get { var returnString = (string)Get("ProductID"); return returnString == null ? string.Empty : returnString; } set { if (value != null && value != string.Empty) Upsert("[UserData]", "ProductID", value); else Remove("ProductID"); NotifyPropertyChanged(null); } }
        /// <summary>
        /// Each part is the n-th '-' separated piece of ProductID, empty when the key has fewer
        /// pieces. Setting one part rebuilds the key from all five. Setting part 1 to "AAAAA" on
        /// an empty key stores "AAAAA----".
        /// </summary>
        public override string ProductKey1 { get { return string.IsNullOrEmpty(ProductKey) ? string.Empty : (ProductKey.Split('-').ElementAtOrDefault(0) ?? string.Empty); } set { ProductKey = string.Format("{0}-{1}-{2}-{3}-{4}", value, ProductKey2, ProductKey3, ProductKey4, ProductKey5); NotifyPropertyChanged(null); } }
        public override string ProductKey2 { get { return string.IsNullOrEmpty(ProductKey) ? string.Empty : (ProductKey.Split('-').ElementAtOrDefault(1) ?? string.Empty); } set { ProductKey = string.Format("{0}-{1}-{2}-{3}-{4}", ProductKey1, value, ProductKey3, ProductKey4, ProductKey5); NotifyPropertyChanged(null); } }
        public override string ProductKey3 { get { return string.IsNullOrEmpty(ProductKey) ? string.Empty : (ProductKey.Split('-').ElementAtOrDefault(2) ?? string.Empty); } set { ProductKey = string.Format("{0}-{1}-{2}-{3}-{4}", ProductKey1, ProductKey2, value, ProductKey4, ProductKey5); NotifyPropertyChanged(null); } }
        public override string ProductKey4 { get { return string.IsNullOrEmpty(ProductKey) ? string.Empty : (ProductKey.Split('-').ElementAtOrDefault(3) ?? string.Empty); } set { ProductKey = string.Format("{0}-{1}-{2}-{3}-{4}", ProductKey1, ProductKey2, ProductKey3, value, ProductKey5); NotifyPropertyChanged(null); } }
        public override string ProductKey5 { get { return string.IsNullOrEmpty(ProductKey) ? string.Empty : (ProductKey.Split('-').ElementAtOrDefault(4) ?? string.Empty); } set { ProductKey = string.Format("{0}-{1}-{2}-{3}-{4}", ProductKey1, ProductKey2, ProductKey3, ProductKey4, value); NotifyPropertyChanged(null); } }
        /// <summary>
        /// Reads return fixed values and assignments are dropped; no INF line backs these settings.
        /// </summary>
        public override bool AutoLogon { get { return false; } set { } }
        public override string AutoLogonUserName { get { return null; } set { } }
        public override string AutoLogonUserPassword { get { return null; } set { } }
        public override NetworkLocations NetworkLocation { get { return NetworkLocations.Work; } set { } }
        /// <summary>
        /// The flag and DomainName share the JoinDomain key. Setting the flag true writes
        /// "JoinDomain=" with an empty value, which overwrites any domain name already stored; Get
        /// then returns "" rather than null, so the flag reads true. Setting it false clears the
        /// key and the domain credentials. JoinWorkgroup = false only removes the workgroup line
        /// and does not call back into this setter.
        /// </summary>
        public override bool JoinDomain { get { return Get("JoinDomain") != null; } set { if (value) { Upsert("[Identification]", "JoinDomain", string.Empty); JoinWorkgroup = false; } else { Remove("JoinDomain"); DomainName = null; DomainUserName = null; DomainUserPassword = null; } NotifyPropertyChanged(null); } }
        /// <summary>
        /// Setting an empty name removes the shared key, so JoinDomain then reads false.
        /// </summary>
        public override string DomainName { get { var returnString = (string)Get("JoinDomain"); return returnString == null ? string.Empty : returnString; } set { if (value != null && value != string.Empty) Upsert("[Identification]", "JoinDomain", value); else Remove("JoinDomain"); NotifyPropertyChanged(null); } }
        public override string DomainUserName { get { var returnString = (string)Get("DomainAdmin"); return returnString == null ? string.Empty : returnString; } set { if (value != null && value != string.Empty) Upsert("[Identification]", "DomainAdmin", value); else Remove("DomainAdmin"); NotifyPropertyChanged(null); } }
        public override string DomainUserPassword { get { var returnString = (string)Get("DomainAdminPassword"); return returnString == null ? string.Empty : returnString; } set { if (value != null && value != string.Empty) Upsert("[Identification]", "DomainAdminPassword", value); else Remove("DomainAdminPassword"); NotifyPropertyChanged(null); } }
        /// <summary>
        /// Setting true writes the default name "Workgroup" and clears the domain settings through
        /// JoinDomain = false. The false branches of both setters never call each other, so this
        /// does not loop.
        /// </summary>
        public override bool JoinWorkgroup { get { return Get("JoinWorkgroup") != null; } set { if (value) { Upsert("[Identification]", "JoinWorkgroup", "Workgroup"); JoinDomain = false; } else { Remove("JoinWorkgroup"); } NotifyPropertyChanged(null); } }
        /// <summary>
        /// Shares the JoinWorkgroup key with the flag above, so an empty name turns the flag off; a
        /// non-empty name leaves any domain settings in place.
        /// </summary>
        public override string WorkgroupName { get { var returnString = (string)Get("JoinWorkgroup"); return returnString == null ? string.Empty : returnString; } set { if (value != null && value != string.Empty) Upsert("[Identification]", "JoinWorkgroup", value); else Remove("JoinWorkgroup"); NotifyPropertyChanged(null); } }
        public override string TimeZone
        {
            get
            {
                string tzIndex;
                // The file stores a numeric index, which is compared as text with each entry's
                // Index; an index with no matching entry reads as empty.
                if ((tzIndex = (string)Get("TimeZone")) != null)
                    foreach (var tz in INFTimeZones)
                        if (tz.Index.ToString().Equals(tzIndex))
                            return tz.Display;
                return string.Empty;
            }
            set
            {
                // A display name with no match writes nothing and leaves any earlier TimeZone line
                // in place; if several entries share the name, the last one written wins.
                foreach (var tz in INFTimeZones)
                    if (tz.Display.Equals(value))
                        Upsert("[GuiUnattended]", "TimeZone", tz.Index.ToString());

                NotifyPropertyChanged(null);
            }
        }
        /// <summary>
        /// True only while no TimeZone line exists; setting false is ignored, and this setter
        /// raises no change.
        /// </summary>
        public override bool PromptForTimeZone { get { return (string)Get("TimeZone") == null; } set { if (value) Remove("TimeZone"); } }
        public override ProtectYourPCTypes ProtectYourPC { get { return ProtectYourPCTypes.INSTALL_ALL; } set { } }
        public override bool CopyDefaultAdministratorProfile { get { return false; } set { } }
        public override bool SkipMachineOOBE { get { return false; } set { } }

        public SysprepINF()
        {
            Reset();
        }
        #region Methods
        /// <summary>
        /// Defaults go through Upsert, so on an empty list "[GuiUnattended]" is created first and
        /// OEMSkipWelcome is then inserted directly under its header, ahead of OEMSkipRegional.
        /// Each later new section is appended after a blank line. TargetPath comes from the Windows
        /// folder of the machine running this code.
        /// </summary>
        public override void InitializeProperties()
        {
            Upsert("[GuiUnattended]", "OEMSkipRegional", "1");
            Upsert("[GuiUnattended]", "OEMSkipWelcome", "1");
            Upsert("[Unattended]", "OemSkipEula", "Yes");
            Upsert("[Unattended]", "TargetPath", Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            Upsert("[Unattended]", "DriverSigningPolicy", "Ignore");
            Upsert("[Unattended]", "UpdateInstalledDrivers", "Yes");
            Upsert("[Networking]", "InstallDefaultComponents", "Yes");
        }
        public override void SetCurrentTimeZone()
        { 
            // Compared case-insensitively with each entry's Std name; every match assigns
            // TimeZone, so the last matching entry decides the stored index.
            var tzStd = GetCurrentSystemTimeZone();
            foreach (var tz in INFTimeZones)
                if (tz.Std.Equals(tzStd, System.StringComparison.CurrentCultureIgnoreCase))
                    TimeZone = tz.Display;
        }
        #endregion
        #region Base Class Implementations
        public override bool Save(string path)
        {
            // A null or empty path returns false without touching the disk; any write error also
            // returns false.
            if (path == null || path == string.Empty)
                return false;

            try
            {
                // The file is overwritten, not appended to, and receives exactly the lines held in
                // the list.
                using (var saveFile = new StreamWriter(path, false))
                    foreach (var entry in inf)
                        saveFile.WriteLine(entry);
            }
            catch (Exception) { return false; }
            return true;
        }
        public override bool Reset()
        {
            // A new list drops everything loaded or set before, so Reset yields just the defaults.
            inf = new List<string>();

            InitializeProperties();

            NotifyPropertyChanged(null);
            return true;
        }
        public override bool Load(string path)
        {
            if (path == null || path == string.Empty)
                return false;

            // Reset followed by Clear leaves an empty list, so a loaded file keeps only its own
            // lines and none of the defaults; on a read error Reset runs again and the defaults
            // return.
            Reset();
            inf.Clear();
            try
            {
                using (var loadFile = new StreamReader(path))
                    while (!loadFile.EndOfStream)
                    {
                        // Trimming lets indented lines match keys and headers exactly; Get, Upsert
                        // and Remove compare the text before '=' with no further trimming.
                        var line = loadFile.ReadLine().Trim();
                        // Lines containing either of these two banner markers are dropped on load.
                        if (line.Contains(";*** This Sysprep INF file was Generated by:") || line.Contains(";*** The Universal Imaging Utility version"))
                            continue;

                        inf.Add(line);
                    }
            }
            catch (Exception) { Reset(); return false; }

            NotifyPropertyChanged(null);

            return true;
        }
        public object Get(string fieldName)
        {

            // Blank and ';' lines are skipped before Substring, which needs at least one
            // character. The first line whose text before the first '=' equals the name exactly,
            // case-sensitively and in any section, wins: "AdminPassword=a=b" yields "a=b", and
            // "JoinDomain=" yields an empty string, not null.
            foreach (var item in inf)
            {
                if (item == string.Empty)
                    continue;
                else if (item.Substring(0, 1) == ";")
                    continue;
                else if (item.Contains('='))
                {
                    var tempString = item.Substring(0, item.IndexOf('='));
                    if (tempString.Equals(fieldName))
                        return item.Remove(0, tempString.Length + 1);
                }
            }

            // Null means the key is absent; the flag properties rely on this to tell an absent key
            // from an empty one.
            return null;
        }
        public void Upsert(string section, string name, string value)
        {
            // Taken before the scan; it is only used when the key is not found, and the list is
            // unchanged until then.
            var sectionIndex = inf.IndexOf(section);
            var lineReplaced = false;

            int index = -1;
            foreach (var line in inf)
            {
                index++;
                if (!lineReplaced)
                {
                    if (line == string.Empty)
                        continue;
                    if (line.Substring(0, 1) == ";")
                        continue;
                    // An existing key is rewritten in place in whatever section holds it and is
                    // not moved to the given section. The method returns right after editing the
                    // list, so the foreach enumerator is never advanced over the changed list.
                    if (line.Contains('=') && line.Substring(0, line.IndexOf('=')).Equals(name))
                    {
                        lineReplaced = true;
                        inf.RemoveAt(index);
                        inf.Insert(index, string.Format("{0}={1}", name, value));
                        NotifyPropertyChanged(null);
                        return;
                    }
                }
            }
            // A new key goes directly after an existing header, so repeated inserts into one
            // section end up in reverse order.
            if (!lineReplaced && sectionIndex != -1)
            {
                if (inf.Count == 0)
                    inf.Add(string.Format("{0}={1}", name, value));
                else
                    inf.Insert(sectionIndex + 1, string.Format("{0}={1}", name, value));
            }
            else if (inf.Count == 0)
            {
                inf.Add(section);
                inf.Add(string.Format("{0}={1}", name, value));
            }
            else
            {
                // A blank line separates the new section from earlier content; a list that already
                // ends in a blank line gets no extra one.
                if (inf.Last() != string.Empty)
                    inf.Add(string.Empty);
                inf.Add(section);
                inf.Add(string.Format("{0}={1}", name, value));
            }
            NotifyPropertyChanged(null);
        }
        public void Remove(string fieldName)
        {
            var index = -1;
            foreach (var item in inf)
            {
                index++;
                if (item == string.Empty)
                    continue;
                else if (item.Substring(0, 1) == ";")
                    continue;
                else if (item.Contains('=') && item.Substring(0, item.IndexOf('=')).Equals(fieldName))
                {
                    // After one line is removed, the scan restarts through recursion because the
                    // list changed under the enumerator, and break leaves the stale loop. Two
                    // "JoinDomain" lines take three calls: two removals and one pass that finds
                    // nothing.
                    inf.RemoveAt(index);
                    Remove(fieldName);
                    break;
                }
            }
        }
        #endregion
    }
}
