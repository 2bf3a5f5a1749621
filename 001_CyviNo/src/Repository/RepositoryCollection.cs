using System.Collections.Generic;
using System.ComponentModel;

namespace CyviNo.Repository
{
    /// <summary>
    /// The referenced repositories; the grid shows one expandable row per repository, named by its
    /// label.
    /// </summary>
    [TypeConverter(typeof(RepositoryCollectionConverter))]
    public class RepositoryCollection : List<Repository>
    {
    }

    public class RepositoryCollectionConverter : ItemRowsConverter<Repository>
    {
        public RepositoryCollectionConverter() : base(repository => repository.Label) { }
    }
}
