/*
 * String constants naming each encryptor kind, holding plain identifiers such as "HASP",
 * "GrandDog" and "SuperDog".
 */
namespace DALLALIN.RMS.LicenseKey
{
    public class EncryptorType
    {
        public const string NONE = "None";

        public const string HASP = "HASP";
        public const string GRAND_DOG = "GrandDog";
        public const string RKEY = "RKey";
        public const string SuperDog = "SuperDog";
        public const string EncrptKey = "EncrptKey";

    }
}
