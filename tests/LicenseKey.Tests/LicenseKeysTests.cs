/*
 * Tests LicenseKeys.Load with and without a key file or a registry copy of the licence body, and
 * checks the labels ToString writes.
 */
using System.IO;
using DALLALIN.RMS.LicenseKey;
using Xunit;

namespace LicenseKey.Tests
{
    public class LicenseKeysTests : LicenseTestBase
    {
        [Fact]
        public void LoadWithoutFileOrRegistryBodyGivesBlankKey()
        {
            // With no key file and an empty registry body, Load returns a blank key: JL business,
            // no chain, the Test version, zero counts and no shop.
            Util.SetRegLicenseBody("");

            LicenseKeys key = LicenseKeys.Load();

            Assert.Equal(EBussinessType.JL, key.BusinessType);
            Assert.Equal(EKeyChainType.None, key.KeyChainType);
            Assert.Equal(VersionTypeEnum.Test, key.VersionType);
            Assert.Equal(0, key.SiteCount + key.IPADCount + key.PADCount + key.DCBCount + key.HMSCount);
            Assert.Null(key.ShopId);
        }

        [Fact]
        public void LoadRejectsMalformedBodies()
        {
            // A file holding only whitespace is read past, so the registry body is parsed and
            // rejected because it lacks the expected separators.
            File.WriteAllText(KeyFile, "  \r\n");
            Util.SetRegLicenseBody("no separator in this body");
            KeyMessageException fromRegistry = Assert.Throws<KeyMessageException>(() => LicenseKeys.Load());
            Assert.Equal("文件格式不正确或为之前老版本生成的许可文件", fromRegistry.Message);

            // A body with "$" separators that fails to decode gives a different message from a
            // body with no separators.
            File.WriteAllText(KeyFile, "not a licence$xxYYzz$second half");
            KeyMessageException fromFile = Assert.Throws<KeyMessageException>(() => LicenseKeys.Load());
            Assert.Equal("读取文件基础信息的时候出现异常:可能文件已被损坏", fromFile.Message);
            // The failed load left the registry copy as it was.
            Assert.Equal("no separator in this body", Util.GetRegLicenseBody());
        }

        [Fact]
        public void ToStringNamesCountsVersionTypeAndChainType()
        {
            LicenseKeys key = new LicenseKeys() { IPADCount = 3, HMSCount = 2, VersionType = VersionTypeEnum.Normal, KeyChainType = EKeyChainType.RMS };

            string text = key.ToString();

            Assert.Contains("IPAD 3；", text);
            Assert.Contains("好秘书 2；", text);
            Assert.Contains("许可类型:正式版", text);
            Assert.Contains("许可连锁类型:连锁门店", text);
            Assert.Contains("许可类型:试用版", new LicenseKeys().ToString());
            Assert.Contains("许可类型:演示版", new LicenseKeys() { VersionType = VersionTypeEnum.Play }.ToString());
        }
    }
}
