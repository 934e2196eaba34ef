/*
 * Static helpers for the license code: a cached local IPv4 address, an appSettings lookup and four
 * registry accessors. All registry methods open the same HKLM subkey with write access. The
 * getters return MinValue or an empty string when the subkey is absent or access fails, and the
 * setters create it when missing. The license body and the demo end date are separate values under
 * that subkey.
 */
using System;
using System.Configuration;
using System.Linq;
using Microsoft.Win32;


namespace DALLALIN.RMS.LicenseKey
{
    public class Util
    {

        static string _regNode = @"SOFTWARE\SYSTEM\Microsoft\";
        static string playmdKey = "playmd";
        static string keyBodyKey = "kb";
        /// <summary>
        /// Empty means not yet resolved; a failed lookup leaves it empty, so the next read tries
        /// again.
        /// </summary>
        static string _ip = string.Empty;

        public static string IP
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_ip)) {
                    try
                    {
                        System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                        if (host != null && host.AddressList != null && host.AddressList.Length > 0)
                        {
                            System.Net.IPAddress ipAddress = null;
                            if (host.AddressList.Length > 1)
                            {
                                ipAddress = host.AddressList.Where(t => t.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).OrderBy(t => t.ToString()).FirstOrDefault();
                            }
                            else
                            {
                                ipAddress = host.AddressList[0];
                            }
                            if (ipAddress != null)
                            {
                                _ip = ipAddress.ToString();
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                return _ip;
            }
        }

        /// <summary>
        /// 通过Key获取 配置项中的Value
        /// </summary>
        /// <param name="configKey"></param>
        /// <returns></returns>
        public static string GetConfigValue(string configKey)
        {
            // Returns null when the key is missing from appSettings.
            return ConfigurationManager.AppSettings[configKey];
        }

        /// <summary>
        /// 从注册表中获取 演示版的 最后使用期限
        /// </summary>
        /// <returns></returns>
        public static DateTime GetRegEndDate()
        {
            DateTime dt = DateTime.MinValue;
            try
            {
                RegistryKey rKey = Registry.LocalMachine.OpenSubKey(_regNode, true);
                if (rKey == null) return dt;

                object objEndDate = rKey.GetValue(playmdKey);
                try
                {
                    // A missing value converts to MinValue, while a stored value that is not a
                    // date gives ten days from now; a missing subkey or registry error also
                    // returns MinValue.
                    dt = Convert.ToDateTime(objEndDate);
                }
                catch
                {
                    dt = DateTime.Now.AddDays(10);
                }
            }
            catch { }
            return dt;
        }

        /// <summary>
        /// 将 演示版的 最后使用期限 存储到注册表中
        /// </summary>
        /// <param name="dt"></param>
        public static void SetRegEndDate(DateTime dt)
        {
            try
            {
                RegistryKey rKey = Registry.LocalMachine.OpenSubKey(_regNode, true);
                // A missing subkey is created before writing, and any failure is only logged.
                if (rKey == null)
                {
                    //隐藏创建
                    rKey = Registry.LocalMachine.CreateSubKey(_regNode);
                    
                }
                //设置值
                rKey.SetValue(playmdKey, dt);
            }
            catch
            {
                Logger.Log(ELogType.Wrong, "演示版记录最后使用期限失败");
            }
        }

        /// <summary>
        /// 从注册表中获取当前正确的许可协议文本
        /// </summary>
        /// <returns></returns>
        public static string GetRegLicenseBody()
        {
            string lincenseBodyStr = string.Empty;
            try
            {
                RegistryKey rKey = Registry.LocalMachine.OpenSubKey(_regNode, true);
                // Convert.ToString turns a missing value into an empty string, which Load treats
                // as no stored license.
                if (rKey != null)
                {
                    //获取值
                    lincenseBodyStr = Convert.ToString(rKey.GetValue(keyBodyKey));
                    
                }
            }
            catch { }
            return lincenseBodyStr;
        }

        /// <summary>
        /// 将当前正确的许可协议文本复制注册表已备不时之需
        /// </summary>
        /// <param name="licenseBody"></param>
        /// <returns></returns>
        public static void SetRegLicenseBody(string licenseBody)
        {
            try
            {
                // Failures are swallowed, so a license load still succeeds when the registry
                // cannot be written.
                RegistryKey rKey = Registry.LocalMachine.OpenSubKey(_regNode, true);
                if (rKey == null)
                {
                    //隐藏创建
                    rKey = Registry.LocalMachine.CreateSubKey(_regNode);

                }
                //设置值
                rKey.SetValue(keyBodyKey, licenseBody);
            }
            catch
            {
            }
        }
    }
}
