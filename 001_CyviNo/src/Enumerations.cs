/*
 * Enums for license key kinds and their subtypes.
 */
namespace CyviNo
{
    public enum KeyTypes
    {
        Invalid = -1,
        TrialNoTimeout = 0,
        TrialDeployTimeout = 1,
        TrialDeployTimeoutAndKillOS = 2,
        Unused_Type = 3,
        Live = 4,
        Unused_Discount = 5,
        NotForResale = 6
    }

    public enum KeySubTypes
    {
        /// <summary>
        /// Subtype values are character codes, so Standard holds the integer value of the character
        /// '0', which is 48, not zero.
        /// </summary>
        Standard = '0',
        ElvonexSoftware = '1',
        SystemDeployPlugin = '2',
        PerDeployInstance = '3',
        SystemDeployPluginPerUser = '4',
        SmallBusiness = '5',
        Available6 = '6',
        Available7 = '7'
    }
}
