/*
 * Maps the two business types, JL and KC, to their Chinese display labels, both as an ordered list
 * for pick lists and as an extension method for a single value.
 */
using System.Collections.Generic;

namespace DALLALIN.RMS.LicenseKey
{
    public static class BussinessTypes
    {
        public static List<KeyValuePair<EBussinessType, string>> GetValueList()
        {
            List<KeyValuePair<EBussinessType, string>> list = new List<KeyValuePair<EBussinessType, string>>()
            {
                new KeyValuePair<EBussinessType, string>(EBussinessType.JL, "酒楼"),
                new KeyValuePair<EBussinessType, string>(EBussinessType.KC, "快餐")
            };
            return list;
        }

        /// <summary>
        /// Any value other than JL or KC, such as an integer cast from license data, yields an
        /// empty string.
        /// </summary>
        public static string GetRemark(this EBussinessType type)
        {
            string name = string.Empty;
            switch (type)
            {
                case EBussinessType.JL:
                    name = "酒楼";
                    break;
                case EBussinessType.KC:
                    name = "快餐";
                    break;
            }
            return name;
        }
    }
}
