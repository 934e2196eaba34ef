namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// ELogType
    /// </summary>
    public enum ELogType
    {
        /// <summary>
        /// Info
        /// </summary>
        Info = 0,
        /// <summary>
        /// Error
        /// </summary>
        Error = 1,
        /// <summary>
        /// Wrong
        /// </summary>
        Wrong = 2
    }
}
