namespace DALLALIN.RMS.LicenseKey.Encryptors
{
    /// <summary>
    /// String-to-string encryption contract. HaspEncryptor throws when the key cannot be used.
    /// </summary>
    public interface IEncryptor
    {
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        string Encrypt(string input);

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        string Decrypt(string input);
    }
}
