/*
 * Configuration Manager families; UNKNOWN, listed first, is the zero default.
 */
using Microsoft.Win32;
using Microsoft.ConfigurationManagement.AdminConsole;

namespace CyviNo.SMS {
    public enum SCCM_Families {
        UNKNOWN,
        v2007,
        v2012,
        v2012R2
    }
}
