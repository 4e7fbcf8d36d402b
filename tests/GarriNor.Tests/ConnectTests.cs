/*
 * Checks the connect path below the window: turning notifications on and off, releasing the
 * device, and the version request. It also checks how notified replies are parsed, and how found
 * services and characteristics are named. Replies are pushed in with Notifier.Deliver, which
 * raises ValueChanged just as a notification from the device would.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Xunit;

namespace GarriNor.Tests
{
    /// <summary>
    /// Connecting: notifications on, the version request, and the replies the robot notifies.
    /// </summary>
    public class ConnectTests : RobotTestBase
    {
        /// <summary>The Connect window's handler: the value as bytes, to the version parser.</summary>
        private void ParseVersion(GattCharacteristic sender, GattValueChangedEventArgs args) =>
            Commands.GattParseGetVersionReceived(Utilities.ReadBufferToBytes(args.CharacteristicValue));

        /// <summary>
        /// Builds a 31-byte reply with the given header in byte 0, 0xB0 in byte 3 and the length 31
        /// in byte 5. The serial and revision are written as ASCII from byte 7.
        /// </summary>
        private static byte[] VersionReply(byte header, string serial, string revision)
        {
            byte[] reply = new byte[31];
            reply[0] = header;
            reply[3] = 0xB0;
            reply[5] = 31;
            Encoding.ASCII.GetBytes(serial + revision).CopyTo(reply, 7);
            return reply;
        }

        [Fact]
        public async Task Subscribe_WritesNotifyOnceAndTogglesOff()
        {
            // The same call toggles: the first writes Notify and sets the flag, and the second
            // writes None and clears it.
            Assert.True(await BluetoothLEClass.ValueChangedSubscribeToRead());
            Assert.Equal(GattClientCharacteristicConfigurationDescriptorValue.Notify, Notifier.Configuration);
            Assert.True(BluetoothLEClass.SubscribedForNotifications);

            Assert.True(await BluetoothLEClass.ValueChangedSubscribeToRead());
            Assert.Equal(GattClientCharacteristicConfigurationDescriptorValue.None, Notifier.Configuration);
            Assert.False(BluetoothLEClass.SubscribedForNotifications);
        }

        [Fact]
        public async Task Closing_TurnsNotificationsOffAndReleasesTheDevice_EvenOneThatIsGone()
        {
            // Dispose is called with notifications on and a device held. It must write None, clear
            // the flag and drop the device.
            Assert.True(await BluetoothLEClass.ValueChangedSubscribeToRead());
            BluetoothLEClass.BluetoothLEDeviceAlive = new BluetoothLEDevice();

            await BluetoothLEClass.Dispose();
            Assert.Equal(GattClientCharacteristicConfigurationDescriptorValue.None, Notifier.Configuration);
            Assert.False(BluetoothLEClass.SubscribedForNotifications);
            Assert.Null(BluetoothLEClass.BluetoothLEDeviceAlive);

            BluetoothLEClass.SubscribedForNotifications = true;
            BluetoothLEClass.BluetoothLEDeviceAlive = new BluetoothLEDevice();
            // This time the descriptor write fails with an exception. Dispose must still release
            // the device.
            Notifier.Disconnected = true;

            await BluetoothLEClass.Dispose();
            Assert.Null(BluetoothLEClass.BluetoothLEDeviceAlive);
        }

        [Fact]
        public async Task VersionReply_SetsSerialAndModelNumber()
        {
            // The handler is attached before the request, the same order the Connect window uses.
            Notifier.ValueChanged += ParseVersion;

            Assert.True(await Commands.GetVersion());
            Assert.Equal(new byte[] { 0xA1, 0xA2, 0, 0xB0, 0, 7, 1 }, SentOnce());

            // A reply headed 0xA1 sets the serial number as sent, and the model number is derived
            // from the reply, giving "GB-01C" for revision "01".
            Notifier.Deliver(VersionReply(0xA1, "GB1234567890", "01"));
            Assert.Equal("GB1234567890", BluetoothLEClass.SerialNumber);
            Assert.Equal("GB-01C", BluetoothLEClass.ModelNumber);

            // A reply headed 0xA0 is ignored, so the serial number stays as before. A 9-byte frame
            // is rejected as well.
            Notifier.Deliver(VersionReply(0xA0, "XX0000000000", "02"));
            Assert.Equal("GB1234567890", BluetoothLEClass.SerialNumber);
            Assert.False(Commands.GattParseGetVersionReceived(new byte[] { 0xA1, 0, 0, 0xB0, 0, 9, 1, 0, 0 }));
        }

        [Fact]
        public void EndOfProgramNotice_ReadsTheStopCard()
        {
            ushort[] read = null;
            Notifier.ValueChanged += (sender, args) => read = Commands.ReadBuffer(args);

            // For a frame with 0xC1 in byte 3, ReadBuffer returns byte 7 and the card code formed
            // from bytes 8 and 9; 0x0F 0xA2 reads as CARD_STOP.
            Notifier.Deliver(new byte[] { 0xA1, 0, 0, 0xC1, 0, 10, 0, 2, 0x0F, 0xA2 });
            Assert.Equal(new ushort[] { 2, Constants.CARD_STOP }, read);

            // The same bytes with 0xB0 in byte 3 read as zeros.
            Notifier.Deliver(new byte[] { 0xA1, 0, 0, 0xB0, 0, 10, 0, 2, 0x0F, 0xA2 });
            Assert.Equal(new ushort[] { 0, 0 }, read);
        }

        [Fact]
        public void FoundServicesAndCharacteristics_AreNamedForDisplay()
        {
            // These are the standard Bluetooth SIG UUIDs for the Battery service and the Battery
            // Level characteristic.
            Guid battery = new Guid("0000180F-0000-1000-8000-00805F9B34FB");
            Guid level = new Guid("00002A19-0000-1000-8000-00805F9B34FB");

            Assert.Equal("Battery", DisplayHelpers.GetServiceName(new GattDeviceService { Uuid = battery }));
            Assert.Equal("Custom Service: " + Constants.serviceUUIDString, DisplayHelpers.GetServiceName(new GattDeviceService { Uuid = Constants.serviceUUID }));
            Assert.Equal("BatteryLevel", DisplayHelpers.GetCharacteristicName(new GattCharacteristic { Uuid = level }));
            // A characteristic with a custom UUID is shown by its UserDescription.
            Assert.Equal("Read", DisplayHelpers.GetCharacteristicName(new GattCharacteristic { Uuid = Constants.readCharacteristic, UserDescription = "Read" }));
        }
    }
}
