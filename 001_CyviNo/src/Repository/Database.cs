using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CyviNo.Dat;
using CyviNo.Delegates;
using CyviNo.Interfaces;

namespace CyviNo.Repository
{
    /// <summary>
    /// One driver database (*.udb) of a repository, read through DriverUdb.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Database : IReportProgress
    {
        public event ProgressReportDelegate ProgressChanged;
        public void ReportProgress(long currentStep, long totalSteps, bool indeterminate, string message) => ProgressChanged?.Invoke(currentStep, totalSteps, indeterminate, message);

        public Database(FileInfo fileInfo)
        {
            FileInfo = fileInfo;
        }

        [Browsable(false)]
        public FileInfo FileInfo { get; private set; }

        [DisplayName("Version"), Description("The version of this CALVENIX Driver Database."), ReadOnly(true)]
        public Version Version { get; private set; }

        [DisplayName("Release"), Description("The release name of this CALVENIX Driver Database."), ReadOnly(true)]
        public string ReleaseName { get; private set; }

        [DisplayName("Size"), Description("The size of this CALVENIX Driver Database."), TypeConverter(typeof(SizeConverter)), ReadOnly(true)]
        public double Size => FileInfo.Length;

        [DisplayName("Operating Systems"), Description("The operating systems this CALVENIX Driver Database has drivers for."), ReadOnly(true)]
        public string OperatingSystems { get; private set; }

        [DisplayName("Files (Drivers)"), Description("The number of driver files this CALVENIX Driver Database lists."), TypeConverter(typeof(CountConverter)), ReadOnly(true)]
        public long Count_DriverFiles { get; private set; }

        public override string ToString() => FileInfo.Name;

        public void Analyze_Metadata()
        {
            using (var udb = new DriverUdb(FileInfo.FullName, string.Empty, false))
            {
                Version = udb.Version;
                ReleaseName = udb.ReleaseName;
            }
        }

        public void Analyze_Drivers()
        {
            using (var udb = new DriverUdb(FileInfo.FullName, string.Empty, false))
            {
                ReportProgress(0, 2, false, $"Analyzing Database {FileInfo.Name}...");
                OperatingSystems = string.Join(", ", udb.GetInUseOperatingSystems().Select(os => os.ShortName));
                ReportProgress(1, 2, false, $"Analyzing Database {FileInfo.Name}...");
                Count_DriverFiles = udb.GetFileRows()?.Count ?? 0;
                ReportProgress(2, 2, false, $"Analyzing Database {FileInfo.Name}...");
            }
        }
    }

    /// <summary>
    /// A repository's databases, newest first once analyzed; the grid shows one row per database,
    /// named by its file.
    /// </summary>
    [TypeConverter(typeof(DatabaseCollectionConverter))]
    public class DatabaseCollection : List<Database>
    {
    }

    public class DatabaseCollectionConverter : ItemRowsConverter<Database>
    {
        public DatabaseCollectionConverter() : base(database => database.FileInfo.Name) { }
    }
}
