/*
 * Tests the registry round trip for the licence body and the demo end date, the rule that Play
 * licences read their end date from the registry, the whole-day count in LicenseDays, and the
 * daily error log file.
 */
using System;
using System.IO;
using DALLALIN.RMS.LicenseKey;
using Xunit;

namespace LicenseKey.Tests
{
    public class UtilAndLoggerTests : LicenseTestBase
    {
        [Fact]
        public void RegistryKeepsLicenceBodyAndDemoEndDate()
        {
            // Hours and minutes are added so the round trip is shown to keep the time of day as
            // well as the date.
            DateTime endDate = DateTime.Today.AddDays(5).AddHours(13).AddMinutes(7);

            Util.SetRegLicenseBody("licence body copy");
            Util.SetRegEndDate(endDate);

            Assert.Equal("licence body copy", Util.GetRegLicenseBody());
            Assert.Equal(endDate, Util.GetRegEndDate());
        }

        [Fact]
        public void PlayLicenceTakesItsEndDateFromRegistry()
        {
            DateTime endDate = DateTime.Today.AddDays(3);
            Util.SetRegEndDate(endDate);

            // The 30-day end date set here is overridden: for Play, both types return the registry
            // date.
            LicenseKeys key = new LicenseKeys() { VersionType = VersionTypeEnum.Play, LicenseEndDate = DateTime.Today.AddDays(30) };
            LicenseDTO dto = new LicenseDTO() { VersionType = VersionTypeEnum.Play };

            Assert.Equal(endDate, key.LicenseEndDate);
            Assert.Equal(endDate, dto.LicenseEndDate);
            Assert.Equal(3, dto.LicenseDays);
        }

        [Fact]
        public void LicenseDaysCountsWholeDaysToTheEndDate()
        {
            // Seven days and eighteen hours ahead counts as 7, so the partial day is dropped. With
            // no end date set, the value is -1.
            Assert.Equal(7, new LicenseDTO() { LicenseEndDate = DateTime.Today.AddDays(7).AddHours(18) }.LicenseDays);
            Assert.Equal(-1, new LicenseDTO().LicenseDays);
        }

        [Fact]
        public void LogWritesMessageAndExceptionToTodaysFile()
        {
            // The file name is today's date as yyyy_MM_dd plus _Error.txt, under Log/LicenseKey in
            // the program folder.
            string file = Path.Combine(Folder, "Log", "LicenseKey", DateTime.Today.ToString("yyyy_MM_dd") + "_Error.txt");

            Logger.Log(ELogType.Error, new InvalidOperationException("dongle gone"), "license check message");

            string text = File.ReadAllText(file);
            Assert.Contains("日志类型:Error", text);
            Assert.Contains("license check message", text);
            Assert.Contains("dongle gone", text);
        }
    }
}
