namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// 连锁类型
    /// </summary>
    public enum EKeyChainType
    {
        /// <summary>
        /// None is the zero default. This type is compared against LicenseKeyManager.ChainType.
        /// </summary>
        None = 0,
        /// <summary>
        /// 连锁管理
        /// </summary>
        RMS = 1,
        /// <summary>
        /// 连锁中食
        /// </summary>
        CHM =2
    }
}
