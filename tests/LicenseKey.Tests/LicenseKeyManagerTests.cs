/*
 * Tests LicenseKeyManager.Verify and Replace with no licence file present. Ordinary failures come
 * back as LicenseDTO prompt messages, while a client type out of range throws.
 */
using System;
using System.Linq;
using DALLALIN.RMS.LicenseKey;
using Xunit;

namespace LicenseKey.Tests
{
    public class LicenseKeyManagerTests : LicenseTestBase
    {
        [Fact]
        public void VerifyWithoutLicenceFileRefusesTheDevice()
        {
            LicenseKeyManager manager = LicenseKeyManager.Instance;
            manager.MerchantId = "1001";
            manager.ShopId = "2001";

            // The base class deleted the key file, so the blank trial licence is used and its
            // missing shop id fails the shop check.
            LicenseDTO dto = manager.Verify("ipad-01", 1, "127.0.0.1");

            Assert.False(dto.IsSuccess);
            Assert.Equal("试用版许可证文件不属于当前店铺", dto.PromptMsg);
            Assert.Equal("设备id号不能为空", manager.Verify("", 1, "127.0.0.1").PromptMsg);
            // Types 0 and 6 both throw, so the accepted range is 1 to 5.
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.Verify("ipad-01", 6, "127.0.0.1"));
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.Verify("ipad-01", 0, "127.0.0.1"));
        }

        [Fact]
        public void ReplaceRenamesAnEnabledDeviceInConfigFile()
        {
            DevicesAllowing(1).AddEnableDevice(Ipad("old-ipad"));

            // The arguments are the old id, the new id, the type and the IP; the new id replaces
            // the old one in the saved enabled list.
            LicenseDTO dto = LicenseKeyManager.Instance.Replace("old-ipad", "new-ipad", 1, "127.0.0.1");

            Assert.True(dto.IsSuccess);
            Assert.Equal(new[] { "new-ipad" }, DevicesAllowing(1).EnabledDevices.Select(d => d.ClientId));
        }

        [Fact]
        public void ReplaceRefusesUnknownDeviceEmptyIdAndWrongType()
        {
            DevicesAllowing(1).AddEnableDevice(Ipad("ipad-01"));
            LicenseKeyManager manager = LicenseKeyManager.Instance;

            LicenseDTO unknown = manager.Replace("missing", "new-ipad", 1, "127.0.0.1");
            Assert.False(unknown.IsSuccess);
            Assert.Equal("没有找到要替换的设备", unknown.PromptMsg);
            // A failed replace still returns the current enabled devices in ClientInfos.
            Assert.Equal(new[] { "ipad-01" }, unknown.ClientInfos.Select(d => d.ClientId));

            Assert.Equal("设备id号不能为空", manager.Replace("ipad-01", " ", 1, "127.0.0.1").PromptMsg);
            Assert.Equal("设备类型错误", manager.Replace("ipad-01", "new-ipad", 0, "127.0.0.1").PromptMsg);
            // None of the refused replaces changed the saved list.
            Assert.Equal(new[] { "ipad-01" }, DevicesAllowing(1).EnabledDevices.Select(d => d.ClientId));
        }
    }
}
