using System;
using System.IO;
using DALLALIN.RMS.LicenseKey;
using Xunit;

// The tests share the program's folder (config.dt, LicenseKey.dt, Log/), the registry and static singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LicenseKey.Tests
{
    /// <summary>
    /// Leaves the registry values as it found them, removes the files a test made and gives the
    /// device list a blank licence again.
    /// </summary>
    public abstract class LicenseTestBase : IDisposable
    {
        protected static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        protected static readonly string ConfigFile = Path.Combine(Folder, ClientLicenseManager.CONFIG_FILE);
        protected static readonly string KeyFile = Path.Combine(Folder, LicenseKeys.KEY_FILE_NAME);

        private readonly string _regLicenseBody = Util.GetRegLicenseBody();
        private readonly DateTime _regEndDate = Util.GetRegEndDate();

        public void Dispose()
        {
            File.Delete(ConfigFile);
            File.Delete(KeyFile);
            Util.SetRegLicenseBody(_regLicenseBody);
            Util.SetRegEndDate(_regEndDate);
            ClientLicenseManager.SetCurrentLicenseKey(new LicenseKeys());
        }

        protected static ClientLicenseManager DevicesAllowing(int ipadCount)
        {
            ClientLicenseManager.SetCurrentLicenseKey(new LicenseKeys() { IPADCount = ipadCount });
            return ClientLicenseManager.Instance;
        }

        protected static ClientInfo Ipad(string clientId)
        {
            return new ClientInfo() { ClientId = clientId, ClientType = ClientType.IPAD, LastRequestTime = DateTime.Now };
        }
    }
}
