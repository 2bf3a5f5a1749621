/*
 * Enums naming the kind of data file, the result of a data file operation, and an access mode that
 * is no longer used.
 */
using System;
using System.IO;

namespace CyviNo.Dat
{
    public enum DatType
    {
        None = 0,
        Driver = 3,
        Executable = 4,
    }

    /// <summary>
    /// Obsolete with its error flag set to true, so any use of this enum or its members fails to
    /// compile.
    /// </summary>
    [Obsolete("The AccessMode enum is no longer used.", true)]
    public enum AccessMode
    {
        [Obsolete("The AccessMode enum is no longer used.", true)]
        Read = FileAccess.Read,
        [Obsolete("The AccessMode enum is no longer used.", true)]
        Write = FileAccess.Write,
        [Obsolete("The AccessMode enum is no longer used.", true)]
        Append = FileAccess.ReadWrite
    }

    public enum DatResultCode
    {
        NoError = 0,
        InvalidOperation = 1,
        QueryNoResults = 2,
        FileNotFound = 3
    }
}
