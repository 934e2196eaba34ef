/*
 * Keeps a shop's enabled and disabled client devices, saves them with BinaryFormatter to config.dt
 * in the application base directory, and enforces per-type device limits read from a LicenseKeys
 * object. A lazily built singleton comes from LicenseKeys.Load(), or SetCurrentLicenseKey replaces
 * it with one built from a given key. Construction zero-fills both count dictionaries for every
 * ClientType, loads the file, then copies the limits from the key. Most mutating methods re-read
 * the file, recount the enabled devices, change the lists in memory and write the whole DeviceList
 * back. Only enabled devices count against a limit; disabled ones are unlimited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace DALLALIN.RMS.LicenseKey
{
    public class ClientLicenseManager
    {
        #region 静态实列
        public const string CONFIG_FILE = "config.dt";
        /// <summary>
        /// Captured once per instance; every read and write goes to Path.Combine(path,
        /// CONFIG_FILE).
        /// </summary>
        string path =AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The order matters: the count dictionaries must hold a key for every ClientType before
        /// anything indexes them by type. ReadFile runs after the key's values are copied, so a
        /// saved file overrides ShopId and MerchantId.
        /// </summary>
        private ClientLicenseManager(LicenseKeys key)
        {
            _key = key;
            // The key is stored before this check, but a null key throws here before any field is
            // read from it.
            if (_key == null)
            {
                throw new KeyMessageException("证书读取出错");
            }
             
            ShopId = _key.ShopId;
            MerchantId = _key.MerchantId;
            ShopKey = _key.ShopKey;
            ShopName = _key.ShopName;
           
            EnabledDevices = new List<ClientInfo>();
            DisenabledDevices = new List<ClientInfo>();
            ExistClientCount = new Dictionary<ClientType, int>();
            _clientCount = new Dictionary<ClientType, int>();
            var values = Enum.GetValues(typeof(ClientType));
            foreach (ClientType type in values)
            {
                ExistClientCount.Add(type, 0);
                _clientCount.Add(type, 0);
            }
            // Replaces the empty lists with the saved ones and recomputes ExistClientCount; with
            // no readable file, the counts stay at zero.
            ReadFile();
            GetClientCount();
        }

        private ClientLicenseManager()
            : this(LicenseKeys.Load())
        {
         
        }
        private static object _syncObject = new object();
        private static object sync = new object();
        private LicenseKeys _key;
        private static ClientLicenseManager _instance;

        
        /// <summary>
        /// The outer check skips the lock once the instance exists; the inner check stops two
        /// threads that both passed the outer check from each building one.
        /// </summary>
        public static ClientLicenseManager Instance
        {
            get
            {
                if (_instance == null)//双if 加lock  
                {
                    lock (_syncObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new ClientLicenseManager();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Replaces the current instance without taking the lock; the new manager re-reads
        /// config.dt and takes its limits from the given key.
        /// </summary>
        public static void SetCurrentLicenseKey(LicenseKeys key)
        {
            _instance = new ClientLicenseManager(key);
        }
        #endregion
        
        /// <summary>
        /// 启用的设备
        /// </summary>
        public List<ClientInfo> EnabledDevices { get; private set; }
        /// <summary>
        /// 禁用的设备
        /// </summary>
        public List<ClientInfo> DisenabledDevices { get; private set; }
        /// <summary>
        /// 店铺Id
        /// </summary>
        public string ShopId { get; set; }
        /// <summary>
        /// 商户Id
        /// </summary>
        public string MerchantId { get; set; }

        /// <summary>
        /// 店铺编码
        /// </summary>
        public string ShopKey { get; set; }
        /// <summary>
        /// 店铺名字
        /// </summary>
        public string ShopName { get; set; }
      
        /// <summary>
        /// 存在的设备数量
        /// </summary>
        public Dictionary<ClientType, int> ExistClientCount { get; set; }
        /// <summary>
        /// key 允许的客户端数量
        /// </summary>
        private Dictionary<ClientType, int> _clientCount { get; set; }

        /// <summary>
        /// Adds a device as enabled: it validates, re-reads the file, checks the quota, rejects
        /// duplicates in either list, sets IsEnabled to 1, bumps the count and saves.
        /// </summary>
        public void AddEnableDevice(ClientInfo device)
        {
            if (device == null)
            {
                throw new KeyMessageException("设备不能为空");
            }
            if (device.ClientType == 0)
            {
                throw new KeyMessageException("设备类型不能为空");
            }

            if (string.IsNullOrWhiteSpace(device.ClientId))
            {
                throw new KeyMessageException("设备号不能为空");
            }
            ReadFile();
            // The quota check comes before the duplicate checks. For example, with a Site limit of
            // 2 and two Site devices enabled, a third Site device throws, and so does re-adding an
            // existing one.
            if (ExistClientCount[device.ClientType] >= _clientCount[device.ClientType])
            {
                throw new KeyMessageException("设备许可数量已超出限制，最多为" + _clientCount[device.ClientType] + "台");
            }

            // A device matches on ClientId, ignoring case, together with the same ClientType; one
            // id may be used under different types.
            var g = EnabledDevices.FirstOrDefault(_ => _.ClientId.Equals(device.ClientId, StringComparison.CurrentCultureIgnoreCase)
                                         && _.ClientType == device.ClientType);
            if (g != null)
            {
                throw new KeyMessageException("设备已存在");
            }
            g = DisenabledDevices.FirstOrDefault(i => i.ClientId.Equals(device.ClientId, StringComparison.CurrentCultureIgnoreCase) && i.ClientType == device.ClientType);
            if (g != null)
            {
                throw new KeyMessageException("设备已在待审核列表");
            }
            device.IsEnabled = 1;
            EnabledDevices.Add(device);
            ExistClientCount[device.ClientType]+=1;
            SaveFile();
        }

        /// <summary>
        /// Queues a device as disabled with IsEnabled -1. It works on the lists already in memory
        /// without re-reading the file, and it has no quota check because disabled devices are not
        /// counted.
        /// </summary>
        public void AddDisableDevice(ClientInfo device)
        {
            if (device == null)
            {
                throw new KeyMessageException("设备不能为空");
            }
            if (device.ClientType == 0)
            {
                throw new KeyMessageException("设备类型不能为空");
            }

            if (string.IsNullOrWhiteSpace(device.ClientId))
            {
                throw new KeyMessageException("设备号不能为空");
            }
            var g = DisenabledDevices.FirstOrDefault(_ => _.ClientId.Equals(device.ClientId, StringComparison.CurrentCultureIgnoreCase)
                                          && _.ClientType == device.ClientType);
            if (g != null)
            {
                throw new KeyMessageException("设备已在未审核列表");
            }
            g = EnabledDevices.FirstOrDefault(_ => _.ClientId.Equals(device.ClientId, StringComparison.CurrentCultureIgnoreCase)
                                          && _.ClientType == device.ClientType);
            if (g!= null)
            {
                throw new KeyMessageException("设备已在运行中");
            }
            device.IsEnabled = -1;
            DisenabledDevices.Add(device);
            SaveFile();
        }


        /// <summary>
        /// Recounts enabled devices per type from scratch. For example, enabled [Site, Site, PAD]
        /// gives Site 2, PAD 1 and 0 for the rest. If EnabledDevices is null, the counts are left
        /// as they were.
        /// </summary>
        private void GetExistClientCount()
        {
            if (EnabledDevices != null)
            {
                var count = 0;
                foreach (ClientType type in Enum.GetValues(typeof(ClientType)))
                {
                    count = EnabledDevices.Count(_ => _.ClientType == type);
                    ExistClientCount[type] = count;
                }
            }
        }

        /// <summary>
        /// Copies the allowed count for each of the five types from the license key.
        /// </summary>
        private void GetClientCount()
        {
            _clientCount[ClientType.Site] = _key.SiteCount;
            _clientCount[ClientType.DCB] = _key.DCBCount;
            _clientCount[ClientType.IPAD] = _key.IPADCount;
            _clientCount[ClientType.PAD] = _key.PADCount;
            _clientCount[ClientType.HMS] = _key.HMSCount;
        }

        /// <summary>
        /// isEnable is the device's current state, not the target state. A value of 1 moves a
        /// matching enabled device to the disabled list, and -1 moves a matching disabled device to
        /// the enabled list. Any other value, or no match, changes nothing, but the file is still
        /// saved.
        /// </summary>
        public void UpdateDevice(string clientId, ClientType type, int isEnable)
        {
            if (type == 0)
            {
                throw new KeyMessageException("设备类型不能为空");
            }

            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new KeyMessageException("设备号不能为空");
            }
            ReadFile();
            // Both lookups run on the freshly read lists before the lock is taken.
            var e = EnabledDevices.FirstOrDefault(_ => _.ClientId.Equals(clientId, StringComparison.CurrentCultureIgnoreCase)
                                          && _.ClientType == type);
            var d = DisenabledDevices.FirstOrDefault(_ => _.ClientId.Equals(clientId, StringComparison.CurrentCultureIgnoreCase)
                                          && _.ClientType == type);
            lock (sync)
            {
                if (isEnable == 1)
                {

                    if (e != null)
                    {
                        EnabledDevices.Remove(e);
                        ExistClientCount[type] -= 1;
                        e.IsEnabled = -1;
                        DisenabledDevices.Add(e);
                    }
                }
                else if (isEnable == -1)
                {
                    if (d != null)
                    {
                        // Re-enabling respects the quota. For example, with a PAD limit of 3 and 3
                        // PAD devices enabled, this throws before anything is moved or saved.
                        if (ExistClientCount[type] >= _clientCount[type])
                        {

                            throw new KeyMessageException(ClientTypeManage.Instance.DicType[type] + "设备许可数量已超出限制");
                        }
                        DisenabledDevices.Remove(d);
                        ExistClientCount[type] += 1;
                        d.IsEnabled = 1;
                        EnabledDevices.Add(d);
                    }

                }
                SaveFile();
            }

        }

        /// <summary>
        /// Looks up by exact, case-sensitive id in the in-memory list. If there is no match, e is
        /// null and the overload throws its "device cannot be empty" error.
        /// </summary>
        public void RemoveEnableDevice(string clientId,ClientType type)
        {
            ClientInfo e = EnabledDevices.FirstOrDefault(_ => _.ClientId == clientId && _.ClientType == type);
            RemoveEnableDevice(e);
        }
        /// <summary>
        /// 删除安装
        /// </summary>
        /// <param name="device"></param>
        public void RemoveEnableDevice(ClientInfo device,bool delFlag=true)
        {
            if (device == null)
            {
                throw new KeyMessageException("设备不能为空");
            }
            if (device.ClientType == 0)
            {
                throw new KeyMessageException("设备类型不能为空");
            }

            if (string.IsNullOrWhiteSpace(device.ClientId))
            {
                throw new KeyMessageException("设备号不能为空");
            }
            ReadFile();
            lock (sync)
            {
                // The device is found again in the freshly read list, because ReadFile replaced
                // the lists and the passed instance may not be in them.
                var e = EnabledDevices.FirstOrDefault(_ => _.ClientId.Equals(device.ClientId, StringComparison.CurrentCultureIgnoreCase)
                                             && _.ClientType == device.ClientType);
                if (e != null)
                {
                    // With delFlag false the device is demoted to the disabled list; with the
                    // default true it is dropped entirely. The enabled count drops by one either
                    // way.
                    if(!delFlag)
                    {
                        e.IsEnabled = -1;
                        DisenabledDevices.Add(e);
                    }

                        EnabledDevices.Remove(e);
                    ExistClientCount[device.ClientType] -= 1;
                    SaveFile();
                }
            }
        }
        /// <summary>
        /// 删除待审核
        /// </summary>
        public void RemoveDisenabledDevice(ClientInfo device)
        {
            if (device == null)
            {
                throw new KeyMessageException("设备不能为空");
            }
            if (device.ClientType == 0)
            {
                throw new KeyMessageException("设备类型不能为空");
            }

            if (string.IsNullOrWhiteSpace(device.ClientId))
            {
                throw new KeyMessageException("设备号不能为空");
            }
            ReadFile();
            lock (sync)
            {
                // The file is saved only when a matching pending device was actually removed.
                var e = DisenabledDevices.Find(_ => _.ClientId.Equals(device.ClientId, StringComparison.CurrentCultureIgnoreCase) && _.ClientType == device.ClientType);
                if (e != null)
                {
                    DisenabledDevices.Remove(e);
                    SaveFile();
                }
            }
        }
        
        /// <summary>
        /// 保存文件
        /// </summary>
        public void SaveFile()
        {
            // Only ShopId, MerchantId and the two lists are written; ShopKey and ShopName are not
            // stored. The success flag from SerializeToFile is ignored.
            DeviceList list = new DeviceList();
            list.MerchantId = MerchantId;
            list.ShopId = ShopId;
            list.DisenabledDevices = DisenabledDevices;
            list.EnabledDevices = EnabledDevices;
            SerializeToFile(list, Path.Combine(path, CONFIG_FILE));
        }

        /// <summary>
        /// 将对象写入文件
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="fileName">文件名</param>
        /// <returns>是否成功</returns>
        private bool SerializeToFile(object obj, string fileName)
        {
            // FileMode.Create truncates any existing file. Failures are logged and reported as
            // false instead of thrown.
            bool success = false;
            try
            {
                IFormatter formatter = new BinaryFormatter();
                using (Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    formatter.Serialize(stream, obj);
                    stream.Flush();
                }
                success = true;
            }
            catch (Exception ex)
            {
                // 作异常处理
                Logger.Log(ELogType.Error, "终端列表读取出错：" + ex.Message + "\r\n" + ex.StackTrace);
                Logger.Log(ELogType.Error, ex);
            }
            return success;
        }
        /// <summary>
        /// 由文件读取终端列表
        /// </summary>
        public void ReadFile()
        {
            // A missing, unreadable or wrong-typed file resets both lists to empty, so every
            // enabled count becomes 0, while ShopId and MerchantId keep their current values.
            DeviceList list = DescSerialize(Path.Combine(path, CONFIG_FILE));
            if (list ==null)
            {
                EnabledDevices = new List<ClientInfo>();
                DisenabledDevices = new List<ClientInfo>();
                GetExistClientCount();
                return;
            }
            // The saved lists are used as they are; if they were stored as null, the recount is
            // skipped and the previous counts remain.
            EnabledDevices = list.EnabledDevices;
            DisenabledDevices = list.DisenabledDevices;
            ShopId =list.ShopId;
            MerchantId = list.MerchantId;
            GetExistClientCount();
        }

        /// <summary>
        /// 反序列化：从文件读取对象
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public DeviceList DescSerialize(string fileName)
        {
            // Returns null when the file is missing, when deserialization throws, or when the
            // object is not a DeviceList.
            if (!File.Exists(fileName))
            {
                return null;
            }
            DeviceList list = null;
            try
            {
                IFormatter formatter = new BinaryFormatter();
                using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    object obj = formatter.Deserialize(stream);
                    list = obj as DeviceList;
                }
            }
            catch (Exception ex)
            {
                // 作异常处理
                Logger.Log(ELogType.Error, "终端列表读取出错：" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return list;
        }

        /// <summary>
        /// 有效性检测设备数量
        /// </summary>
        /// <returns></returns>
        public bool CheckDevice()
        {
            // For each type whose enabled count exceeds its limit, demotes the excess devices,
            // then saves once if any type was trimmed. It works on the in-memory lists without
            // re-reading the file. It returns true when anything was demoted.
            var flag = false;
            _clientCount.Keys.ToList().ForEach((g) =>
            {
                if(_clientCount[g]<ExistClientCount[g])
                {
                    CheckClientCountWithType(g, _clientCount[g], ExistClientCount[g]);
                    if(!flag)flag = true;
                }
            });
           if(flag)
           {
               SaveFile();
               Logger.Log(ELogType.Info,"许可终端数量超出了许可限制，已自动停用多余设备");
           }
            return flag;
        }

        private void CheckClientCountWithType(ClientType type,int allowCount,int existsCount)
        {
            // Sorts newest LastRequestTime first and takes everything after the first allowCount
            // entries. For example, with a limit of 2 and 5 devices, indices 2 to 4, the three
            // least recent, are disabled, and the count is set to 2. existsCount must not exceed
            // the real number of enabled devices of that type, or GetRange throws.
            var list = EnabledDevices.Where(_ => _.ClientType == type).OrderByDescending(_=>_.LastRequestTime).ToList().GetRange(allowCount,existsCount-allowCount);
           if(list!=null)
           {
               list.ForEach(_ =>
               {
                   EnabledDevices.Remove(_);
                   _.IsEnabled = -1;
                   DisenabledDevices.Add(_);
               });
               ExistClientCount[type] = allowCount;
           }
        }
    }
}
