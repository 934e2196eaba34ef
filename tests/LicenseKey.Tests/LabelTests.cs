/*
 * Checks the Chinese labels attached to the business, chain and client type enums, and the
 * number-to-ClientType conversion.
 */
using System.Collections.Generic;
using DALLALIN.RMS.LicenseKey;
using Xunit;

namespace LicenseKey.Tests
{
    public class LabelTests
    {
        [Fact]
        public void BusinessAndChainTypesHaveLabels()
        {
            // The list holds exactly JL and KC in this order, so None is left out.
            Assert.Equal(new[]
            {
                new KeyValuePair<EBussinessType, string>(EBussinessType.JL, "酒楼"),
                new KeyValuePair<EBussinessType, string>(EBussinessType.KC, "快餐")
            }, BussinessTypes.GetValueList());
            Assert.Equal("快餐", EBussinessType.KC.GetRemark());
            // An unset business type gives an empty label, an unset chain type reads as
            // single-shop, and an undefined value such as 7 reads as unknown.
            Assert.Equal("", EBussinessType.None.GetRemark());
            Assert.Equal("连锁总部", EKeyChainType.CHM.GetRemark());
            Assert.Equal("单店版", EKeyChainType.None.GetRemark());
            Assert.Equal("未知", ((EKeyChainType)7).GetRemark());
        }

        [Fact]
        public void ClientTypesHaveLabels()
        {
            Dictionary<ClientType, string> labels = ClientTypeManage.Instance.DicType;

            Assert.Equal(new Dictionary<ClientType, string>()
            {
                { ClientType.IPAD, "IPAD" },
                { ClientType.Site, "站点(BM&POS)" },
                { ClientType.PAD, "安卓PAD" },
                { ClientType.DCB, "智能点菜宝" },
                { ClientType.HMS, "好秘书" }
            }, labels);
            // Value 4 maps to DCB.
            Assert.Equal(ClientType.DCB, ClientTypeManage.Instance.ChangeValueToClientType(4));
        }
    }
}
