/*
 * Flag enum of release channels; All combines the three channels into the value 7.
 */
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
        All = Development | Beta | Stable
    }
}
