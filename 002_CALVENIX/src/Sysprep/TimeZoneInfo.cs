/*
 * Holds a time zone's Display text, Std value and numeric Index.
 */
using System;

namespace CALVENIX.Sysprep
{
    public class TimeZoneInfo
    {
        public String Display { get; set; }
        public String Std { get; set; }
        public Int32 Index { get; set; }
    }
}
