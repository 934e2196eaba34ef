/*
 * Supplies the key-type code and the label that KeyPwdEncryptor sends to the native key functions
 * and shows in errors.
 */
namespace DALLALIN.RMS.LicenseKey.Encryptors
{
    /// <summary>
    /// 超狗加密服务
    /// </summary>
    public class SuperDogEncryptor : KeyPwdEncryptor
    {
        protected override KeyPwdType KeyType
        {
            get { return KeyPwdType.SuperDog; }
        }

        protected override string KeyTypeRemark
        {
            get { return "SuperDog"; }
        }
    }
}
