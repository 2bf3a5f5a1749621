using System;
using System.IO;
using System.Threading;

namespace CyviNo.IO
{
    public static class Directory
    {
        /// <summary>
        /// Counts the files, folders and bytes under path (only its top level unless recursive),
        /// reporting the running totals as it goes. Item1 is files, Item2 folders, Item3 bytes.
        /// </summary>
        public static Tuple<long, long, long> CountFilesSizeDirectories(string path, bool recursive, IProgress<Tuple<long, long, long>> progress, CancellationToken token)
        {
            long files = 0, directories = 0, size = 0;
            var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            var root = new DirectoryInfo(path);

            foreach (var entry in root.EnumerateFileSystemInfos("*", option))
            {
                token.ThrowIfCancellationRequested();
                if (entry is FileInfo file)
                {
                    files++;
                    size += file.Length;
                    progress?.Report(Tuple.Create(files, directories, size));
                }
                else
                {
                    directories++;
                }
            }

            var result = Tuple.Create(files, directories, size);
            progress?.Report(result);
            return result;
        }
    }
}
