/*
 * Holds a shared, mutable static path-length constant of 260.
 */
using System.Security;
using System.Windows.Forms;

namespace CyviNo.Win32
{
    public static class MinWinDef
    {
        public static int MAX_PATH = 260;
    }
}
