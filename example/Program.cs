/*
 * Console entry point that takes a merchant id, a shop id, a client type and one or more client
 * ids from the command line. It prints the loaded licence and sets the merchant and shop on the
 * shared LicenseKeyManager, which must happen before any Verify call. It then verifies each client
 * id with the local IP and prints either the result or the error for that id. At the end it lists
 * the enabled and the pending devices held by ClientLicenseManager, which include the outcome of
 * the runs above.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALLALIN.RMS.LicenseKey.Example
{
    /// <summary>
    /// 店铺服务端的部分：设置店铺，逐个验证连接的终端设备
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // At least one client id is needed after the three fixed arguments, so fewer than four
            // arguments print the usage and exit with 1.
            if (args.Length < 4)
            {
                Console.WriteLine("用法: LicenseKey.Example.exe merchantId shopId clientType clientId [clientId ...]");
                return 1;
            }
            Console.WriteLine(LicenseKeys.Load().ToString());
            LicenseKeyManager.Instance.MerchantId = args[0];
            LicenseKeyManager.Instance.ShopId = args[1];
            // int.Parse throws on text that is not a number, and nothing here catches that.
            int clientType = int.Parse(args[2]);
            foreach (string clientId in args.Skip(3))
            {
                try
                {
                    LicenseDTO dto = LicenseKeyManager.Instance.Verify(clientId, clientType, Util.IP);
                    Console.WriteLine("[{0}] IsSuccess: {1}, PromptMsg: {2}, LicenseEndDate: {3:yyyy-MM-dd}, LicenseDays: {4}",
                        clientId, dto.IsSuccess, dto.PromptMsg, dto.LicenseEndDate, dto.LicenseDays);
                }
                catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is KeyMessageException)
                {
                    Console.WriteLine("[{0}] {1}", clientId, ex.Message);
                }
            }
            PrintDevices("启用的设备", ClientLicenseManager.Instance.EnabledDevices);
            PrintDevices("待审核的设备", ClientLicenseManager.Instance.DisenabledDevices);
            return 0;
        }

        static void PrintDevices(string title, List<ClientInfo> devices)
        {
            Console.WriteLine("{0}: {1}", title, devices.Count);
            foreach (ClientInfo device in devices)
            {
                // IsEnabled is printed as stored, which the tests show is 1 for running devices
                // and -1 for pending ones.
                Console.WriteLine("\t{0}\t{1}\t{2}\t{3:yyyy-MM-dd HH:mm:ss}", device.ClientId, device.ClientType, device.IsEnabled, device.LastRequestTime);
            }
        }
    }
}
