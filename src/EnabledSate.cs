/*
 * Enabled-state values as ints: NoCheck -1, Normal 1, Stoped 0.
 */
namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// 启用状态
    /// </summary>
    public enum EnabledSate
    {
        NoCheck = -1,
        Normal = 1,
        Stoped = 0
    }
}
