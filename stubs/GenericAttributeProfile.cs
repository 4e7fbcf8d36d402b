// Stand-in for the Windows Bluetooth LE GATT client types (Windows.Devices.Bluetooth.GenericAttributeProfile)
// that src/ calls, for the tests on Linux, where the WinRT types cannot be activated. The
// characteristic plays the robot's side: it records each value written and how, answers the
// notification-descriptor write, and raises ValueChanged with bytes a test delivers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    [Flags]
    public enum GattCharacteristicProperties : uint
    {
        None = 0,
        Read = 0x02,
        WriteWithoutResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20
    }

    public enum GattProtectionLevel { Plain }

    public enum GattCommunicationStatus { Success, Unreachable, ProtocolError, AccessDenied }

    public enum GattClientCharacteristicConfigurationDescriptorValue { None, Notify, Indicate }

    public enum GattWriteOption { WriteWithResponse, WriteWithoutResponse }

    public class GattLocalCharacteristicParameters
    {
        public GattCharacteristicProperties CharacteristicProperties { get; set; }
        public GattProtectionLevel WriteProtectionLevel { get; set; }
        public string UserDescription { get; set; }
    }

    public class GattCharacteristicsResult { }

    public class GattPresentationFormat { }

    public class GattDeviceService
    {
        public Guid Uuid { get; set; }
    }

    public class GattWriteResult
    {
        public GattCommunicationStatus Status { get; set; }
    }

    public class GattReadResult
    {
        public GattCommunicationStatus Status { get; set; }
        public IBuffer Value { get; set; }
    }

    public class GattValueChangedEventArgs
    {
        public GattValueChangedEventArgs(IBuffer value) { CharacteristicValue = value; }
        public IBuffer CharacteristicValue { get; }
    }

    public class GattCharacteristic
    {
        public Guid Uuid { get; set; }
        public string UserDescription { get; set; }
        public GattCharacteristicProperties CharacteristicProperties { get; set; }

        /// <summary>The status every write and the descriptor write answer with.</summary>
        public GattCommunicationStatus Status { get; set; } = GattCommunicationStatus.Success;
        /// <summary>Each value written, with the way it was written.</summary>
        public List<(byte[] Value, GattWriteOption Option)> Written { get; } = new List<(byte[], GattWriteOption)>();
        /// <summary>The last value written to the notification descriptor.</summary>
        public GattClientCharacteristicConfigurationDescriptorValue Configuration { get; private set; }
        /// <summary>The value a read answers with.</summary>
        public byte[] Value { get; set; } = new byte[0];
        /// <summary>The robot has gone away: the notification-descriptor write throws, as WinRT's does.</summary>
        public bool Disconnected { get; set; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        /// <summary>The robot notifies: raises ValueChanged with these bytes.</summary>
        public void Deliver(byte[] data) => ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new Storage.Streams.Buffer(data)));

        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value, GattWriteOption option)
        {
            Written.Add((((Storage.Streams.Buffer)value).ToArray(), option));
            return Task.FromResult(Status);
        }

        public async Task<GattWriteResult> WriteValueWithResultAsync(IBuffer value)
        {
            return new GattWriteResult { Status = await WriteValueAsync(value, GattWriteOption.WriteWithResponse) };
        }

        public Task<GattReadResult> ReadValueAsync(BluetoothCacheMode cacheMode)
        {
            return Task.FromResult(new GattReadResult { Status = Status, Value = new Storage.Streams.Buffer(Value) });
        }

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue value)
        {
            if (Disconnected)
                return Task.FromException<GattCommunicationStatus>(new ObjectDisposedException(nameof(GattCharacteristic)));
            if (Status == GattCommunicationStatus.Success)
                Configuration = value;
            return Task.FromResult(Status);
        }
    }
}
