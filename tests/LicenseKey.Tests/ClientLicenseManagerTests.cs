/*
 * Tests for the device lists that ClientLicenseManager keeps in its config file: the per-type
 * limit, the split between running and pending devices, moves between them, removal, rereading the
 * file and trimming to the licence. Each test gets the shared instance through DevicesAllowing,
 * which first installs a licence allowing the given IPAD count. Calling DevicesAllowing again
 * later reads the saved state back, and that is how these tests check what reached the file.
 */
using System;
using System.IO;
using System.Linq;
using DALLALIN.RMS.LicenseKey;
using Xunit;

namespace LicenseKey.Tests
{
    public class ClientLicenseManagerTests : LicenseTestBase
    {
        [Fact]
        public void AddEnableDeviceKeepsTheCountLimit()
        {
            ClientLicenseManager devices = DevicesAllowing(1);
            devices.AddEnableDevice(Ipad("ipad-01"));

            // With a limit of 1, the second add throws and the message names the maximum.
            KeyMessageException ex = Assert.Throws<KeyMessageException>(() => devices.AddEnableDevice(Ipad("ipad-02")));

            Assert.Equal("设备许可数量已超出限制，最多为1台", ex.Message);
            // Reloading finds only the first device, so the refused add wrote nothing to the file.
            ClientInfo saved = DevicesAllowing(1).EnabledDevices.Single();
            Assert.Equal("ipad-01", saved.ClientId);
            Assert.Equal(1, saved.IsEnabled);
        }

        [Fact]
        public void DeviceIsNeverBothRunningAndPending()
        {
            ClientLicenseManager devices = DevicesAllowing(3);
            devices.AddEnableDevice(Ipad("running"));
            devices.AddDisableDevice(Ipad("pending"));

            // "PENDING" hits the pending "pending" entry, which shows that ids are compared
            // without regard to case. Each of the four collisions has its own message.
            Assert.Equal("设备已在待审核列表", Assert.Throws<KeyMessageException>(() => devices.AddEnableDevice(Ipad("PENDING"))).Message);
            Assert.Equal("设备已在运行中", Assert.Throws<KeyMessageException>(() => devices.AddDisableDevice(Ipad("running"))).Message);
            Assert.Equal("设备已在未审核列表", Assert.Throws<KeyMessageException>(() => devices.AddDisableDevice(Ipad("pending"))).Message);
            Assert.Equal("设备已存在", Assert.Throws<KeyMessageException>(() => devices.AddEnableDevice(Ipad("running"))).Message);
            // A pending device is saved with IsEnabled -1.
            Assert.Equal(-1, DevicesAllowing(3).DisenabledDevices.Single().IsEnabled);
        }

        [Fact]
        public void UpdateDeviceMovesBetweenRunningAndPendingWithinTheLimit()
        {
            ClientLicenseManager devices = DevicesAllowing(1);
            devices.AddEnableDevice(Ipad("ipad-01"));

            // Passing 1 moves the running device to pending, and passing -1 moves it back to
            // running.
            devices.UpdateDevice("ipad-01", ClientType.IPAD, 1);
            Assert.Empty(devices.EnabledDevices);
            Assert.Equal(-1, devices.DisenabledDevices.Single().IsEnabled);

            devices.UpdateDevice("ipad-01", ClientType.IPAD, -1);
            Assert.Empty(devices.DisenabledDevices);
            Assert.Equal(1, devices.EnabledDevices.Single().IsEnabled);

            // The only IPAD slot is taken, so enabling ipad-02 fails with the per-type message and
            // the device stays pending.
            devices.AddDisableDevice(Ipad("ipad-02"));
            KeyMessageException ex = Assert.Throws<KeyMessageException>(() => devices.UpdateDevice("ipad-02", ClientType.IPAD, -1));
            Assert.Equal("IPAD设备许可数量已超出限制", ex.Message);
            Assert.Equal("ipad-02", devices.DisenabledDevices.Single().ClientId);
        }

