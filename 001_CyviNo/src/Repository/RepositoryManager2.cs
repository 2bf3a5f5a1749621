using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using CyviNo.Delegates;
using CyviNo.Interfaces;
using CyviNo.IO;
using CyviNo.Log;

namespace CyviNo.Repository
{
    /// <summary>
    /// The repositories this PC references (kept in BbRegistry), shown in the Repository
    /// Management screen's grid: the count, then the repositories row.
    /// </summary>
    [DefaultProperty("Count_Repositories")]
    public partial class RepositoryManager2 : INotifyPropertyChanged, IReportProgress
    {
        private const string CategoryRepositories = "Universal Imaging Utility Repositories";

        public static RepositoryManager2 Instance { get; } = new RepositoryManager2();

        private RepositoryManager2() { }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        public event ProgressReportDelegate ProgressChanged;
        public void ReportProgress(long currentStep, long totalSteps, bool indeterminate, string message) => ProgressChanged?.Invoke(currentStep, totalSteps, indeterminate, message);

        [Browsable(false)]
        public TextLog2 Log { get; set; }

        [Browsable(false)]
        public BbRegistry BbRegistry { get; set; }

        [Category(CategoryRepositories),
        DisplayName("\tCount"),
        Description("The number of CALVENIX Repositories referenced on this PC."),
        TypeConverter(typeof(CountConverter)),
        ReadOnly(true)]
        public int Count_Repositories => Repositories.Count;

        [Category(CategoryRepositories),
        DisplayName("Repositories"),
        Description("The CALVENIX Repositories referenced on this PC.")]
        public RepositoryCollection Repositories { get; } = new RepositoryCollection();

        /// <summary>
        /// Loads the repositories this PC references.
        /// </summary>
        public void Initialize()
        {
            Repositories.Clear();
            foreach (var reference in BbRegistry.GetRepositoryReferences())
                Repositories.Add(new Repository { Label = reference.Key, Path = reference.Value[0], DomainUser = reference.Value[1] ?? string.Empty, Password = reference.Value[2] ?? string.Empty });
        }

        /// <summary>
        /// References a repository on this PC; one with the same label is replaced.
        /// </summary>
        public void Repository_Add(string label, string path, string domainUser, string password)
        {
            Repositories.RemoveAll(r => r.Label == label);
            Repositories.Add(new Repository { Label = label, Path = path, DomainUser = domainUser ?? string.Empty, Password = password ?? string.Empty });
            BbRegistry.SetRepositoryReference(label, path, domainUser, password);
            Log?.Write($"Repository Management - Added Repository \"{label}\" (\"{path}\")");
            NotifyPropertyChanged("Repositories");
        }

        /// <summary>
        /// Drops the reference to a repository; the repository itself stays.
        /// </summary>
        public void Repository_Remove(string label)
        {
            Repositories.RemoveAll(r => r.Label == label);
            BbRegistry.RemoveRepositoryReference(label);
            Log?.Write($"Repository Management - Removed Repository \"{label}\"");
            NotifyPropertyChanged("Repositories");
        }

        /// <summary>
        /// Analyzes each repository in turn (file structure, Discovery Tool analyses, databases);
        /// an inaccessible one keeps its AccessError and is skipped. A cancelled token throws
        /// OperationCanceledException.
        /// </summary>
        public void Analyze(List<Repository> repositories, CancellationToken token)
        {
            foreach (Repository repository in repositories)
            {
                token.ThrowIfCancellationRequested();
                repository.ProgressChanged += ReportProgress;
                try
                {
                    ReportProgress(0, 0, true, $"Analyzing Repository '{repository.Label}'...");
                    repository.Analyze_FileStructure(new Progress<Tuple<long, long, long>>(counts =>
                        ReportProgress(0, 0, true, $"Analyzing Repository '{repository.Label}': {counts.Item1:n0} files, {Utilities.CalculateBytesSuffix(counts.Item3)}")), token);
                    if (!string.IsNullOrEmpty(repository.AccessError)) continue;
                    token.ThrowIfCancellationRequested();
                    repository.Analyze_DiscoveryToolAnalyses();
                    token.ThrowIfCancellationRequested();
                    repository.Analyze_Databases_Metadata();
                    token.ThrowIfCancellationRequested();
                    repository.Analyze_Databases_Drivers();
                }
                finally
                {
                    repository.ProgressChanged -= ReportProgress;
                    NotifyPropertyChanged("Repositories");
                }
            }
        }
    }
}
