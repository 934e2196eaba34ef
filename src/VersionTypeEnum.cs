namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// 版本
    /// </summary>
    public enum VersionTypeEnum
    {
        /// <summary>
        /// 测试版
        /// </summary>
        Test = 0,
        /// <summary>
        /// 正式版
        /// </summary>
        Normal = 1,
        /// <summary>
        /// 演示版
        /// </summary>
        Play = 2,
    }
}
