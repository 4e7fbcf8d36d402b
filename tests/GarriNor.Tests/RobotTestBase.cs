/*
 * Gives each test a fresh pair of characteristics in the static BluetoothLEClass fields, with the
 * notification flag and the version fields cleared. It also builds card rows from each card's
 * defaults. Because that state is static, tests run one at a time.
 */
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Xunit;

// The program keeps its connection and its programs in static fields: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarriNor.Tests
{
    /// <summary>
    /// Each test starts connected to a fresh robot; rows are built the way the windows build them.
    /// </summary>
    public abstract class RobotTestBase
    {
        /// <summary>
        /// Takes the place of the write characteristic and records each frame written, in order,
        /// together with its write option.
        /// </summary>
        protected readonly GattCharacteristic Robot = new GattCharacteristic
        {
            Uuid = Constants.writeCharacteristic,
            CharacteristicProperties = GattCharacteristicProperties.Write | GattCharacteristicProperties.WriteWithoutResponse
        };
        protected readonly GattCharacteristic Notifier = new GattCharacteristic
        {
            Uuid = Constants.readCharacteristic,
            CharacteristicProperties = GattCharacteristicProperties.Notify | GattCharacteristicProperties.Read
        };

        /// <summary>
        /// xUnit creates a new instance for each test, so this reset runs before every test.
        /// </summary>
        protected RobotTestBase()
        {
            BluetoothLEClass.WriteCharacteristic = Robot;
            BluetoothLEClass.ReadCharacteristic = Notifier;
            BluetoothLEClass.SubscribedForNotifications = false;
            BluetoothLEClass.SerialNumber = null;
            BluetoothLEClass.ModelNumber = null;
        }

        protected static ushort[] Row(ushort code)
        {
            // A row is the code followed by the four default values of its card type.
            ushort[] d = XMLDocument.GetCardTypeDefault(code).CardType;
            return new ushort[] { code, d[0], d[1], d[2], d[3] };
        }

        protected static ushort[][] Rows(params ushort[] codes)
        {
            // 200 slots are allocated; the slots past the given codes stay null.
            ushort[][] rows = new ushort[200][];
            for (int i = 0; i < codes.Length; i++)
                rows[i] = Row(codes[i]);
            return rows;
        }

        /// <summary>
        /// Fails unless exactly one frame was written, and with the expected option; it then
        /// returns that frame.
        /// </summary>
        protected byte[] SentOnce(GattWriteOption option = GattWriteOption.WriteWithResponse)
        {
            var (value, written) = Assert.Single(Robot.Written);
            Assert.Equal(option, written);
            return value;
        }
    }
}
