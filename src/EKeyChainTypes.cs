/*
 * Extension method that turns a chain type into its Chinese label: None, RMS and CHM each get
 * their own text, and any other value keeps the "unknown" label set first.
 */
namespace DALLALIN.RMS.LicenseKey
{
    public static class EKeyChainTypes
    {
        public static string GetRemark(this EKeyChainType type)
        {
            string name = "未知";
            switch (type)
            {
                case EKeyChainType.None:
                    name = "单店版";
                    break;
                case EKeyChainType.RMS:
                    name = "连锁门店";
                    break;
                case EKeyChainType.CHM:
                    name = "连锁总部";
                    break;
            }
            return name;
        }
    }
}
