namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// Field names used in the license file, grouped by topic. The string values are the lookup
    /// keys, so changing a value stops existing files matching.
    /// </summary>
    public class LicenseKeyConsts
    {
        /// <summary>
        /// Keys for the shop identity the license is bound to.
        /// </summary>
        public class ShopKeys
        {
            /// <summary>
            /// 店铺Id
            /// </summary>
            public const string ShopId = "ShopId";
            
            /// <summary>
            /// 品牌Id
            /// </summary>
            public const string MerchantId = "MerchantId";

            /// <summary>
            /// 店铺名字
            /// </summary>
            public const string ShopName = "ShopName";

            /// <summary>
            /// 密钥
            /// </summary>
            public const string ShopKey = "ShopKey";  

            /// <summary>
            /// 店铺编码
            /// </summary>
            public const string ShopCode = "ShopCode";
        }

        /// <summary>
        /// 许可证和加密狗信息Keys
        /// </summary>
        public class DogAndLicenseInfoKeys
        {
             /// <summary>
            /// 许可文件密码
            /// </summary>
             public const string LicensePwd = "LicensePwd";
             
            /// <summary>
            /// 创建日期
            /// </summary>
            public const string CreateDate = "CreateDate";

            /// <summary>
            /// 使用开始日期
            /// </summary>
            public const string UseBeginDate = "UseBeginDate";

            /// <summary>
            /// 使用结束日期
            /// </summary>
            public const string UseEndDate = "UseEndDate";


            /// <summary>
            /// 许可证结束日期
            /// </summary>
            public const string LicenseEndDate = "LicenseEndDate";

            /// <summary>
            /// 制授权天数
            /// </summary>
            public const string UseDays = "UseDays";
            

            /// <summary>
            /// 业务类型
            /// </summary>
            public const string BusinessType = "BusinessType";

            /// <summary>
            /// 使用的组件版本
            /// </summary>
            public const string Version = "Version";
            
            /// <summary>
            /// 使用加密狗标识
            /// 可选值: None,RKey,Hasp
            /// </summary>
            public const string EncryptorFlag = "EncryptorFlag";

            /// <summary>
            /// 使用加密狗Id
            /// </summary>
            public const string EncrptId = "EncrptId";

            /// <summary>
            /// 版本类型
            /// 可选值: Normal - 正式,Play - 演示
            /// </summary>
            public const string VersionType = "VersionType";

            /// <summary>
            /// Field name for the key-chain type; like the other keys, its value equals its name.
            /// </summary>
            public const string KeyChainType = "KeyChainType";
         
        }

        /// <summary>
        /// POS机,站点机,pad端等设备数量Keys
        /// </summary>
        public class ClientCountKeys
        {
            /// <summary>
            /// POS机数量
            /// </summary>
            public const string POSCount = "POSCount";

            /// <summary>
            /// 后台机数量
            /// </summary>
            public const string BMCount = "BMCount";

            /// <summary>
            /// 站点数量
            /// </summary>
            public const string SiteCount = "SiteCount";

            /// <summary>
            /// PAD终端数量
            /// </summary>
            public const string PADCount = "PADCount";

            /// <summary>
            /// IPAD终端数量
            /// </summary>
            public const string IPADCount = "IPADCount";

            /// <summary>
            /// 点菜宝终端数量
            /// </summary>
            public const string DCBCount = "DCBCount";

            /// <summary>
            /// 好秘书数量
            /// </summary>
            public const string HMSCount = "HMSCount";

            /// <summary>
            /// 分店数量
            /// </summary>
            public const string ShopCount = "ShopCount";
        }

        /// <summary>
        /// 版本
        /// </summary>
        public class LicenseVersion
        {
            /// <summary>
            /// Recognised license file versions. "2.1.1" is the one that makes the encryptors wrap
            /// the key.
            /// </summary>
            public static string[] LicenseVersions = { "1.9.2", "1.4.1", "2.1.1" };
        }

    }
}
