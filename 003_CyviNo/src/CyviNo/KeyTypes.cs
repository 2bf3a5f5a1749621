/*
 * Key type codes: Invalid is -1, the rest run 0 through 6.
 */
namespace CyviNo
{
    public enum KeyTypes : int
    {
        Invalid =-1,
        TrialNoTimeout = 0,
        TrialDeployTimeout = 1,
        TrialDeployTimeoutAndKillOS = 2,
        Unused_Type = 3,
        Live = 4,
        Unused_Discount = 5,
        NotForResale = 6
    }
}
