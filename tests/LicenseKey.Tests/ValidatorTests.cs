/*
 * Tests the validator chain and the validators behind it. Validator.Instance runs the added checks
 * in order and stops at the first failure. VersionTypeAndEndDateValidator checks the shop flag
 * before expiry and copies the end date onto the DTO. CheckShopAndDogAndLicenseValidator compares
 * the shop, the business type and the chain type against the licence.
 */
using System;
using DALLALIN.RMS.LicenseKey;
using Xunit;

namespace LicenseKey.Tests
{
    public class ValidatorTests : LicenseTestBase
    {
        private static LicenseKeys Normal(DateTime endDate)
        {
            return new LicenseKeys() { VersionType = VersionTypeEnum.Normal, LicenseEndDate = endDate };
        }

        [Fact]
        public void ChainStopsAtTheFirstFailure()
        {
            // The chain is a shared singleton, so it is cleared before each setup to drop
            // validators left by earlier runs.
            Validator checker = Validator.Instance;
            checker.Clear();
            checker.Add(new InputValueValidator("ipad-01", 0, EBussinessType.JL));
            checker.Add(new VersionTypeAndEndDateValidator(null, true));

            // Type 0 fails in the first validator, so the second one, which would fail on a null
            // key, never runs.
            Assert.StartsWith("设备类型错误", checker.Verify(new LicenseDTO()).ErrMsg);

            checker.Clear();
            checker.Add(new InputValueValidator("ipad-01", ClientType.IPAD, EBussinessType.JL));
            checker.Add(new VersionTypeAndEndDateValidator(null, true));
            Assert.Equal("许可文件不存在或已损坏", checker.Verify(new LicenseDTO()).ErrMsg);
        }

        [Fact]
        public void VersionTypeAndEndDateChecksShopThenExpiry()
        {
            DateTime past = DateTime.Today.AddDays(-1);
            DateTime future = DateTime.Today.AddDays(2);
            LicenseDTO expired = new LicenseDTO();
            LicenseDTO inDate = new LicenseDTO();

            // A false shop flag fails even though the end date is two days ahead, so the shop is
            // checked first.
            Assert.Equal("正式版许可证文件不属于当前店铺", new VersionTypeAndEndDateValidator(Normal(future), false).Verify(new LicenseDTO()).ErrMsg);
            Assert.Equal("正式版已过期！请联系软件供应商洽谈正版软件", new VersionTypeAndEndDateValidator(Normal(past), true).Verify(expired).ErrMsg);
            // The end date reaches the DTO even when the check fails.
            Assert.Equal(past, expired.LicenseEndDate);
            Assert.True(new VersionTypeAndEndDateValidator(Normal(future), true).Verify(inDate).Status);
            Assert.Equal(future, inDate.LicenseEndDate);
        }

        [Fact]
        public void PlayKeyTakesItsEndDateFromRegistry()
        {
            LicenseKeys play = new LicenseKeys() { VersionType = VersionTypeEnum.Play };
            LicenseDTO dto = new LicenseDTO();

            Util.SetRegEndDate(DateTime.Today.AddDays(-1));
            // A Play key ignores its own end date and takes the registry date, so a date of
            // yesterday fails as an expired demo.
            Assert.Equal("演示版已过期！请联系软件供应商洽谈正版软件", new VersionTypeAndEndDateValidator(play, true).Verify(new LicenseDTO()).ErrMsg);

            Util.SetRegEndDate(DateTime.Today.AddDays(4));
            Assert.True(new VersionTypeAndEndDateValidator(play, true).Verify(dto).Status);
            Assert.Equal(DateTime.Today.AddDays(4), dto.LicenseEndDate);
        }

        [Fact]
        public void ShopDogAndLicenceMustMatch()
        {
            LicenseKeys key = Normal(DateTime.Today.AddDays(2));
            LicenseKeys rms = new LicenseKeys() { KeyChainType = EKeyChainType.RMS };
            LicenseDTO dto = new LicenseDTO();

            // With the third argument true, this check fails with the expiry message even though
            // the end date is two days ahead.
            Assert.Equal("正式版已过期！请联系软件供应商洽谈正版软件", new CheckShopAndDogAndLicenseValidator(key, false, true, EBussinessType.JL).Verify(dto).ErrMsg);
            Assert.Equal("正式版许可证文件与当前店铺不匹配", new CheckShopAndDogAndLicenseValidator(key, false, false, EBussinessType.JL).Verify(dto).ErrMsg);
            // The message names both business labels; a KC system against a JL licence fails.
            Assert.Equal("许可文件不适合当前授权,许可文件:酒楼,系统:快餐", new CheckShopAndDogAndLicenseValidator(key, true, false, EBussinessType.KC).Verify(dto).ErrMsg);
            Assert.Equal("许可文件连锁类型不适合当前授权,许可文件:连锁门店,系统:单店版", new CheckShopAndDogAndLicenseValidator(rms, true, false, EBussinessType.None).Verify(dto).ErrMsg);
            // A system business type of None passes, as does a matching JL.
            Assert.True(new CheckShopAndDogAndLicenseValidator(key, true, false, EBussinessType.None).Verify(dto).Status);
            Assert.True(new CheckShopAndDogAndLicenseValidator(key, true, false, EBussinessType.JL).Verify(dto).Status);
        }
    }
}
