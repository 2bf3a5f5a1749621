/*
 * Maps a numeric major/minor version pair to a WindowsVersions member, returning None for any pair
 * not matched below.
 */
namespace CyviNo.Enumerations.Platforms
{
    public static class Utilities
    {
        public static WindowsVersions GetWindowsVersion(int major, int minor)
        {
            switch (major)
            {
                case 5:
                    // Only minors 0 and 1 are recognised under major 5, so 5.2 falls through to
                    // None.
                    switch (minor)
                    {
                        case 0: return WindowsVersions.WIN_5_0;
                        case 1: return WindowsVersions.WIN_5_1;
                        default: return WindowsVersions.None;
                    }
                case 6:
                    switch (minor)
                    {
                        case 0: return WindowsVersions.WIN_6_0;
                        case 1: return WindowsVersions.WIN_6_1;
                        case 2: return WindowsVersions.WIN_6_2;
                        case 3: return WindowsVersions.WIN_6_3;
                        default: return WindowsVersions.None;
                    }
                // Major 10 ignores the minor entirely, so 10.0 and 10.5 both yield WIN_10_0.
                case 10:
                    return WindowsVersions.WIN_10_0;
                default: return WindowsVersions.None;
            }
        }
    }
}
