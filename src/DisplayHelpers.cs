using System;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace GarriNor
{
    /// <summary>
    /// Names GATT services and characteristics for display, preferring the Bluetooth SIG enum
    /// names.
    /// </summary>
    public static class DisplayHelpers
    {
        public static string GetServiceName(GattDeviceService service)
        {
            if (IsSigDefinedUuid(service.Uuid))
            {
                // Enum.TryParse also accepts the decimal text of a number that is not a defined
                // member, so the member must be defined too; an unlisted short ID falls through
                // to the custom text.
                if (Enum.TryParse(Utilities.ConvertUuidToShortId(service.Uuid).ToString(), out GattNativeServiceUuid converted) && Enum.IsDefined(converted))
                {
                    return converted.ToString();
                }
            }
            return "Custom Service: " + service.Uuid.ToString();
        }

        public static string GetCharacteristicName(GattCharacteristic characteristic)
        {
            if (IsSigDefinedUuid(characteristic.Uuid))
            {
                if (Enum.TryParse(Utilities.ConvertUuidToShortId(characteristic.Uuid).ToString(), out GattNativeCharacteristicUuid converted) && Enum.IsDefined(converted))
                {
                    return converted.ToString();
                }
            }
            // A SIG name wins over the user description, which wins over the raw UUID.
            if (!string.IsNullOrEmpty(characteristic.UserDescription))
                return characteristic.UserDescription;
            return "Custom Characteristic: " + characteristic.Uuid.ToString();
        }

        static bool IsSigDefinedUuid(Guid uuid)
        {
            // Guid.ToByteArray stores the first field little-endian, so bytes 0 and 1 are the xxxx
            // in 0000xxxx-0000-1000-8000-00805F9B34FB. Zeroing them matches any 16-bit SIG UUID; a
            // UUID with non-zero upper bytes in that field does not match.
            Guid bluetoothBaseUuid = new Guid("00000000-0000-1000-8000-00805F9B34FB");
            byte[] temp = uuid.ToByteArray();
            temp[0] = temp[1] = 0;
            return new Guid(temp) == bluetoothBaseUuid;
        }
    }
}

namespace GarriNor
{
    /// <summary>
    /// Bluetooth SIG short IDs of the services a device like the robot exposes, by name.
    /// </summary>
    public enum GattNativeServiceUuid : ushort
    {
        GenericAccess = 0x1800,
        GenericAttribute = 0x1801,
        DeviceInformation = 0x180A,
        Battery = 0x180F
    }

    /// <summary>
    /// Bluetooth SIG short IDs of the characteristics a device like the robot exposes, by name.
    /// </summary>
    public enum GattNativeCharacteristicUuid : ushort
    {
        DeviceName = 0x2A00,
        Appearance = 0x2A01,
        ServiceChanged = 0x2A05,
        BatteryLevel = 0x2A19,
        ModelNumberString = 0x2A24,
        SerialNumberString = 0x2A25,
        FirmwareRevisionString = 0x2A26,
        HardwareRevisionString = 0x2A27,
        SoftwareRevisionString = 0x2A28,
        ManufacturerNameString = 0x2A29
    }
}
