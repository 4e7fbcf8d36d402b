/*
 * Static helpers for GATT data: one reads the 16-bit short ID out of a GUID, the other copies a
 * WinRT buffer into a new byte array.
 */
using System;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Bluetooth;
using Windows.Storage.Streams;

namespace GarriNor
{
    public static class Utilities
    {
        // Data parsing and conversion helpers
        public static ushort ConvertUuidToShortId(Guid uuid)
        {
            // Get the short Uuid
            byte[] bytes = uuid.ToByteArray();
            // ToByteArray stores the first GUID field little-endian, so 0000180A-… gives bytes
            // 0x0A, 0x18 and returns 0x180A.
            return (ushort)(bytes[0] | (bytes[1] << 8));
        }

        public static byte[] ReadBufferToBytes(IBuffer buffer)
        {
            byte[] data = new byte[buffer.Length];
            using (DataReader reader = DataReader.FromBuffer(buffer))
            {
                reader.ReadBytes(data);
            }
            return data;
        }
    }
}
