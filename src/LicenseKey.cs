/*
 * Loads a license from a text body of two segments joined by a fixed separator. The first segment
 * is decoded with the "None" encryptor into a string dictionary that fills shop identity, protocol
 * version, encryptor flag, dongle id, chain type and license type. The second segment is decrypted
 * by an encryptor chosen from those values and fills counts, dates and business type. Both
 * segments are Base64 text of BinaryFormatter data, read through a binder that admits only
 * string-dictionary types. A fully read body is checked against the dongle serial and copied to
 * the registry, which Load reads back when the file is absent or blank.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;



namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// 允许许可
    /// </summary>
    [Serializable]
    public class LicenseKeys
    {
        /// <summary>
        /// Separator between the two segments; the body must split into exactly two non-empty parts
        /// around it.
        /// </summary>
        private const string TEXT_SPLIT = "$xxYYzz$";
        /// <summary>
        /// appSettings key that UseDays falls back to when the license gave no day count.
        /// </summary>
        public static readonly string UseDays_Name = "UseDays";
        /// <summary>
        /// Shared by every load in the process: when true, the dongle-serial comparison at the end
        /// of LoadFormStr is skipped.
        /// </summary>
        public static bool IsHandle = false;
        /// <summary>
        /// File name looked up in the application base directory by the parameterless Load.
        /// </summary>
        public const string KEY_FILE_NAME = "LicenseKey.dt";
        #region 属性

        /// <summary>
        /// 店铺ID
        /// </summary>
        public string ShopId { get; set; }
        public string MerchantId { get; set; }
        /// <summary>
        /// 店内Key值，用于传输数据加密
        /// </summary>
        public string ShopKey { get; set; }
        /// <summary>
        /// 店铺编号,由用户自主设置
        /// </summary>
        public string ShopCode { get; set; }
        /// <summary>
        /// 店铺名称
        /// </summary>
        public string ShopName { get; set; }
        /// <summary>
        /// 许可证密码
        /// </summary>
        public string LicensePwd { get; set; }

        /// <summary>
        /// 许可协议文本版本
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// 许可类型：演示版，试用版，正式版
        /// </summary>
        public VersionTypeEnum VersionType { get; set; }

        /// <summary>
        /// 许可的业务类型
        /// </summary>
        public EBussinessType BusinessType { get; set; }
        /// <summary>
        /// 许可的连锁店类型：RMS（连锁门店）、CHM（连锁总部）
        /// </summary>
        public EKeyChainType KeyChainType { get; set; }

        /// <summary>
        /// Together with Version, selects the encryptor for the second segment; the value "None"
        /// also turns off the dongle check.
        /// </summary>
        public string EncryptorFlag { get; set; }

        /// <summary>
        /// Dongle id from the first segment, compared with the encryptor's Serial after a full
        /// load.
        /// </summary>
        public string EncrptId { get; set; }

        /// <summary>
        /// 站点(BM POS)数
        /// </summary>
        public int SiteCount { get; set; }
        /// <summary>
        /// BM 数
        /// </summary>
        public int BMCount { get; set; }
        /// <summary>
        /// POS 数
        /// </summary>
        public int POSCount { get; set; }
        /// <summary>
        /// PAD 数
        /// </summary>
        public int PADCount { get; set; }
        /// <summary>
        /// IPAD 数
        /// </summary>
        public int IPADCount { get; set; }
        /// <summary>
        /// DCB 数
        /// </summary>
        public int DCBCount { get; set; }
        /// <summary>
        /// HMS 数
        /// </summary>
        public int HMSCount { get; set; }
        /// <summary>
        /// 门店数
        /// </summary>
        public int ShopCount { get; set; }

        
        private DateTime _useBeginDate = DateTime.MinValue;
        /// <summary>
        /// 许可开始日
        /// </summary>
        public DateTime UseBeginDate
        {
            get
            {
                // MinValue is the unset sentinel: the first read replaces it with one second
                // before now and keeps that, so a license without a begin date appears to start
                // just before it was first read.
                if (_useBeginDate == DateTime.MinValue)
                {
                    _useBeginDate = DateTime.Now.AddSeconds(-1);
                }
                return _useBeginDate;
            }
            set
            {
                _useBeginDate = value;
            }
        }

        /// <summary>
        /// 许可结束日(作废属性，请使用UseDays属性)
        /// </summary>
        public DateTime UseEndDate { get; set; }
        /// <summary>
        /// 许可证发布日
        /// </summary>
        public DateTime CreateDate { get; set; }
        private DateTime _licenseEndDate = DateTime.MinValue;
        /// <summary>
        /// 许可证到期时间
        /// </summary>
        public DateTime LicenseEndDate 
        {
            get
            {
                // Play licenses always take the registry value, re-read on every access and
                // overwriting anything assigned, including values from the file.
                if (VersionType == VersionTypeEnum.Play)
                {
                    _licenseEndDate = Util.GetRegEndDate();
                }
                return _licenseEndDate;
            }
            set 
            {
                _licenseEndDate = value;
            }
        }

        private int _userDays = int.MinValue;
        /// <summary>
        /// 许可使用天数
        /// </summary>
        public int UseDays
        {
            get
            {
                // int.MinValue means the license gave no day count. Each read then parses the
                // UseDays app setting afresh without caching it, giving 0 when the setting is
                // missing or not a number.
                if (_userDays == int.MinValue)
                {
                    int days = 0;
                    int.TryParse(Util.GetConfigValue(UseDays_Name), out days);
                    return days;
                }
                return _userDays;
            }
            set 
            {
                _userDays = value;
            }
        }

        #endregion

        /// <summary>
        /// Dates start at MinValue so their getters and the loaders can tell unset values apart.
        /// </summary>
        public LicenseKeys()
        {
            //默认创建日为Min
            CreateDate = DateTime.MinValue;
            //默认开始日为Min
            UseBeginDate = DateTime.MinValue;
            //默认结束日为Min
            UseEndDate = DateTime.MinValue;
            LicenseEndDate = DateTime.MinValue;

            BusinessType = EBussinessType.JL;
            KeyChainType = EKeyChainType.None;

        }

        /// <summary>
        /// 加载默认 许可文件
        /// </summary>
        /// <returns></returns>
        public static LicenseKeys Load()
        {
            // Uses the application base directory, so the location does not depend on the working
            // directory.
            string fname = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, KEY_FILE_NAME);
            return Load(fname);
        }

        /// <summary>
        /// 加载 许可文件
        /// </summary>
        /// <param name="bodyStr"></param>
        /// <param name="isOnlyReadFirst">是否只读取首要数据。默认为 否</param>
        /// <returns></returns>
        private static LicenseKeys LoadFormStr(string bodyStr, bool isOnlyReadFirst)
        {
            // The order matters. The first segment must be bound before the second, because its
            // EncryptorFlag and Version pick the decryptor and its VersionType decides whether
            // LicenseEndDate is read from the second segment.
            LicenseKeys licenseKey = new LicenseKeys();
            Dictionary<string, string> dt = null;
            Encryptor encryptor = null;
            string[] strs = bodyStr.Split(new string[] { TEXT_SPLIT }, StringSplitOptions.RemoveEmptyEntries);
            // RemoveEmptyEntries drops empty pieces before the count is checked, so a body with no
            // separator, more than two parts, or an empty side fails here.
            if (strs == null || strs.Length != 2)
            {
                throw new KeyMessageException("文件格式不正确或为之前老版本生成的许可文件");
            }

            //基础数据加载
            LoadFirstData(strs[0], ref licenseKey);
            // With isOnlyReadFirst the second segment is neither decrypted nor bound, and
            // encryptor stays null, which also turns off the dongle check below.
            if (!isOnlyReadFirst)
            {
                //解密并获取序列化对象
                string secenodDataStr = strs[1];

                //1、生成解密类工厂
                encryptor = Encryptor.Create(licenseKey.EncryptorFlag, licenseKey.Version);

                //2、解密第二段数据
                secenodDataStr = encryptor.Decrypt(strs[1]);
                BinaryFormatter binFormatter = new BinaryFormatter();
                // The binder limits deserialization to the types listed in LicenseBodyBinder; any
                // other type in the stream throws SerializationException.
                binFormatter.Binder = new LicenseBodyBinder();
                byte[] objectBody = Convert.FromBase64String(secenodDataStr);
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(objectBody, 0, objectBody.Length);
                    ms.Position = 0;
                    // A root object that is not a Dictionary<string,string> gives null here, and
                    // the key then keeps only its first-segment values.
                    dt = binFormatter.Deserialize(ms) as Dictionary<string, string>;
                }

                //不管文件协议怎么变化，对象序列化 都是不变的
                if (dt != null && dt.Count > 0)
                {
                    BindData(licenseKey, dt);
                }
            }
            // Throws when the dongle check is on, the flag is not "None", a second segment was
            // decrypted, and EncrptId differs from the encryptor's Serial; string.Equals treats
            // two nulls as equal.
            if (!IsHandle && licenseKey != null && licenseKey.EncryptorFlag != "None" && encryptor != null && !string.Equals(licenseKey.EncrptId, encryptor.Serial))
            {
                Logger.Log(ELogType.Wrong, "许可文件和加密狗不匹配");
                throw new KeyMessageException("许可文件和加密狗不匹配,或未插入加密狗");
            }
            Logger.Log(ELogType.Info, "许可信息读取成功\r\n");
            // Only a body that got this far is stored, so the registry copy used by Load's
            // fallback is the last body that passed these checks.
            Util.SetRegLicenseBody(bodyStr);
            return licenseKey;

        }

        /// <summary>
        /// 加载 许可文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="isOnlyReadFirst">是否只读取首要数据。默认为 否</param>
        /// <returns></returns>
        public static LicenseKeys Load(string fileName, bool isOnlyReadFirst)
        {
            // A missing file is not an error: the registry copy is used instead. If that is also
            // absent, the caller gets a default LicenseKeys with MinValue dates and no shop data.
            if (!File.Exists(fileName)) {
                Logger.Log(ELogType.Wrong, "许可文件不存在,尝试从系统中获取许可信息");
                string lincenseBodyStr = Util.GetRegLicenseBody();
                if (string.IsNullOrWhiteSpace(lincenseBodyStr)) {
                    Logger.Log(ELogType.Wrong, "许可文件不存在,且尝试从系统中获取许可信息失败");
                    return new LicenseKeys();
                }
                return LoadFormStr(lincenseBodyStr, isOnlyReadFirst);

            }

            string str = string.Empty;
            // FileShare.ReadWrite lets the file be opened even while another process holds it open
            // for writing.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    str = sr.ReadToEnd();
                }
            }
            // Whitespace-only content is handled the same way as a missing file.
            if (string.IsNullOrWhiteSpace(str))
            {
                Logger.Log(ELogType.Wrong, "许可文件内容为空,尝试从系统中获取许可信息");
                string lincenseBodyStr = Util.GetRegLicenseBody();
                if (string.IsNullOrWhiteSpace(lincenseBodyStr))
                {
                    Logger.Log(ELogType.Wrong, "许可文件内容为空,且尝试从系统中获取许可信息失败");
                    return new LicenseKeys();
                }
                return LoadFormStr(lincenseBodyStr, isOnlyReadFirst);
            }
            return LoadFormStr(str, isOnlyReadFirst);
        }

        /// <summary>
        /// When these keys are present, second-segment shop values overwrite those already taken
        /// from the first segment.
        /// </summary>
        private static void BindShopData(LicenseKeys licenseKey, Dictionary<string, string> dt)
        {
            #region 店铺信息
            if (dt.ContainsKey("ShopId"))
            {
                licenseKey.ShopId = dt["ShopId"];
            }
            if (dt.ContainsKey("MerchantId"))
            {
                licenseKey.MerchantId = dt["MerchantId"];
            }
            if (dt.ContainsKey("ShopCode"))
            {
                licenseKey.ShopCode = dt["ShopCode"];
            }
            #endregion
        }

        private static void BindClientCountData(LicenseKeys licenseKey, Dictionary<string, string> dt)
        {
            #region  可使用的客户端数量
            int tmpClientCount = 0;
            // TryParse writes 0 into tmpClientCount on failure, so a present but non-numeric count
            // sets that property to 0, while an absent or null entry leaves it unchanged.
            if (dt.ContainsKey("POSCount") && dt["POSCount"] != null)
            {
                Int32.TryParse(dt["POSCount"], out tmpClientCount);
                licenseKey.POSCount = tmpClientCount;
            }
            if (dt.ContainsKey("BMCount") && dt["BMCount"] != null)
            {
                Int32.TryParse(dt["BMCount"], out tmpClientCount);
                licenseKey.BMCount = tmpClientCount;
            }

            if (dt.ContainsKey("SiteCount") && dt["SiteCount"] != null)
            {
                Int32.TryParse(dt["SiteCount"], out tmpClientCount);
                licenseKey.SiteCount = tmpClientCount;
            }

            if (dt.ContainsKey("PADCount") && dt["PADCount"] != null)
            {
                Int32.TryParse(dt["PADCount"], out tmpClientCount);
                licenseKey.PADCount = tmpClientCount;
            }
            if (dt.ContainsKey("IPADCount") && dt["IPADCount"] != null)
            {
                Int32.TryParse(dt["IPADCount"], out tmpClientCount);
                licenseKey.IPADCount = tmpClientCount;
            }
            if (dt.ContainsKey("DCBCount") && dt["DCBCount"] != null)
            {
                Int32.TryParse(dt["DCBCount"], out tmpClientCount);
                licenseKey.DCBCount = tmpClientCount;
            }
            if (dt.ContainsKey("HMSCount") && dt["HMSCount"] != null)
            {
                Int32.TryParse(dt["HMSCount"], out tmpClientCount);
                licenseKey.HMSCount = tmpClientCount;
            }
            if (dt.ContainsKey("ShopCount") && dt["ShopCount"] != null)
            {
                Int32.TryParse(dt["ShopCount"], out tmpClientCount);
                licenseKey.ShopCount = tmpClientCount;
            }
            #endregion
        }

        private static void BindDogAndLicenseData(LicenseKeys licenseKey, Dictionary<string, string> dt)
        {
            // A date that fails to parse is stored as MinValue, because TryParse resets the out
            // value; for UseBeginDate that sentinel later becomes the time of first read.
            DateTime tmpDateTime = DateTime.MinValue;

            if (dt.ContainsKey("LicensePwd") && dt["LicensePwd"] != null)
            {
                licenseKey.LicensePwd = dt["LicensePwd"];
            }

            if (dt.ContainsKey("CreateDate") && !String.IsNullOrEmpty(dt["CreateDate"]))
            {
                DateTime.TryParse(dt["CreateDate"],out tmpDateTime);
                licenseKey.CreateDate = tmpDateTime;
            }
            if (dt.ContainsKey("UseBeginDate") && !String.IsNullOrEmpty(dt["UseBeginDate"]))
            {
                DateTime.TryParse(dt["UseBeginDate"], out tmpDateTime);
                licenseKey.UseBeginDate = tmpDateTime;
            }
            
            if (dt.ContainsKey("UseEndDate") && !String.IsNullOrEmpty(dt["UseEndDate"]))
            {
                DateTime.TryParse(dt["UseEndDate"], out tmpDateTime);
                licenseKey.UseEndDate = tmpDateTime;
            }
            //单狗版可能为演练版
            if (licenseKey.VersionType != VersionTypeEnum.Play)
            {
                // Play licenses never take LicenseEndDate from the file, and their getter reads
                // the registry anyway; this relies on VersionType having been set by
                // LoadFirstData.
                if (dt.ContainsKey("LicenseEndDate") && !String.IsNullOrEmpty(dt["LicenseEndDate"]))
                {
                    DateTime.TryParse(dt["LicenseEndDate"], out tmpDateTime);
                    licenseKey.LicenseEndDate = tmpDateTime;
                }
            }
            if (dt.ContainsKey("UseDays") && !String.IsNullOrEmpty(dt["UseDays"]))
            {
                // A present but unparseable UseDays stores 0 rather than the int.MinValue
                // sentinel, so the app-setting fallback is then no longer used.
                int userDays = int.MinValue;
                Int32.TryParse(dt["UseDays"], out userDays);
                licenseKey.UseDays = userDays;
            }

            if (dt.ContainsKey("BusinessType") && !String.IsNullOrEmpty(dt["BusinessType"]))
            {
                int businessType = int.MinValue;
                Int32.TryParse(dt["BusinessType"], out businessType);
                // The number is cast without a range check, and an unparseable value becomes 0.
                licenseKey.BusinessType = (EBussinessType)businessType;
            }
        }


        /// <summary>
        /// 绑定类属性数据
        /// </summary>
        /// <param name="licenseKey">需要绑定的类</param>
        /// <param name="dt">用来获取绑定值得集合</param>
        private static void BindData(LicenseKeys licenseKey, Dictionary<string, string> dt)
        {

            // Runs after LoadFirstData, so any key present in both segments ends with the second
            // segment's value.
            BindShopData(licenseKey, dt);
            BindClientCountData(licenseKey, dt);
            BindDogAndLicenseData(licenseKey, dt);
        }

        /// <summary>
        /// 重载 加载 许可文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static LicenseKeys Load(string fileName)
        {
            return Load(fileName, false);
        }

        /// <summary>
        /// 加载 许可文件 基础数据
        /// </summary>
        /// <param name="firstDataStr"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static void LoadFirstData(string firstDataStr, ref LicenseKeys key)
        {
            Dictionary<string, string> dt = null;
            // Every failure inside is rethrown as a KeyMessageException about damaged base data.
            // This covers a missing required entry, bad Base64 and a type rejected by the binder.
            try
            {
                BinaryFormatter binFormatter = new BinaryFormatter();
                binFormatter.Binder = new LicenseBodyBinder();
                // The first segment always goes through the "None" encryptor, because the flag
                // that picks a real one is only known after this segment is read.
                string str_base64 = Encryptor.Create("None").Decrypt(firstDataStr);
                byte[] objectBody = Convert.FromBase64String(str_base64);//字符串转化为数组
                using (MemoryStream ms = new System.IO.MemoryStream())
                {
                    ms.Write(objectBody, 0, objectBody.Length);
                    ms.Position = 0;
                    dt = binFormatter.Deserialize(ms) as Dictionary<string, string>;
                    ms.Close();
                }
                // An empty or non-dictionary result leaves the key at its constructor defaults
                // without an error.
                if (dt != null && dt.Count > 0 && key != null)
                {
                    // These four entries are required: the indexer throws when one is missing.
                    key.ShopId = dt["ShopId"];
                    key.MerchantId = dt["MerchantId"];
                    key.ShopName = dt["ShopName"];
                    key.ShopKey = dt["ShopKey"];

                    if (dt.ContainsKey("Version"))
                    {
                        key.Version = dt["Version"];
                    }
                    if (dt.ContainsKey("EncryptorFlag"))
                    {
                        key.EncryptorFlag = dt["EncryptorFlag"];
                    }
                    if (dt.ContainsKey("EncrptId"))
                    {
                        key.EncrptId = dt["EncrptId"];
                    }
                    //以下这两个key的状态可能没有
                    if (dt.ContainsKey("ShopCode"))
                    {
                        key.ShopCode = dt["ShopCode"];
                    }
                    if (dt.ContainsKey("KeyChainType"))
                    {
                        int keyChainType = 0;
                        // An unparseable chain type becomes 0 and is cast without a range check.
                        Int32.TryParse(dt["KeyChainType"], out keyChainType);
                        key.KeyChainType = (EKeyChainType)keyChainType;
                    }
                    try
                    {
                        if (dt.ContainsKey("VersionType"))
                        {
                            VersionTypeEnum verType = VersionTypeEnum.Test;
                            // TryParse accepts a member name or a number; on failure it resets the
                            // out argument to the enum's zero value, so Test is not kept.
                            Enum.TryParse<VersionTypeEnum>(dt["VersionType"], out verType);
                            key.VersionType = verType;
                        }
                    }
                    catch
                    {
                        key.VersionType = VersionTypeEnum.Test;
                    }
                }
            }
            catch
            {
                throw new KeyMessageException("读取文件基础信息的时候出现异常:可能文件已被损坏");
            }
        }

        #region 保存许可证文件

        /// <summary>
        /// 保存 许可文件
        /// </summary>
        public void Save()
        {
            Save(AppDomain.CurrentDomain.BaseDirectory, true);
        }

        /// <summary>
        /// 保存 许可文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="flag">true 保存错数据前先删除原文件；false 以追加方式保存</param>
        public void Save(string filePath, bool flag = true)
        {
            Logger.Log(ELogType.Info, "当前版本不适合创建许可文件.");
            return;
            
        }
        #endregion

        public override string ToString()
        {
            StringBuilder sbr = new StringBuilder();
            sbr.AppendFormat("许可证版本号: {0}", Version);
            sbr.AppendLine();
            sbr.AppendFormat("商家ID: {0}", MerchantId);
            sbr.AppendLine();
            sbr.AppendFormat("店铺ID: {0}", ShopId);
            sbr.AppendLine();
            sbr.AppendFormat("店铺Key: {0}", ShopKey);
            sbr.AppendLine();
            sbr.AppendFormat("店铺名称: {0}", ShopName);
            sbr.AppendLine();
            sbr.AppendFormat("店铺编号:{0}", ShopCode);
            sbr.AppendLine();

            // For Play licenses, reading LicenseEndDate here goes to the registry, and an unset
            // UseBeginDate is fixed to the current time by this call.
            sbr.AppendFormat("许可时间: {0} 到 {1}", UseBeginDate.ToString("yyyy-MM-dd"), LicenseEndDate.ToString("yyyy-MM-dd"));
            sbr.AppendLine();

            sbr.AppendLine("终端数量许可: ");
            sbr.AppendFormat("\t站点数(BM&POS) {0}；智能点菜宝 {1}；IPAD {2}；", SiteCount, DCBCount, IPADCount);
            sbr.AppendLine();
            sbr.AppendFormat("\t安卓Pad {0}；好秘书 {1}；门店数: {2}；", PADCount, HMSCount, ShopCount);
            sbr.AppendLine();
            // Any KeyChainType other than None or RMS is shown with the headquarters label below,
            // just as non-Play, non-Test types get the full-version label.
            sbr.AppendFormat("许可类型:{0}", (VersionType == VersionTypeEnum.Play ? "演示版" : (VersionType == VersionTypeEnum.Test ? "试用版" : "正式版")));
            sbr.AppendLine();
            sbr.AppendFormat("许可连锁类型:{0}", (KeyChainType == EKeyChainType.None ? "单店版" : (KeyChainType == EKeyChainType.RMS ? "连锁门店" : "连锁总部")));
            return sbr.ToString();
        }
    }

    /// <summary>
    /// 只允许反序列化许可数据所需的类型
    /// </summary>
    internal sealed class LicenseBodyBinder : SerializationBinder
    {
        /// <summary>
        /// Dictionary&lt;string,string&gt; serializes its comparer, so the default string
        /// comparer's runtime type must be allowed alongside the dictionary, its pairs and string.
        /// </summary>
        private static readonly Type[] AllowedTypes = new Type[]
        {
            typeof(string),
            typeof(Dictionary<string, string>),
            typeof(KeyValuePair<string, string>),
            typeof(KeyValuePair<string, string>[]),
            EqualityComparer<string>.Default.GetType()
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), false);
            // The name is resolved with throwOnError false, so an unknown type yields null and is
            // rejected the same way as a known but unlisted one.
            if (type == null || Array.IndexOf(AllowedTypes, type) < 0)
            {
                throw new SerializationException("许可文件包含不允许的数据类型");
            }
            return type;
        }
    }
}
