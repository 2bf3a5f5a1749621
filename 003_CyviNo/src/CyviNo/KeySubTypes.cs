/*
 * Key subtype codes, stored as int values running consecutively from 48 through 55.
 */
namespace CyviNo
{
    public enum KeySubTypes : int
    {
        Standard = 48,
        PersystentSoftware= 49,
        SystemDeployPlugin = 50,
        PerDeployInstance = 51,
        SystemDeployPluginPerUser = 52,
        SmallBusiness = 53,
        Available6 = 54,
        Available7 = 55
    }
}
