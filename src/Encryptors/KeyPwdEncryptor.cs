/*
 * Encryptor whose key and serial come from a native library that reads a hardware key chosen by
 * the subclass's KeyType code. Encrypt and Decrypt fetch the key through GetKey on every call,
 * then run the inherited Triple DES routines with it. When LicenseKeys.IsHandle is set, the key is
 * read from configuration instead of the native call. Failures to obtain a key become
 * KeyMessageException naming KeyTypeRemark, while a blank serial is only logged.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DALLALIN.RMS.LicenseKey.Encryptors
{
    public abstract class KeyPwdEncryptor : DESEncryptor
    {
        // 获取密钥密码
        [DllImport(@"System.Web.Data.Info.dll", EntryPoint = "rms_getkey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rms_getkey(StringBuilder key, int keyType = 1);

        // 获取密钥Id
        [DllImport(@"System.Web.Data.Info.dll", EntryPoint = "rms_getserial", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rms_getserial(StringBuilder key, int keyType = 1);


        /// <summary>
        /// These values are passed straight to the native functions as their keyType argument.
        /// </summary>
        protected enum KeyPwdType
        {
            GrandDog = 1,
            RKey = 2,
            SuperDog = 4
        }

        protected abstract KeyPwdType KeyType { get; }

        protected abstract string KeyTypeRemark { get; }

        /// <summary>
        /// Each read calls the native library again and can throw KeyMessageException.
        /// </summary>
        public override string Serial
        {
            get
            {
                return GetSerial();
            }
        }

        


        #region 重载方法
        /// <summary>
        /// 加密

        /// </summary>
        /// <param name="input">要加密的字符串</param>
        /// <returns>加密后字符串</returns>
        public override string Encrypt(string input)
        {
            // Ignores DES_KEY. The key comes from this class's public GetKey, because the base
            // class's GetKey is private and is not used here.
            return base.Encrypt(input, this.GetKey());
        }

        /// <summary>
        /// 解密

        /// </summary>
        /// <param name="input">要解密的字符串</param>
        /// <returns>解密后字符串</returns>
        public override string Decrypt(string input)
        {
            return base.Decrypt(input, this.GetKey());
        }
        #endregion

        #region 公开接口
        public string GetKey()
        {
            string key = string.Empty;
            // IsHandle switches to the configured key under KEY_NAME and skips the native call
            // along with its error handling.
            if (LicenseKeys.IsHandle)
            {
                key = Util.GetConfigValue(KEY_NAME);
            }
            else
            {
                try
                {
                    // The native call fills a 256-character buffer. Its return code is not
                    // checked, so only an empty result counts as failure below.
                    StringBuilder Key2 = new StringBuilder(256);
                    rms_getkey(Key2, (int)this.KeyType);
                    key = Key2.ToString();
                }
                catch (Exception ex)
                {
                    Logger.Log(ELogType.Wrong, "获取加密狗密钥失败,使用" + this.KeyTypeRemark + "加密,错误提示:" + ex.Message);
                    throw new KeyMessageException("获取秘钥失败,请插入加密狗,使用" + this.KeyTypeRemark + "加密,错误提示:" + ex.Message);
                }
            }
            // Both the configuration path and the native path reach this check, so a missing key
            // raises KeyMessageException instead of falling back to the constant key.
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new KeyMessageException("请插入加密狗,使用" + this.KeyTypeRemark + "加密.");
            }

            // Same 2.1.1 wrapping as DESEncryptor, applied only after the blank check.
            if (this.LicenseVersion == "2.1.1")
            {
                key = "+_)00" + key + "~!@#$QWE";
            }

            return key;
        }

        public string GetSerial()
        {
            string serial = string.Empty;
            try
            {
                StringBuilder Key2 = new StringBuilder();
                rms_getserial(Key2, (int)this.KeyType);
                serial = Key2.ToString();
            }
            catch (Exception ex)
            {
                Logger.Log(ELogType.Wrong, "获取加密狗id失败,使用" + KeyTypeRemark + "加密,错误提示:" + ex.Message);
                throw new KeyMessageException("获取加密狗id失败,错误提示:" + ex.Message);
            }

            // A blank serial is logged but still returned. A caller comparing it against a stored
            // id therefore sees a mismatch rather than an exception.
            if (string.IsNullOrWhiteSpace(serial))
            {
                Logger.Log(ELogType.Wrong, "获取加密狗id值为空");
            }
            return serial;
        }
        #endregion
    }
}
