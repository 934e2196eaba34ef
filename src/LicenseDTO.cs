/*
 * Carries the outcome of a license check back to callers and describes client terminals.
 * LicenseDTO holds the result flag, message, end date and client data. Its remaining-days value is
 * derived once from the end date. ClientTypeManage is one shared instance that labels every
 * ClientType member, and ClientInfo is a data-contract record of one terminal's last request.
 */
using System;
using System.Collections.Generic;


namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// 验证成功之后返回的对象，包含有验证成功的信息
    /// </summary>
    [Serializable]
    public class LicenseDTO
    {
        public string MerchantId { get; set; }
        /// <summary>
        /// 返回的结果是否是成功的
        /// 
        /// 失败的时候，IsSuccess = False
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// 当IsSuccess = False的时候，表示失败的原因
        /// </summary>
        public string PromptMsg { get; set; }
        /// <summary>
        /// -1 marks LicenseDays as not yet computed, and MinValue marks the end date as unset.
        /// </summary>
        private int _licenseDays = -1;
        private DateTime _licenseEndDate = DateTime.MinValue;
        /// <summary>
        /// 许可证到期日期
        /// </summary>
        public DateTime LicenseEndDate
        {
            get
            {
                // For a Play license whose end date has a year before 2000, including the MinValue
                // default, the date is read from the registry and kept, so later reads skip the
                // lookup once it has returned a real date.
                if (_licenseEndDate.Year < 2000 && VersionType == VersionTypeEnum.Play)
                {
                    //从 注册表获取演示版结束日期
                    _licenseEndDate = Util.GetRegEndDate();
                }
                return _licenseEndDate;
            }
            set 
            {
                _licenseEndDate = value;
            }
        }
        public Dictionary<ClientType, int> ClientInfo { get; set; }
        /// <summary>
        /// 剩余天数
        /// </summary>
        public int LicenseDays
        {
            get
            {
                // Computed on first read and then cached for the object's lifetime, using today's
                // date: an end date 10 days from today gives 10. A result of -1 equals the
                // sentinel, so that case is recomputed on every read, and an unset end date
                // returns -1.
                if (_licenseDays == -1 && LicenseEndDate != DateTime.MinValue)
                {
                    TimeSpan sp = LicenseEndDate - DateTime.Today;
                    _licenseDays = sp.Days;
                }
                return _licenseDays;
            }
        }
        public VersionTypeEnum VersionType { get; set;}
        /// <summary>
        /// 已授权的店铺名称
        /// </summary>
        public string ShopName { get; set;}
        /// <summary>
        /// 已授权的客户端信息
        /// </summary>
        public List<ClientInfo> ClientInfos { get; set; }
        /// <summary>
        /// 加密狗加密解密ID,用于验证加密狗
        /// </summary>
        public string EncrptId { get; set; }
        /// <summary>
        /// 注册文件协议版本
        /// </summary>
        public string LicenseVersion { get; set; }
    }

    /// <summary>
    /// Process-wide singleton created by the static initializer; the private constructor stops
    /// other instances.
    /// </summary>
    public class ClientTypeManage
    {
        private static ClientTypeManage _instance = new ClientTypeManage();
        private ClientTypeManage()
        {
        }
        public static ClientTypeManage Instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// Builds a new dictionary on every access, so each read repeats the enum scan.
        /// </summary>
        public Dictionary<ClientType, string> DicType
        {
            get
            { 
                return GetClientTypes();
            }
        }

        public Dictionary<ClientType, string> GetClientTypes()
        {
            Dictionary<ClientType, string> dics = new Dictionary<ClientType, string>();
            Type type = typeof(ClientType);
            var names = Enum.GetNames(type);
            ClientType ct;
            string remark;
            // Walks every ClientType name in declaration order and parses it back to its value.
            // PAD, Site, DCB and HMS get Chinese labels, and any other member uses its own name.
            foreach (var item in names)
            {
                ct = (ClientType)Enum.Parse(type, item);
                remark = string.Empty;
                switch (ct)
                {
                    case ClientType.PAD:
                        remark = "安卓PAD";
                        break;
                    case ClientType.Site:
                        remark = "站点(BM&POS)";
                        break;
                    case ClientType.DCB:
                        remark = "智能点菜宝";
                        break;
                    case ClientType.HMS:
                        remark = "好秘书";
                        break;
                    default:
                        remark = item;
                        break;
                }
                // Add throws on a repeated key, so this relies on each ClientType name having its
                // own numeric value.
                dics.Add(ct, remark);
            }
            return dics;
        }

        public ClientType ChangeValueToClientType(int value)
        {
            ClientType type = ClientType.IPAD;
            // The integer is passed as decimal text, which TryParse reads as a numeric value, so
            // it returns that value cast to ClientType even when no member has it; the out
            // argument replaces the IPAD start value.
            Enum.TryParse<ClientType>(value.ToString(),out type);    
            return type;
        }
    }

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ClientInfo
    {
        /// <summary>
        /// 终端ID
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string ClientId { get;set;} 
        /// <summary>
        /// 终端类型
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ClientType ClientType { get;set;} 
        /// <summary>
        /// 最后请求时间
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime LastRequestTime { get; set; } 
        /// <summary>
        /// 最后请求IP
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string LastRequestIP { get;set; }
        /// <summary>
        /// 是否有效
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int IsEnabled { get; set; } 
    }
}
