namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// 经营类别枚举
    /// </summary>
    public enum EBussinessType
    {
        /// <summary>
        /// 未设定
        /// </summary>
        None = -1,

        /// <summary>
        /// 酒楼
        /// </summary>
        JL = 0,

        /// <summary>
        /// 宽餐
        /// </summary>
        KC= 1
    }

}
