/*
 * Supplies the key-type code and label that KeyPwdEncryptor uses for native key reads and for its
 * error messages.
 */
namespace DALLALIN.RMS.LicenseKey.Encryptors
{
    /// <summary>
    /// RKey加解密服务
    /// </summary>
    public class RKeyEncryptor : KeyPwdEncryptor
    {
        protected override KeyPwdType KeyType
        {
            get { return  KeyPwdType.RKey; }
        }

        protected override string KeyTypeRemark
        {
            get { return "RKey"; }
        }
    }
}
