/*
 * Tests for the encryptors: DES round trips, key dependence on the licence version, rejection of
 * text that is not ciphertext, the flag-to-class mapping in Encryptor.Create, and how the dongle
 * encryptors fail when no dongle answers.
 */
using System;
using DALLALIN.RMS.LicenseKey;
using DALLALIN.RMS.LicenseKey.Encryptors;
using Xunit;

namespace LicenseKey.Tests
{
    public class EncryptorTests
    {
        [Fact]
        public void DesEncryptorRoundTrips()
        {
            DESEncryptor plain = new DESEncryptor();
            // Create with the NONE flag and a version string returns a DESEncryptor carrying that
            // version.
            DESEncryptor version211 = (DESEncryptor)Encryptor.Create(EncryptorType.NONE, "2.1.1");

            Assert.Equal("店铺 shop-01", plain.Decrypt(plain.Encrypt("店铺 shop-01")));
            Assert.Equal("店铺 shop-01", version211.Decrypt(version211.Encrypt("店铺 shop-01")));
            // The same text gives different ciphertext under the two instances, so the licence
            // version takes part in the key.
            Assert.NotEqual(plain.Encrypt("店铺 shop-01"), version211.Encrypt("店铺 shop-01"));
            Assert.Equal("hello", plain.Decrypt(plain.Encrypt("hello", ""), ""));
        }

        [Fact]
        public void DecryptRejectsTextThatEncryptDidNotMake()
        {
            DESEncryptor encryptor = new DESEncryptor();

            // Text that is not Base64 fails with the tamper message as a KeyMessageException and
            // not as a raw decoding error.
            Assert.Equal("许可解密失败,可能许可文件已被篡改或已损坏", Assert.Throws<KeyMessageException>(() => encryptor.Decrypt("not base64!")).Message);
        }

        [Fact]
        public void CreateMapsEachFlag()
        {
            // A null or empty flag selects HaspEncryptor, while an unknown flag or no argument at
            // all falls back to DESEncryptor.
            Assert.IsType<HaspEncryptor>(Encryptor.Create(null));
            Assert.IsType<HaspEncryptor>(Encryptor.Create(""));
            Assert.IsType<HaspEncryptor>(Encryptor.Create(EncryptorType.HASP));
            Assert.IsType<GrandDogEncryptor>(Encryptor.Create(EncryptorType.GRAND_DOG));
            Assert.IsType<RKeyEncryptor>(Encryptor.Create(EncryptorType.RKEY));
            Assert.IsType<SuperDogEncryptor>(Encryptor.Create(EncryptorType.SuperDog));
            Assert.IsType<DESEncryptor>(Encryptor.Create(EncryptorType.NONE));
            Assert.IsType<DESEncryptor>(Encryptor.Create(EncryptorType.EncrptKey));
            Assert.IsType<DESEncryptor>(Encryptor.Create("unknown"));
            Assert.IsType<DESEncryptor>(Encryptor.Create());
            Assert.Equal("2.1.1", Encryptor.Create(EncryptorType.RKEY, "2.1.1").LicenseVersion);
            // A version made of whitespace is stored as null.
            Assert.Null(Encryptor.Create(EncryptorType.RKEY, " ").LicenseVersion);
        }

        [Fact]
        public void DongleEncryptorsFailWithoutDongle()
        {
            KeyMessageException keyPwd = Assert.Throws<KeyMessageException>(() => new SuperDogEncryptor().Encrypt("hello"));
            Assert.Contains("请插入加密狗", keyPwd.Message);
            Assert.Throws<KeyMessageException>(() => new RKeyEncryptor().Serial);

            // Assert.Throws needs the exact type, so HaspEncryptor throws a plain Exception. Here
            // Hasp.Login returns HaspNotFound, so both directions stop at the login.
            Assert.Equal("加密狗登录失败", Assert.Throws<Exception>(() => new HaspEncryptor().Encrypt("hello")).Message);
            Assert.Equal("加密狗登录失败", Assert.Throws<Exception>(() => new HaspEncryptor().Decrypt("hello")).Message);
        }
    }
}
