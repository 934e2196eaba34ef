/*
 * Holds an empty Main entry point and two IVerfy validators for license requests.
 * InputValueValidator checks the client id and type it was given and does not use the dto.
 * CheckShopAndDogAndLicenseValidator judges flags its caller computed, plus the license key's
 * business and chain types, and returns the first failure it finds.
 */
namespace DALLALIN.RMS.LicenseKey
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
        }
    }

    internal class InputValueValidator : IVerfy
    {
        public string ClientId { get; set; }
        public ClientType ClientType { get; set; }
        public EBussinessType BusinessType { get; set; }
        public InputValueValidator()
        { }

        public InputValueValidator(string clientId, ClientType clientType,EBussinessType businessType)
        {
            ClientId = clientId;
            ClientType = clientType;
            BusinessType = businessType;
        }
        public VerfyStatus Verify(LicenseDTO dto)
        {
            // The checks run in order, and the first failure is returned. BusinessType is stored
            // but not checked here.
            VerfyStatus verfy = VerfyStatus.Verfy(() => !string.IsNullOrWhiteSpace(ClientId), "设备id号不能为空");
            if (!verfy.Status)
                return verfy;
            // The allowed range 1 to 5 matches the values of the ClientType enum.
            verfy = VerfyStatus.Verfy(() => (int)ClientType >= 1 && (int)ClientType <= 5, "设备类型错误,clientType只能为1-5, 其中:1- IPAD,2 - 站点数量,3 - PAD,4 - 点菜宝,5 - 好秘书");
            if (!verfy.Status)
                return verfy;

            return verfy;
        }
    }
    internal class CheckShopAndDogAndLicenseValidator : IVerfy
    {
        private bool _isRightLicenseFile;
        private bool _isLicenseOutOfDate;
        private EBussinessType _businessType;
        private LicenseKeys _key;
        public CheckShopAndDogAndLicenseValidator(LicenseKeys key,bool isRightLicenseFile,bool isLicenseOutOfDate,EBussinessType businessType) 
        {
            _key = key;
            _isRightLicenseFile = isRightLicenseFile;
            _isLicenseOutOfDate = isLicenseOutOfDate;
            _businessType = businessType;
        }
        public VerfyStatus Verify(LicenseDTO dto)
        {
            // The label is chosen from VersionType: Play and Test have their own labels, and any
            // other value counts as the full version.
            string version = _key.VersionType == VersionTypeEnum.Play ? "演示版" : _key.VersionType == VersionTypeEnum.Test ? "试用版" : "正式版";
            if (!_isRightLicenseFile)
            {
                // Expiry is reported only when the file is also not right; otherwise a mismatch
                // message is returned.
                if (_isLicenseOutOfDate)
                    return VerfyStatus.Error(version + "已过期！请联系软件供应商洽谈正版软件");

                return VerfyStatus.Error(version + "许可证文件与当前店铺不匹配");
            }
            // EBussinessType.None skips the business-type comparison.
            if (_businessType != EBussinessType.None && _businessType != _key.BusinessType)
            
                return VerfyStatus.Error(string.Format( "许可文件不适合当前授权,许可文件:{0},系统:{1}",BussinessTypes.GetRemark(_key.BusinessType),BussinessTypes.GetRemark(_businessType)));
            // The chain types must be equal, so None matches only None.
            if (LicenseKeyManager.ChainType != _key.KeyChainType)
            
                return VerfyStatus.Error(string.Format("许可文件连锁类型不适合当前授权,许可文件:{0},系统:{1}", EKeyChainTypes.GetRemark(_key.KeyChainType), EKeyChainTypes.GetRemark(LicenseKeyManager.ChainType)));
            return VerfyStatus.Success;
        }
    }
}
