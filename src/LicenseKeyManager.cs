/*
 * Process-wide singleton that loads the license, decides whether it fits the current shop, and
 * admits client devices up to the licensed per-type counts. Three flags track the checks: shop
 * match, out of date and key match. ReadLicenseFile and CheckLicense recompute them, and
 * IsRightLicenseFile combines them. The shop check fails until both ShopId and MerchantId are set;
 * setting the second one triggers CheckLicense. Verify runs the validator chain, then finds or
 * registers the device through ClientLicenseManager, and Replace swaps a device id. Once the
 * license is valid, a timer reloads the file every 30 minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Timers;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security;

namespace DALLALIN.RMS.LicenseKey
{
    public class LicenseKeyManager
    {
        private static LicenseKeyManager _instance;
        private string _shopId;
        private string _merchantId;
        private System.Timers.Timer _checkLicenseFileTimer;
        private LicenseKeys _key;

        /// <summary>
        /// Licensed device count per client type, filled from the license during Init. Verify
        /// compares ExistClientCount against it and returns it in each result.
        /// </summary>
        private Dictionary<ClientType, int> _ClientCount;

        /// <summary>
        /// IsRightLicenseFile needs all three flags: shop verified, not out of date, and key
        /// correct.
        /// </summary>
        private bool _isVerifyShop = false;
        private bool _isLicenseOutOfDate = false;
        private bool _isRightKey = false;

        /// <summary>
        /// 加密狗类型
        /// </summary>
        public static EKeyChainType ChainType { get; set; }

        #region 公开接口
        public string ShopId
        {
            get { return _shopId; }
            set
            {
                // Blank values are ignored, so an id cannot be cleared once set. The license is
                // rechecked as soon as both ids are present, whichever one is set last.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _shopId = value;
                    if (!string.IsNullOrWhiteSpace(_merchantId))
                    {
                        CheckLicense();
                    }
                }
            }
        }

        public string MerchantId
        {
            get { return _merchantId; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _merchantId = value;
                    if (!string.IsNullOrWhiteSpace(_shopId))
                    {
                        CheckLicense();
                    }
                }
            }
        }

        /// <summary>
        /// 许可文件正确
        /// </summary>
        public bool IsRightLicenseFile
        {
            get { return _isVerifyShop && !_isLicenseOutOfDate && _isRightKey; }
        }

        /// <summary>
        /// 加密狗正确
        /// </summary>
        public bool IsRightKey
        {
            get { return _isRightKey; }
        }

        public static LicenseKeyManager Instance
        {
            get
            {
                // Double-checked lock on _syncObject, the same object ReadLicenseFile locks while
                // loading.
                if (_instance == null)
                {
                    lock (_syncObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new LicenseKeyManager();
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Loads the license right away. Because no shop ids are set yet, shop verification fails
        /// here and the reload timer is not started.
        /// </summary>
        private LicenseKeyManager()
        {
            Init();
        }
        #endregion

        #region 内部方法
        private void CheckLicense()
        {
            // A missing key triggers one reload attempt. If that still yields nothing, this throws
            // a plain Exception, whereas Verify throws KeyMessageException in the same case.
            if (_key == null)
            {
                Init();
                if (_key == null)
                {
                    Logger.Log(ELogType.Wrong, "许可证不存在或许可文件已损坏");
                    throw new Exception("许可证读取出错");
                }
            }

            // CheckShop already runs the date check on a match. The timer starts only if all three
            // flags pass after these checks.
            CheckShop();
            CheckLicenseOutOfDate();
            CheckKey();

            CreateTimer();
        }

        /// <summary>
        /// 初始化密钥
        /// </summary>
        private void Init()
        {
            // Pessimistic defaults. ReadLicenseFile resets the out-of-date flag to false at once
            // and recomputes the shop flag.
            _isVerifyShop = false;
            _isLicenseOutOfDate = true;

            //读取文件
            ReadLicenseFile();

            // With no license loaded, the count table and the device check are skipped.
            if (_key == null) return;

            CreateTimer();
            // These five entries are the only keys the count table holds; GetClientCount then
            // overwrites them with the licensed numbers.
            _ClientCount = new Dictionary<ClientType, int>();
            _ClientCount.Add(ClientType.Site, 0);
            _ClientCount.Add(ClientType.DCB, 0);
            _ClientCount.Add(ClientType.IPAD, 0);
            _ClientCount.Add(ClientType.PAD, 0);
            _ClientCount.Add(ClientType.HMS, 0);
            GetClientCount();
            ClientLicenseManager.Instance.CheckDevice();
        }

        /// <summary>
        /// 获取设备数量
        /// </summary>
        private void GetClientCount()
        {
            if (_key == null)
            {
                Logger.Log(ELogType.Wrong, "证书读取出错");
                throw new KeyMessageException("证书读取出错");
            }

            _ClientCount[ClientType.Site] = _key.SiteCount;
            _ClientCount[ClientType.DCB] = _key.DCBCount;
            _ClientCount[ClientType.IPAD] = _key.IPADCount;
            _ClientCount[ClientType.PAD] = _key.PADCount;
            _ClientCount[ClientType.HMS] = _key.HMSCount;
        }

        /// <summary>
        /// 创建定时器
        /// </summary>
        private void CreateTimer()
        {
            //许可正确时每30分钟重新读取许可文件
            if (IsRightLicenseFile && _checkLicenseFileTimer == null)
            {
                // 1,800,000 ms is 30 minutes. The null check means at most one timer per instance,
                // and nothing here stops it once started.
                _checkLicenseFileTimer = new System.Timers.Timer(1800000);
                _checkLicenseFileTimer.Elapsed += new ElapsedEventHandler(_checkLicenseFileTimer_Elapsed);
                _checkLicenseFileTimer.Enabled = true;
            }
        }

        private void _checkLicenseFileTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread. ReadLicenseFile locks _syncObject, so a reload
            // does not overlap another load or the singleton's creation.
            ReadLicenseFile();
        }

        /// <summary>
        /// 读取授权文件
        /// </summary>
        public void ReadLicenseFile()
        {
            // Only the out-of-date flag is reset here. The demo check and the date check may set
            // it again, and _isRightKey keeps its last value whenever CheckKey is not reached.
            _isLicenseOutOfDate = false;
            try
            {
                lock (_syncObject)
                {
                    // A null result leaves _key null, which makes the next Verify, Replace or
                    // CheckLicense try Init again.
                    _key = LicenseKeys.Load();
                    if (_key == null)
                    {
                        Logger.Log(ELogType.Wrong, "许可文件不存在或许可文件已损坏");
                        _isVerifyShop = false;
                        return;
                    }

                    #region 检测演示版的时间
                    if (_key.VersionType == VersionTypeEnum.Play)
                    {
                        try
                        {
                            DateTime regDate = Util.GetRegEndDate();
                            // The demo end date is stored through Util. A date before year 2000,
                            // or one later than today plus 11 days minus one second, is reset to
                            // that cap. Example: if today is the 1st, the cap is 23:59:59 on the
                            // 11th.
                            if (regDate.Year < 2000 || regDate > DateTime.Today.AddDays(11).AddSeconds(-1))
                            {
                                Util.SetRegEndDate(DateTime.Today.AddDays(11).AddSeconds(-1));
                            }
                            else if (regDate < DateTime.Now)
                            {
                                Logger.Log(ELogType.Wrong, string.Format("演示已过最大使用期限{0}", regDate.ToString("yyyy-MM-dd HH:mm:ss")));
                                _isLicenseOutOfDate = true;
                                return;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Errors reading or writing the demo date are logged, and the
                            // remaining checks still run.
                            Logger.Log(ELogType.Error, ex);
                        }
                    }
                    #endregion

                    // Each check runs only if the previous one passed: shop, then key, then the
                    // date range.
                    CheckShop();

                    if (_isVerifyShop)
                    {
                        CheckKey();
                        if (_isRightKey)
                        {
                            CheckLicenseOutOfDate();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ELogType.Wrong, ex, "许可证验证失败.");
            }
        }

        /// <summary>
        /// 验证许可文件是否过期
        /// </summary>
        private void CheckLicenseOutOfDate()
        {
            DateTime now = System.DateTime.Now;
            // The valid window includes both ends, CreateDate through LicenseEndDate. This method
            // can only set the flag to true; ReadLicenseFile is what clears it.
            if (now < _key.CreateDate || now > _key.LicenseEndDate)
            {
                Logger.Log(
                    ELogType.Wrong
                    , string.Format("当前时间{0}不在许可期限内{1} 到 {2}"
                        , now.ToString("yyyy-MM-dd HH:mm:ss")
                        , _key.CreateDate.ToString("yyyy-MM-dd HH:mm:ss")
                        , _key.LicenseEndDate.ToString("yyyy-MM-dd HH:mm:ss"))
                        );
                _isLicenseOutOfDate = true;
            }
        }

        /// <summary>
        /// 检查加密狗或秘钥
        /// </summary>
        private void CheckKey()
        {
            try
            {
                // Starts by assuming the key is correct and clears the flag only on a serial
                // mismatch. Demo versions, a blank EncrptId and the "None" flag all pass, and an
                // exception while reading the serial is logged but leaves the flag true.
                _isRightKey = true;
                if (_key.VersionType == default(VersionTypeEnum) || _key.VersionType == VersionTypeEnum.Normal)
                {
                    Encryptor encryptor = Encryptor.Create(_key.EncryptorFlag);
                    if (!string.IsNullOrWhiteSpace(_key.EncrptId) && _key.EncryptorFlag != "None")
                    {
                        if (_key.EncrptId != encryptor.Serial)
                        {
                            _isRightKey = false;
                            Logger.Log(ELogType.Wrong, "许可文件与加密狗不匹配");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ELogType.Wrong, ex, "读取加密狗信息出错.");
            }
        }

        /// <summary>
        /// 检查所属店铺
        /// </summary>
        protected void CheckShop()
        {
            try
            {
                // Cleared first so that every early return below leaves the shop unverified.
                _isVerifyShop = false;

                //for 管控 设置MerchantId,ShopId
                if (string.IsNullOrWhiteSpace(_shopId) || string.IsNullOrWhiteSpace(_merchantId))
                {
                    Logger.Log(ELogType.Info, "店铺信息未初始化");
                    return;
                }

                #region 检查文件是否存在

                if (_key == null || string.IsNullOrWhiteSpace(_key.ShopId) || string.IsNullOrWhiteSpace(_key.MerchantId))
                {
                    Logger.Log(ELogType.Wrong, "许可文件不存在,或者许可文件已损坏.");
                    return;
                }
                #endregion

                #region 检查许可文件是否属于当前店铺
                // Both ids must match, ignoring case under the current culture; a match also runs
                // the date-range check.
                if (MerchantId.Equals(_key.MerchantId, System.StringComparison.CurrentCultureIgnoreCase) &&
                    ShopId.Equals(_key.ShopId, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    _isVerifyShop = true;
                    CheckLicenseOutOfDate();
                }
                else
                {
                    Logger.Log(ELogType.Wrong, string.Format("许可文件不属于当前店铺,许可文件[ShopId:{0},MerchantId:{1}],当前店铺[ShopId:{2},MerchantId:{3}]", _key.ShopId, _key.MerchantId, _shopId, _merchantId));
                }
                #endregion
            }
            catch (Exception ex)
            {
                Logger.Log(ELogType.Wrong, ex, "检查店铺信息出错.");
            }
        }

        /// <summary>
        /// 验证许可文件有效性
        /// </summary>
        public LicenseDTO Verify(string clientId, int clientType, string IP)
        {
            return Verify(clientId, clientType, IP, 0);
        }

        public LicenseDTO Verify(string clientId, int clientType, string IP, int businessType)
        {
            // Only types 1 to 5 are accepted. businessType is cast to EBussinessType without any
            // range check.
            if (clientType < 1 || clientType > 5)
            {
                throw new ArgumentOutOfRangeException("clientType", "clientType只能为1-5, 其中:1- IPAD,2 - 站点数量,3 - PAD,4 - 点菜宝,5 - 好秘书");
            }
            return Verify(clientId, (ClientType)clientType, IP, (EBussinessType)businessType);
        }

        public LicenseDTO Verify(string clientId, ClientType type, string IP)
        {
            // This overload defaults the business type to JL; the int overload without it passes 0
            // cast to the enum.
            return Verify(clientId, type, IP, EBussinessType.JL);
        }

        public LicenseDTO Verify(string clientId, ClientType type, string IP, EBussinessType businessType)
        {
            if (_key == null)
            {
                Init();
                if (_key == null)
                {
                    Logger.Log(ELogType.Wrong, "许可证读取出错");
                    throw new KeyMessageException("许可证读取出错");
                }
            }

            #region 合法性检查
            // Validator is a shared singleton, so every call clears its list and adds the checks
            // again. The chain stops at the first failing check, and that check's message becomes
            // PromptMsg.
            Validator checker = Validator.Instance;
            checker.Clear();
            checker.Add(new InputValueValidator(clientId, type, businessType));
            checker.Add(new VersionTypeAndEndDateValidator(_key, _isVerifyShop));
            checker.Add(new CheckShopAndDogAndLicenseValidator(_key, IsRightLicenseFile, _isLicenseOutOfDate, businessType));

            // The result carries the license and shop details even when validation fails.
            // IsSuccess stays false until the end.
            LicenseDTO dto = new LicenseDTO()
            {
                ClientInfo = _ClientCount,
                ShopName = _key.ShopName,
                IsSuccess = false,
                LicenseVersion = _key.Version,
                MerchantId = _key.MerchantId,
                EncrptId = _key.EncrptId,
                VersionType = _key.VersionType

            };

            VerfyStatus status = checker.Verify(dto);
            if (!status.Status)
            {
                dto.PromptMsg = status.ErrMsg;
                dto.IsSuccess = false;
                return dto;
            }
            #endregion

            ClientLicenseManager.Instance.ReadFile();
            // clientId may hold several ids separated by commas or newlines, and the first one
            // found among enabled devices of the same type wins. Matching uses Contains, so an id
            // that is part of a stored id also matches. Example: "A1,B2" matches an enabled device
            // whose stored id contains "B2" when none contains "A1".
            string[] devices = clientId.Split(new char[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            ClientInfo client = null;

            if (devices == null || devices.Length == 0)
            {
                dto.PromptMsg = "设备id为空";
                dto.IsSuccess = false;
                return dto;
            }

            foreach (string tempClientId in devices)
            {
                client = ClientLicenseManager.Instance.EnabledDevices.FirstOrDefault(t => t.ClientId.Contains(tempClientId) && t.ClientType == type);
                if (client != null)
                {
                    break;
                }
            }

            string msg = string.Empty;
            bool isNew = false;
            bool success = false;
            if (client != null)
            {
                success = true;
            }
            else
            {
                // The pending-device lookup and a new device record both use the whole clientId
                // string, not the split parts.
                client = ClientLicenseManager.Instance.DisenabledDevices.FirstOrDefault(g => g.ClientId.Contains(clientId) && g.ClientType == type);
                if (client == null)
                {
                    isNew = true;
                    client = new ClientInfo();
                    client.ClientId = clientId;
                    client.ClientType = type;
                }
                else
                {
                    msg = "设备[" + clientId + "]已在待审核列表，请使用许可证工具审核";
                    Logger.Log(ELogType.Wrong, msg);
                    dto.PromptMsg = msg;
                    success = false;
                }
            }

            // The request IP and time are stamped on whichever record was found or created.
            client.LastRequestIP = IP;
            client.LastRequestTime = DateTime.Now;

            if (isNew)
            {
                // Example: if 3 PADs are licensed and 3 are already registered, a new PAD is
                // refused, and the enabled PAD list is returned to show what occupies the slots.
                if (ClientLicenseManager.Instance.ExistClientCount[client.ClientType] >= _ClientCount[client.ClientType])
                {
                    dto.ClientInfos = ClientLicenseManager.Instance.EnabledDevices.FindAll(g => g.ClientType == type);
                    msg = "终端设备已超出许可数量";
                    dto.PromptMsg = msg;
                    success = false;
                }
                else
                {
                    ClientLicenseManager.Instance.AddEnableDevice(client);
                    success = true;
                }
            }
            else
            {
                // Known and pending devices are saved here so their updated IP and time persist; a
                // refused new device is not saved.
                ClientLicenseManager.Instance.SaveFile();
            }

            dto.IsSuccess = success;
            return dto;
        }
        #endregion

        /// <summary>
        /// 设备码或门户号替换上报
        /// </summary>
        public LicenseDTO Replace(string oldClientId, string clientId, int clientType, string IP)
        {
            // Unlike Verify, Replace does not run the validator chain or consult the shop, key and
            // date flags; it checks only its inputs before rewriting the id.
            if (_key == null)
            {
                Init();
                if (_key == null)
                {
                    Logger.Log(ELogType.Wrong, "许可证读取出错");
                    throw new KeyMessageException("许可证读取出错");
                }
            }
            LicenseDTO dto = new LicenseDTO()
            {
                ClientInfo = _ClientCount,
                ShopName = _key.ShopName,
                IsSuccess = false,
                LicenseVersion = _key.Version,
                MerchantId = _key.MerchantId,
                EncrptId = _key.EncrptId,
                VersionType = _key.VersionType
            };

            #region 数据合法性检查
            string msg = string.Empty;
            // Input errors are returned as a message with IsSuccess false instead of being thrown,
            // unlike Verify's type check.
            if (string.IsNullOrWhiteSpace(clientId))
            {
                msg = "设备id号不能为空";
                dto.PromptMsg = msg;
                return dto;
            }

            if (clientType < 1 || clientType > 5)
            {
                msg = "设备类型错误";
                dto.PromptMsg = msg;
                return dto;
            }
            #endregion

            #region 获取许可文件结束时间
            // For demo licenses, the reported end date is the stored demo date from Util;
            // otherwise it is the license's own end date.
            if (_key.VersionType == VersionTypeEnum.Play)
            {
                DateTime regDate = Util.GetRegEndDate();
                dto.LicenseEndDate = regDate;
            }
            else
            {
                dto.LicenseEndDate = _key.LicenseEndDate;
            }

            #endregion

            ClientLicenseManager.Instance.ReadFile();
            ClientType type = (ClientType)clientType;

            if (ClientLicenseManager.Instance.EnabledDevices == null)
            {
                msg = "没有找到要替换的设备";
                dto.PromptMsg = msg;
                dto.IsSuccess = false;
                return dto;
            }

            // The old id must match exactly here, unlike the substring match in Verify. The record
            // is updated in place, and then the file is saved.
            ClientInfo client = ClientLicenseManager.Instance.EnabledDevices.Find(g => g.ClientType == type && oldClientId == g.ClientId);
            if (client != null)
            {
                client.ClientId = clientId;
                client.LastRequestIP = IP;
                client.LastRequestTime = DateTime.Now;
                dto.IsSuccess = true;
                ClientLicenseManager.Instance.SaveFile();
            }
            else
            {
                msg = "没有找到要替换的设备";
                dto.PromptMsg = msg;
                dto.ClientInfos = ClientLicenseManager.Instance.EnabledDevices.FindAll(g => g.ClientType == type);
                dto.IsSuccess = false;
            }
            return dto;
        }

        /// <summary>
        /// Shared by singleton creation and ReadLicenseFile. As a static field initialiser, it runs
        /// before Instance is first read even though it is declared last.
        /// </summary>
        private static object _syncObject = new object();
    }
}
