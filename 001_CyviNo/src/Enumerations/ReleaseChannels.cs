using System;

namespace CyviNo.Enumerations
{
    [Flags]
    public enum ReleaseChannels
    {
        None = 0,
        Development = 1,
        Beta = 2,
        Stable = 4,
        /// <summary>
        /// All is Development, Beta and Stable together, which is 1 + 2 + 4 = 7.
        /// </summary>
        All = 7
    }
}
