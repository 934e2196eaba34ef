using System;
using System.Collections.Generic;

namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// 客户端终端管理数据
    /// </summary>
    [Serializable]
    public class DeviceList
    {
        /// <summary>
        /// 店铺Id
        /// </summary>
        public string ShopId { set; get; }
        /// <summary>
        /// 商户Id
        /// </summary>
        public string MerchantId { set; get; }
        /// <summary>
        /// 店铺编码
        /// </summary>
        public string ShopKey { set; get; }
        /// <summary>
        /// 店铺名字
        /// </summary>
        public string ShopName
        {
            // SaveFile sets neither this nor ShopKey, so both stay null in the file.
            // BinaryFormatter stores member names, so renaming members breaks reading existing
            // files.
            set;get;
        }
        /// <summary>
        /// 启用的设备
        /// </summary>
        public List<ClientInfo> EnabledDevices { get; set; }
        /// <summary>
        /// 禁用的
        /// </summary>
        public List<ClientInfo> DisenabledDevices { get; set; }
    }
}
