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
                // member, so an unlisted short ID comes back as its number, such as "6159", rather
                // than the custom text.
                if (Enum.TryParse(Utilities.ConvertUuidToShortId(service.Uuid).ToString(), out GattNativeServiceUuid converted))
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
                if (Enum.TryParse(Utilities.ConvertUuidToShortId(characteristic.Uuid).ToString(), out GattNativeCharacteristicUuid converted))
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
