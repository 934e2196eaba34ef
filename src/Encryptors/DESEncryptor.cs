/*
 * Triple DES encryption of UTF-8 strings, with Base64 text on both sides. The key comes from
 * DES_KEY through GetKey, which wraps it for license version 2.1.1. The two-argument overloads let
 * subclasses pass their own key string instead. Every key string goes through To64StringKey before
 * Base64 decoding, and the IV passed to the provider is the constant rather than the DES_IV
 * property.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DALLALIN.RMS.LicenseKey.Encryptors
{
    /// <summary>
    /// 将字符进行3DES加密和解密,用Base64来进行byte与字符串之间的相互转换
    /// </summary>
    public class DESEncryptor : Encryptor
    {
        /// <summary>
        /// 将密钥转化成可生成加解密钥的可用密钥
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string To64StringKey(string key)
        {
            // Normalises any key string to 32 Base64 characters, which decode to 24 bytes, a valid
            // Triple DES key length. A blank key becomes the constant key. A key no longer than
            // the constant has the constant appended before encoding, so short keys still yield
            // enough characters. Longer keys are encoded directly.
            string result = key;

            try
            {
                if (string.IsNullOrWhiteSpace(result))
                {
                    result = ConstDES_KEY;
                }
                else if (result.Length <= ConstDES_KEY.Length)
                {
                    string tmp = result + ConstDES_KEY;
                    // Example: a 5-character ASCII key plus the 32-character constant is 37 bytes,
                    // whose Base64 is 52 characters; the first 32 are kept, and padding never
                    // falls inside them.
                    result = Convert.ToBase64String(Encoding.UTF8.GetBytes(tmp)).Substring(0, ConstDES_KEY.Length);
                }
                else
                {
                    result = Convert.ToBase64String(Encoding.UTF8.GetBytes(result)).Substring(0, ConstDES_KEY.Length);
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// DES加密

        /// </summary>
        /// <param name="input">要加密的数据</param>
        /// <returns>加密后数据</returns>
        public string Encrypt(string input, string key)
        {
            // TransformFinalBlock applies the provider's default padding, so any input length can
            // be encrypted, but a null input throws from GetBytes.
            using (var provider = new TripleDESCryptoServiceProvider())
            {
                string desKey = To64StringKey(key);
                provider.Key = Convert.FromBase64String(desKey);
                provider.IV = Convert.FromBase64String(ConstDES_IV);
                using (var transform = provider.CreateEncryptor(provider.Key, provider.IV))
                {
                    byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                    byte[] result = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                    string reMsg = Convert.ToBase64String(result);
                    return reMsg;
                }
            }
        }

        /// <summary>
        /// Uses DES_KEY as wrapped by GetKey for the current LicenseVersion.
        /// </summary>
        public override string Encrypt(string input)
        {
            return Encrypt(input, this.GetKey());
        }

        /// <summary>
        /// DES解密

        /// </summary>
        /// <param name="input">要解密的字符串</param>
        /// <returns>解密后字符串</returns>
        public string Decrypt(string input, string key)
        {
            // Any failure, such as input that is not valid Base64, a wrong key or bad padding, is
            // logged and rethrown as KeyMessageException, so callers handle a single exception
            // type.
            try
            {
                string desKey = To64StringKey(key);
                using (var provider = new TripleDESCryptoServiceProvider())
                {
                    provider.Key = Convert.FromBase64String(desKey);
                    provider.IV = Convert.FromBase64String(ConstDES_IV);
                    using (var transform = provider.CreateDecryptor(provider.Key, provider.IV))
                    {
                        byte[] inputBytes = Convert.FromBase64String(input);
                        byte[] result = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                        string reMsg = Encoding.UTF8.GetString(result);
                        return reMsg;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Log(ELogType.Error, ex);
                throw new KeyMessageException("许可解密失败,可能许可文件已被篡改或已损坏");
            }
        }

        /// <summary>
        /// 2.1.1版本的许可文件在密钥前后加上固定的前缀和后缀
        /// </summary>
        /// <returns></returns>
        private string GetKey()
        {
            // With LicenseVersion "2.1.1", a fixed prefix and suffix surround DES_KEY; any other
            // version, including null, uses DES_KEY unchanged. With the default 32-character key
            // the wrapped string is 45 characters, so To64StringKey encodes it directly without
            // appending the constant.
            string key = this.DES_KEY;
            if (this.LicenseVersion == "2.1.1")
            {
                key = "+_)00" + key + "~!@#$QWE";
            }
            return key;
        }

        public override string Decrypt(string input)
        {
            return Decrypt(input, this.GetKey());
        }
    }
}
