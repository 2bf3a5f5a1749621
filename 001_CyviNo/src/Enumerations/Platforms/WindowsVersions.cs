/*
 * Flags enumeration of Windows versions, one bit each from 1 << 0 to 1 << 6, with display text
 * held in each Description attribute.
 */
using System;
using System.ComponentModel;

namespace CyviNo.Enumerations.Platforms
{
    /// <summary>
    /// Windows NT version enumeration.
    /// </summary>
    [Flags]
    public enum WindowsVersions
    {
        [Description(@"None")]
        None = 0,

        [Description(@"2000")]
        WIN_5_0 = 1 << 0,

        [Description(@"XP")]
        WIN_5_1 = 1 << 1,

        [Description(@"Vista")]
        WIN_6_0 = 1 << 2,

        [Description(@"7")]
        WIN_6_1 = 1 << 3,

        [Description(@"8")]
        WIN_6_2 = 1 << 4,

        [Description(@"8.1")]
        WIN_6_3 = 1 << 5,

        [Description(@"10")]
        WIN_10_0 = 1 << 6,

        /// <summary>
        /// All is 127, the union of the seven version bits, and it has no Description attribute.
        /// </summary>
        All = WIN_5_0 | WIN_5_1 | WIN_6_0 | WIN_6_1 | WIN_6_2 | WIN_6_3 | WIN_10_0
    }
}
