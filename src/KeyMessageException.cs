/*
 * Exception the encryptors throw for key-reading and decryption failures, carrying only a message.
 */
using System;

namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// 加密解密,读取密钥等操作出现的异常
    /// </summary>
    public class KeyMessageException : Exception
    {
        public KeyMessageException(string msg) : base(msg) { }
    }
}