        [Fact]
        public void RemoveEnableDeviceMovesToPendingOrDeletes()
        {
            ClientLicenseManager devices = DevicesAllowing(2);
            devices.AddEnableDevice(Ipad("ipad-01"));
            devices.AddEnableDevice(Ipad("ipad-02"));

            // With false, the device moves to pending, as the reload shows. The id-and-type
            // overload deletes the device and brings the count down to 0.
            devices.RemoveEnableDevice(Ipad("ipad-01"), false);
            devices.RemoveEnableDevice("ipad-02", ClientType.IPAD);
            Assert.Equal(0, devices.ExistClientCount[ClientType.IPAD]);

            devices = DevicesAllowing(2);
            Assert.Empty(devices.EnabledDevices);
            Assert.Equal("ipad-01", devices.DisenabledDevices.Single().ClientId);
            // The same id under a different type is its own entry, so removing the PAD leaves the
            // IPAD entry in place.
            ClientInfo padWithSameId = new ClientInfo() { ClientId = "ipad-01", ClientType = ClientType.PAD };
            devices.AddDisableDevice(padWithSameId);
            devices.RemoveDisenabledDevice(padWithSameId);
            Assert.Equal(ClientType.IPAD, devices.DisenabledDevices.Single().ClientType);
            devices.RemoveDisenabledDevice(Ipad("ipad-01"));
            Assert.Empty(DevicesAllowing(2).DisenabledDevices);
            // After the last removal the id no longer appears anywhere in the config file text.
            Assert.DoesNotContain("ipad-01", File.ReadAllText(ConfigFile));
        }

        [Fact]
        public void CountFollowsTheFileAsAnotherProgramLeavesIt()
        {
            ClientLicenseManager devices = DevicesAllowing(1);
            devices.AddEnableDevice(Ipad("ipad-01"));
            // A second handle moves ipad-01 to pending in the file. The older handle can then add
            // ipad-02, so the count follows the file and is not a number held from earlier.
            DevicesAllowing(1).UpdateDevice("ipad-01", ClientType.IPAD, 1);

            devices.AddEnableDevice(Ipad("ipad-02"));
            Assert.Equal(1, devices.ExistClientCount[ClientType.IPAD]);

            // The file is emptied behind the manager's back, and the next add still succeeds and
            // leaves only ipad-03.
            File.WriteAllText(ConfigFile, "");
            devices.AddEnableDevice(Ipad("ipad-03"));
            Assert.Equal("ipad-03", DevicesAllowing(1).EnabledDevices.Single().ClientId);
        }

        [Fact]
        public void CheckDeviceKeepsTheMostRecentDevicesWithinTheCount()
        {
            ClientLicenseManager devices = DevicesAllowing(2);
            ClientInfo older = Ipad("older");
            older.LastRequestTime = DateTime.Now.AddHours(-1);
            devices.AddEnableDevice(older);
            devices.AddEnableDevice(Ipad("newer"));

            // The limit is lowered from 2 to 1. The first CheckDevice returns true as it moves a
            // device; the second returns false because the lists already fit.
            devices = DevicesAllowing(1);
            Assert.True(devices.CheckDevice());
            Assert.False(devices.CheckDevice());

            devices = DevicesAllowing(1);
            // The device with the earlier LastRequestTime ("older") is the one that moves to
            // pending.
            Assert.Equal("newer", devices.EnabledDevices.Single().ClientId);
            Assert.Equal("older", devices.DisenabledDevices.Single().ClientId);
            Assert.Equal(1, devices.ExistClientCount[ClientType.IPAD]);
        }

        [Fact]
        public void DeviceWithoutIdOrTypeIsRefused()
        {
            ClientLicenseManager devices = DevicesAllowing(1);
            // With no ClientType set, the type keeps its default of 0.
            ClientInfo noType = new ClientInfo() { ClientId = "ipad-01" };

            // An id made only of whitespace counts as empty.
            Assert.Equal("设备号不能为空", Assert.Throws<KeyMessageException>(() => devices.AddEnableDevice(Ipad(" "))).Message);
            Assert.Equal("设备类型不能为空", Assert.Throws<KeyMessageException>(() => devices.AddDisableDevice(noType)).Message);
            Assert.Equal("设备类型不能为空", Assert.Throws<KeyMessageException>(() => devices.UpdateDevice("ipad-01", 0, 1)).Message);
            Assert.Equal("设备号不能为空", Assert.Throws<KeyMessageException>(() => devices.RemoveEnableDevice(Ipad(""))).Message);
            Assert.Equal("设备不能为空", Assert.Throws<KeyMessageException>(() => devices.RemoveDisenabledDevice(null)).Message);
        }
    }
}
