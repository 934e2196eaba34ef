/*
 * Checks a loaded license in three steps and stops at the first failing one: the key must exist,
 * the caller's shop match must be true, and the end date must not have passed. Along the way it
 * copies the end date it used into the result DTO.
 */
using System;


namespace DALLALIN.RMS.LicenseKey
{
    /// <summary>
    /// 验证版本类型
    /// </summary>
    class VersionTypeAndEndDateValidator : IVerfy
    {
        private LicenseKeys _key;
        private bool _isVerifyShop;
        public VersionTypeAndEndDateValidator(LicenseKeys key, bool isVerifyShop)
        {
            _key = key;
            _isVerifyShop = isVerifyShop;
        }

        public VerfyStatus Verify(LicenseDTO dto)
        {
            VerfyStatus status = VerfyStatus.Verfy(delegate()
            {
                return _key != null;
            }, "许可文件不存在或已损坏");
            if (!status.Status)
            {
                //如果许可文件损坏，直接退出
                return status;
            }
            // Any VersionType other than Play or Test is labelled as the full version.
            string versionTypeString = VersionTypeEnum.Play == _key.VersionType ? "演示版" : (_key.VersionType == VersionTypeEnum.Test ? "试用版" : "正式版");
            status = VerfyStatus.Verfy(delegate()
            {
                // The shop match is not computed here; the flag given to the constructor is the
                // answer.
                return _isVerifyShop;
            }, versionTypeString+"许可证文件不属于当前店铺");
            if (!status.Status)
            {
                //如果许可文件和店铺不匹配，直接退出
                return status;
            }

            DateTime endDate = DateTime.Now;
            // Play licenses take the registry demo end date, and other types take the date loaded
            // from the license.
            if (_key.VersionType == VersionTypeEnum.Play)
            {
                endDate = Util.GetRegEndDate();
            }
            else
            {
                endDate = _key.LicenseEndDate;
            }
             
            // Set before the expiry test, so the DTO carries the end date even when the check
            // fails.
            dto.LicenseEndDate = endDate;
            status = VerfyStatus.Verfy(delegate()
            {
                // Compared with the current time, not the date: an end date with no time part
                // expires at the start of that day, and an unset MinValue date always fails.
                return endDate >= DateTime.Now;
            }, versionTypeString + "已过期！请联系软件供应商洽谈正版软件");
            if (!status.Status)
            {
                //如果许可文件已经过期，直接退出
                Logger.Log(ELogType.Wrong,
                    string.Format(versionTypeString + "许可证已过最大使用期限{0}", endDate.ToString("yyyy-MM-dd HH:mm:ss")));
                return status;
            }
            
            return status;
        }

        
    }
}
