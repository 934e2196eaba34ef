/*
 * Abstract base for the string encryptors used on license data, with factory methods that pick a
 * concrete encryptor from a flag string. The key and IV properties fall back to the built-in
 * constants whenever their backing fields are null or empty, so a new instance works without any
 * setup. Create(flag) maps the recognised flags to subclasses and falls back to DESEncryptor for
 * anything else. Create(flag, licenseVersion) then sets the version, which the subclasses read
 * when they build their key.
 */
using DALLALIN.RMS.LicenseKey.Encryptors;

namespace DALLALIN.RMS.LicenseKey
{
    public abstract class Encryptor : IEncryptor
    {

        protected const string ConstDES_KEY = "v7j5TmeTUCAW7MtIX52hTrQFTfq7MvMY";
        protected const string ConstDES_IV = "j6UgzM8XQoo=";

        public const string KEY_NAME = "ENCRPT_KEY";

        private string _DES_KEY = string.Empty;
        private string _DES_IV = string.Empty;

        #region 抽象方法
        public abstract string Encrypt(string input);
        public abstract string Decrypt(string input);
        #endregion

        #region 公开方法
        /// <summary>
        /// 加密密钥,默认长度为32字节(在TripleDESCryptoServiceProvider中也可以为24字节，但不推荐)
        /// </summary>
        public virtual string DES_KEY
        {
            // Setting DES_KEY to null or empty restores the constant key instead of storing an
            // empty key.
            get { return string.IsNullOrEmpty(_DES_KEY) ? ConstDES_KEY : _DES_KEY; }
            set { _DES_KEY = value; }
        }

        /// <summary>
        /// 加密初始化向量
        /// </summary>
        protected string DES_IV
        {
            get { return string.IsNullOrEmpty(_DES_IV) ? ConstDES_IV : _DES_IV; }
            set { _DES_IV = value; }
        }

        /// <summary>
        /// 许可文件版本
        /// </summary>
        public string LicenseVersion { get; set; }

        public static Encryptor Create()
        {
            return new DESEncryptor();
        }

        public static Encryptor Create(string flag)
        {
            Encryptor encryptor = null;
            // A null or empty flag yields HaspEncryptor, not the DESEncryptor fallback used for
            // unknown flags below.
            if (string.IsNullOrEmpty(flag))
            {
                return new HaspEncryptor();
            }

            switch (flag)
            {
                case "HASP":
                    encryptor = new HaspEncryptor();
                    break;
                case "GrandDog":
                    encryptor = new GrandDogEncryptor();
                    break;
                case "RKey":
                    encryptor = new RKeyEncryptor();
                    break;
                case "None":
                    encryptor = new DESEncryptor();
                    break;
                case "SuperDog":
                    encryptor = new SuperDogEncryptor();
                    break;
                // This is the one case that overrides the key, reading it from configuration under
                // KEY_NAME. If that value comes back empty, the DES_KEY getter still returns the
                // constant.
                case "EncrptKey":
                    encryptor = new DESEncryptor();
                    encryptor.DES_KEY = Util.GetConfigValue(KEY_NAME);
                    break;
            }
            // Unrecognised flags fall through the switch and get a plain DESEncryptor. The string
            // switch is case-sensitive, so a flag differing only in case also lands here.
            if (encryptor == null) encryptor = new DESEncryptor();
            return encryptor;
        }
        #endregion

        #region 加密服务接口参数

        public virtual string Serial
        {
            // Here the serial is always empty; encryptors that read a serial from a hardware key
            // override this.
            get { return string.Empty; }
        }

        public static Encryptor Create(string flag, string licenseVersion)
        {
            Encryptor encryptor = Create(flag);
            if (encryptor != null)
            {
                // A blank version leaves LicenseVersion unset, so the 2.1.1 key wrapping in the
                // subclasses does not apply.
                if (!string.IsNullOrWhiteSpace(licenseVersion))
                {
                    encryptor.LicenseVersion = licenseVersion;
                }
            }
            return encryptor;
        }
        #endregion
    }
}
