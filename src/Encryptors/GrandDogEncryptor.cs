/*
 * Supplies the key-type code and label that KeyPwdEncryptor passes to the native key functions and
 * includes in its error messages.
 */
namespace DALLALIN.RMS.LicenseKey.Encryptors
{
    /// <summary>
    /// 宏狗加密服务
    /// </summary>
    public class GrandDogEncryptor : KeyPwdEncryptor
    {
        protected override KeyPwdType KeyType
        {
            get { return KeyPwdType.GrandDog; }
        }

        protected override string KeyTypeRemark
        {
            get { return "宏狗"; }
        }
    }
}
