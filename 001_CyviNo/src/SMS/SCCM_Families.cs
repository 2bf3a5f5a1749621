namespace CyviNo.SMS
{
    /// <summary>
    /// Specifies an enumeration of different SCCM family types.
    /// </summary>
    public enum SCCM_Families
    {
        /// <summary>
        /// Zero is reserved for an unrecognised family, which is also the default value of the
        /// enum.
        /// </summary>
        UNKNOWN = 0,
        v2007,
        v2012,
        v2012R2
    }
}
