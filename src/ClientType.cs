namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// 客户端类型
    /// </summary>
    public enum ClientType
    {
        /// <summary>
        /// IPAD
        /// </summary>
        IPAD = 1,

        /// <summary>
        /// 站点数量
        /// </summary>
        Site = 2,

        /// <summary>
        /// PAD
        /// </summary>
        PAD = 3,
        /// <summary>
        /// 点菜宝
        /// </summary>
        DCB = 4,

        /// <summary>
        /// 好秘书
        /// </summary>
        HMS =5
    }
}
