/*
 * Encrypts and decrypts strings with a HASP dongle through the Aladdin.HASP API. Each call logs in
 * to feature 1 with the vendor code, transforms a local copy of the string in place, and logs out
 * before checking the status. A failed login yields null, and the caller turns that into an
 * exception.
 */
using System;
using Aladdin.HASP;

namespace DALLALIN.RMS.LicenseKey.Encryptors
{
    public class HaspEncryptor : Encryptor
    {
        private const string _vendorCode = "YOUR_HASP_VENDOR_CODE";

        public override string Encrypt(string input)
        {
            string plain = input;
            Hasp hasp = LoginDefault();
            if (hasp == null)
            {
                throw new Exception("加密狗登录失败");
            }
            // Overwrites plain with the ciphertext; the caller's input string is untouched because
            // only the local copy is passed by ref.
            HaspStatus status = hasp.Encrypt(ref plain);
            Logout(ref hasp);
            if (status != HaspStatus.StatusOk)
            {
                throw new Exception("加密狗登录失败");
            }
            
            return plain;
        }

        public override string Decrypt(string input)
        {
            string plain = input;
            Hasp hasp = LoginDefault();
            if (hasp == null)
            {
                throw new Exception("加密狗登录失败");
            }
            // Decrypt logs the status name and its numeric code before throwing; Encrypt throws
            // the same message without logging.
            HaspStatus status = hasp.Decrypt(ref plain);
            Logout(ref hasp);
            if (status != HaspStatus.StatusOk)
            {
                Logger.Log(ELogType.Wrong, "加密失败,加密狗状态:" + status + "[" + (int)status + "]");
                throw new Exception("加密狗登录失败");
            }
            return plain;
        }

        private Hasp LoginDefault()
        {
            HaspFeature feature = HaspFeature.FromFeature(1);
            Hasp hasp = new Hasp(feature);
            HaspStatus status = hasp.Login(_vendorCode);
            if (status != HaspStatus.StatusOk)
            {
                Logger.Log(ELogType.Wrong, "加密狗登录失败,状态:" + status + "[" + (int)status + "]");
            }

            // A failed login has already been logged with its status and numeric code; returning
            // null makes Encrypt and Decrypt throw.
            if (status != HaspStatus.StatusOk)
            {
                return null;
            }
            return hasp;
        }

        private void Logout(ref Hasp hasp)
        {
            // Skips handles that are null or already logged out. Clearing through ref resets only
            // the caller's local variable.
            if (hasp == null || !hasp.IsLoggedIn())
            {
                return;
            }
            hasp.Logout();
            hasp.Dispose();
            hasp = null;
        }

    }
}
