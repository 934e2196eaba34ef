// Stand-in for the .NET API of the HASP USB dongle (Aladdin.HASP), which no package registry
// serves. It holds only the members that HaspEncryptor calls and behaves as a machine with no
// dongle attached: Login never succeeds, so HaspEncryptor ends in its own "加密狗登录失败".
using System;

namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,
        HaspNotFound = 1
    }

    public class HaspFeature
    {
        public static HaspFeature FromFeature(int feature)
        {
            return new HaspFeature();
        }
    }

    public class Hasp : IDisposable
    {
        public Hasp(HaspFeature feature)
        {
        }

        /// <summary>
        /// No dongle is attached, so no vendor code logs in.
        /// </summary>
        public HaspStatus Login(string vendorCode)
        {
            return HaspStatus.HaspNotFound;
        }

        public bool IsLoggedIn()
        {
            return false;
        }

        public HaspStatus Encrypt(ref string data)
        {
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Decrypt(ref string data)
        {
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Logout()
        {
            return HaspStatus.HaspNotFound;
        }

        public void Dispose()
        {
        }
    }
}
