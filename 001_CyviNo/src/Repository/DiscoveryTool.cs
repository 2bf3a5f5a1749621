using System.Collections.Generic;
using System.ComponentModel;

namespace CyviNo.Repository
{
    /// <summary>
    /// The Discovery Tool analyses (*.uiudt) in a repository's "Discovery Tool" folder.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DiscoveryTool
    {
        [DisplayName("Analyses"), Description("The number of Discovery Tool analyses."), TypeConverter(typeof(CountConverter)), ReadOnly(true)]
        public int Count_Analyses { get; set; }

        [DisplayName("Devices"), Description("The number of devices the analyses list."), TypeConverter(typeof(CountConverter)), ReadOnly(true)]
        public int Count_Devices { get; set; }

        [DisplayName("Devices (Unique)"), Description("The number of different devices the analyses list."), TypeConverter(typeof(CountConverter)), ReadOnly(true)]
        public int Count_UniqueDevices => UniqueDevices.Count;

        [Browsable(false)]
        public HashSet<string> UniqueDevices { get; } = new HashSet<string>();

        [Browsable(false)]
        public List<DiscoveryToolAnalysis> Analyses { get; } = new List<DiscoveryToolAnalysis>();

        public override string ToString() => string.Empty;
    }

    /// <summary>
    /// One analysis file, named "Manufacturer - Model - Date.uiudt", and the hardware IDs it holds.
    /// </summary>
    public class DiscoveryToolAnalysis
    {
        public string Manufacturer { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public string Date { get; set; } = string.Empty;
        public List<string> HardwareIDs { get; } = new List<string>();
    }
}
